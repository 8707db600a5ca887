/*
 * Keeps an undirected graph of router addresses, built from "A>B" path strings, and turns it into
 * a next-hop table for one fixed source address. GenerateNextHopTable runs a unit-weight
 * shortest-path search from the source using NodeMinHeap. It then records the first hop for each
 * reachable node and deletes the nodes the source cannot reach. Path additions, node removals and
 * table generation all take the same lock, so they do not interleave.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace LANLADOR.Foundation.Common
{
    class NetworkTopology
    {
        /// <summary>
        /// Separator between the two addresses in a path string given to AddPath.
        /// </summary>
        public const char LINK = '>';
        /// <summary>
        /// Nodes by address; the search writes Distance, Visited and NextHop into these same
        /// objects, so results persist between calls.
        /// </summary>
        private readonly Dictionary<String, Node> _nodes; 
        /// <summary>
        /// Neighbor lists by address; each edge is stored in both directions except self-loops.
        /// </summary>
        private Dictionary<String, List<Node>> _adjacencyList;
        /// <summary>
        /// Latest next-hop table, mapping a destination to the source's neighbor to send through.
        /// </summary>
        private Dictionary<String, String> _nextHop; 
        private object _lock;
		/// <summary>
		/// The source address set by this instance's constructor.
		/// </summary>
		private String _source;

        public NetworkTopology(String sourceAddress)
        {
            // The source is only validated here, not added as a node; until an AddPath names it,
            // GenerateNextHopTable throws, with ArgumentException from the heap when there are no
            // nodes or KeyNotFoundException when the source is missing.
            FoundationAddressValidator.ValidAddress(sourceAddress);
            _adjacencyList = new Dictionary<string, List<Node>>();
            _nextHop = new Dictionary<String, String>();
            _nodes = new Dictionary<string, Node>();
            _lock = new object();
            _source = sourceAddress;

        }

        public Dictionary<String, String> GenerateNextHopTable()
        {
            lock (_lock)
            {
                CalculateShortestPaths(_source);
                List<string> removeKeys = new List<string>();
                // A new dictionary is made each time instead of clearing, so a table returned by
                // an earlier call is not changed by this one.
                _nextHop = new Dictionary<string, string>();

                foreach (var node in _nodes)
                {
                    var nodeToRemote = node.Value;
                    //if this node is the source them the next hop is itself
                    if (nodeToRemote.Name == _source)
                    {
                        _nextHop.Add(_source, _source);
                    }
                    else if (nodeToRemote.NextHop == null)
                    {
                        // A non-source node with no NextHop after the search was never reached
                        // from the source.
                        removeKeys.Add(nodeToRemote.Name);
                    }
                    else
                    {
                        // Walks predecessors back until the node whose predecessor is the source,
                        // which is the first hop. With edges A-B and B-C and source A, C's chain
                        // is C, B, A, so C maps to B; B's predecessor is already A, so B maps to
                        // itself.
                        Node currentNode = nodeToRemote;

                        while (currentNode.NextHop.Name != _source)
                        {
                            currentNode = currentNode.NextHop;

                            if (currentNode.NextHop == null)
                            {
                                removeKeys.Add(nodeToRemote.Name);
                                currentNode = null;
                                break;
                            }
                        }
                        if (currentNode != null)
                        {
                            _nextHop.Add(nodeToRemote.Name, currentNode.Name);
                        }
                    }

                }
                //clean up and remove nodes
                foreach (var key in removeKeys)
                {
                    // Removal happens after the loop because _nodes cannot be changed while it is
                    // being enumerated.
                    RemoveNodeAdjacencyList(key);
                    _nodes.Remove(key);
                    Logger.GetLogger().Log("Removed node {0} from table", key);
                }

                return _nextHop;
            }
        }

        public IList<string> GetCopyOfAddressList()
        {
            lock (_lock)
            {
                // A fresh list is returned, so callers can enumerate it outside the lock.
                var list = new List<string>();

                foreach (var node in _nodes)
                {
                    list.Add(node.Key);
                }
                return list;
            }
        }

        public void ClearNode(String nodeName)
        {
            lock (_lock)
            {
                // Names that are not in the graph are ignored.
                if (!_nodes.ContainsKey(nodeName))
                {
                    return;
                }
                RemoveNodeAdjacencyList(nodeName);
                _nextHop.Remove(nodeName);
                _nodes.Remove(nodeName);
            }
        }

        public void AddPath( 
            String path)
        {
            lock (_lock)
            {
                // Only the first two segments form an edge; any further segments become nodes
                // without edges. A string with no separator adds its node, then fails with
                // IndexOutOfRangeException on split[1].
                var split = path.Split(LINK);

                foreach (var s in split)
                {
                    if (!_nodes.ContainsKey(s))
                    {
                        _nodes.Add(s, new Node(s));
                    }
                }
                var n1 = _nodes[split[0]];
                var n2 = _nodes[split[1]];

                if (_adjacencyList.ContainsKey(n1.Name))
                {
                    // Adding the same pair again appends the neighbor again; the search tolerates
                    // duplicates because a second relaxation never finds a shorter distance.
                    _adjacencyList[n1.Name].Add(n2);
                }
                else
                {
                    _adjacencyList.Add(n1.Name, new List<Node>());
                    _adjacencyList[n1.Name].Add(n2);
                }
                //for self loops we don't add the reverse link.
                if (n1.Name == n2.Name)
                {
                    return;
                }
                if (_adjacencyList.ContainsKey(n2.Name))
                {
                    _adjacencyList[n2.Name].Add(n1);
                }
                else
                {
                    _adjacencyList.Add(n2.Name, new List<Node>());
                    _adjacencyList[n2.Name].Add(n1);
                }
            }
        }

		private void CalculateShortestPaths(string address)
        {
            // Every node enters the heap, reachable or not, so the heap capacity is exactly the
            // node count.
            NodeMinHeap q = new NodeMinHeap(_nodes.Count);
            Node source = _nodes[address];
            source.Distance = 0;

            foreach (var node in _nodes.Values)
            {
                if (node.Name != source.Name)
                {
                    // Unreached nodes start at Int32.MaxValue so that any real hop count is
                    // smaller.
                    node.Distance = Int32.MaxValue;
                }
                node.NextHop = null;
                node.Visited = false;
                q.Add(node);
            }

            while (q.Size() > 0)
            {
                Node u = q.Remove();
                u.Visited = true;

                // A node with no adjacency entry, such as a third path segment, has no neighbors.
                if (!_adjacencyList.ContainsKey(u.Name))
                {
                    continue;
                }
                foreach (var f in _adjacencyList[u.Name])
                {
                    if (f.Visited == true)
                    {
                        continue;
                    }
                    int alt = u.Distance + 1;

                    if (alt < f.Distance)
                    {
                        f.Distance = alt;
                        f.NextHop = u;
                        // NextHop points back to the node this one was reached from, toward the
                        // source; DecreaseItem then moves the node up to match its lowered
                        // Distance.
                        q.DecreaseItem(f);
                    }
                }
            }

        }

        private void RemoveNodeAdjacencyList(String node)
        {
            // The removed node's own entry is dropped and it is filtered out of every other list;
            // a new dictionary is built instead of editing the one being enumerated.
            Dictionary<String, List<Node>> newAdjacencyList = new Dictionary<string, List<Node>>();
            foreach (var keyValPair in _adjacencyList)
            {
                if (keyValPair.Key == node)
                {
                    continue;
                }
                var newVal = new List<Node>();
                foreach (var n in keyValPair.Value)
                {
                    if (n.Name != node)
                    {
                        newVal.Add(n);
                    }
                }        
                newAdjacencyList.Add(keyValPair.Key, newVal);
            }
            _adjacencyList = newAdjacencyList;
        }

        public void LogNextHopTable()
        {
            Logger logger = Logger.GetLogger();
            logger.Log("Next Hop Begin:");
            
            // Prints the table from the most recent GenerateNextHopTable call.
            foreach (var keyValue in _nextHop)
            {
                logger.Log("{0} -> {1}", keyValue.Key, keyValue.Value);
            }

            logger.Log("Next Hop End:");
        }

        public void LogAdjacencyList()
        {
            Logger logger = Logger.GetLogger();
            logger.Log("Adjacency List Begin:");

            foreach (var keyValuePair in _adjacencyList)
            {
                var sb = new StringBuilder();

                for (int i = 0; i < keyValuePair.Value.Count; i++)
                {
                    sb.Append(keyValuePair.Value[i].Name);
                    if (i + 1 < keyValuePair.Value.Count)
                    {
                        sb.Append(",");
                    }
                }
                logger.Log("{0} -> {1}", keyValuePair.Key, sb);
            }

            logger.Log("Adjacency List End: ");
        }

        public void LogAllNodes()
        {
            StringBuilder sb = new StringBuilder();

            foreach (var keyVal in _nodes)
            {
                sb.Append(keyVal.Key);
                sb.Append(" ");
            }

            Logger.GetLogger().Log("All Addresses: {0}", sb);
        }
    }
}
