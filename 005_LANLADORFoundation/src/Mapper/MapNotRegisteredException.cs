/*
 * Exception thrown by the mapper when no map is registered for a requested pair of types.
 */
using System;

namespace LANLADOR.Foundation.Mapper
{
    public class MapNotRegisteredException: Exception
    {
        public MapNotRegisteredException(): base()
        {
        }
    }
}
