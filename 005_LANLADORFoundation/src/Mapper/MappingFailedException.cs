/*
 * Exception with only a parameterless constructor, so it carries the default message.
 */
using System;

namespace LANLADOR.Foundation.Mapper
{
    public class MappingFailedException : Exception
    {
        public MappingFailedException()
        {
        }
    }
}
