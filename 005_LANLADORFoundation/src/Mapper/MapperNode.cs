/*
 * Registry entry that holds one map together with its source and target types. Mapper stores the
 * map untyped, and the service casts it back to IMap<To, From> when converting.
 */
using System;

namespace LANLADOR.Foundation.Mapper
{
    public class MapperNode
    {
        public MapperNode()
        {
        }

        public Type ToType 
        {
            get;
            set;

        }

        public Type FromType 
        {
            get;
            set;
        }

        public object Mapper 
        {
            get;
            set;
        }

    }
}
