using System.IO;
using AtdSerializer.Model;

namespace AtdSerializer
{
    /// <summary>
    /// Carries the caller's stream, the intermediate buffer and the report between steps.
    /// </summary>
    internal class SerializerProcHandle
    {
        public Stream Buffer;
        public Stream Stream;
        public Report Report;
    }
}
