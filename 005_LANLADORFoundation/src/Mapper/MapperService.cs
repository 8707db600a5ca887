/*
 * Keeps maps between types, grouped by target type, and runs the map registered for a requested
 * pair of source and target types. Register appends a node to the list for its target type.
 * Convert finds that list, picks the first node whose source type matches exactly, and casts its
 * map back to IMap<To, From>. Either missing step throws MapNotRegisteredException.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LANLADOR.Foundation.Mapper
{
    public class MapperService : IMapper
    {
        private Dictionary<Type, List<MapperNode>> _nodes;
     
        public MapperService()
        {
            _nodes = new Dictionary<Type, List<MapperNode>>();
        }

        /// <summary>
        /// A second registration for the same pair is kept in the list, but Convert only ever uses
        /// the first one.
        /// </summary>
        public void Register<To, From>(IMap<To, From> map)
        {
            if (_nodes.ContainsKey(typeof(To)))
            {
                _nodes[typeof(To)].Add(new MapperNode() 
                    { 
                        ToType = typeof(To), 
                        FromType = typeof(From), 
                        Mapper = map 
                    } );
            }
            else
            {
                _nodes.Add( typeof(To), 
                    new List<MapperNode> { new MapperNode() 
                    { 
                        ToType = typeof(To), 
                        FromType = typeof(From),
                        Mapper = map 
                    } });
            }
        }

        public To Convert<To, From>(From from)
        {
            List<MapperNode> node = null;

            if (!_nodes.TryGetValue(typeof(To), out node))
            {
                throw new MapNotRegisteredException();
            }
          
            MapperNode n =  node.FirstOrDefault( (arg) => { return arg.FromType == typeof(From); });
            if (n == null)
            {
                throw new MapNotRegisteredException();
            }

            return ((IMap<To, From>)n.Mapper).Map(from);
        }
      
    }
}
