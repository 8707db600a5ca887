/*
 * Reads the whole input stream as text, normalises it with AtdSanitizer, and deserializes a Report
 * from an in-memory copy. The steps run in registration order and pass that copy along through the
 * handle's Buffer before CleanUp closes it.
 */
using AtdSerializer.Model;
using System.IO;
using System.Xml.Serialization;

namespace AtdSerializer
{
    internal class DeserializeProcessor : Processor<SerializerProcHandle>
    {
        private readonly XmlSerializer _serializer;

        public DeserializeProcessor(XmlSerializer serializer)
        {
            _serializer = serializer;
            RegisterProcess(SanitizeData);
            RegisterProcess(Deserialize);
            RegisterProcess(CleanUp);
        }
        
        private void SanitizeData(SerializerProcHandle handle)
        {
            // The reader is not disposed, which leaves the caller's stream open.
            var reader = new StreamReader(handle.Stream);
            var data = reader.ReadToEnd();
            data = AtdSanitizer.SanitizeData(data);
            handle.Buffer = new MemoryStream();
            var writer = new StreamWriter(handle.Buffer);
            writer.Write(data);
            writer.Flush();
            // Rewinds the copy so the serializer reads from its start; the writer is left
            // undisposed because disposing it would close the buffer.
            handle.Buffer.Position = 0;
        }

        private void Deserialize(SerializerProcHandle handle)
        {
            handle.Report = (Report) _serializer.Deserialize(handle.Buffer);
        }

        private void CleanUp(SerializerProcHandle handle)
        {
            if (handle.Buffer != null)
            {
                handle.Buffer.Close();
                handle.Buffer.Dispose();
            }
        }
    }
}
