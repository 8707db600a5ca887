/*
 * Vertex for the shortest-path search in NetworkTopology: Distance counts hops, NextHop links back
 * toward the source, and Index is its slot in NodeMinHeap.
 */
using System;

namespace LANLADOR.Foundation.Common
{
    class Node
    {
        public Node()
        {
        }

        public Node(String name)
        {
            Name = name;
            Visited = false;
        }

        public Boolean Visited { get; set; }

        public String Name { get; set; }

        public Int32 Distance { get; set; }

        public Int32 Index { get; set; }

        public Node NextHop { get; set; }
    }
}
