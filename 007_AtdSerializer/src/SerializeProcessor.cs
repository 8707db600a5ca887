/*
 * Turns a Report into indented UTF-8 XML written to the caller's stream. Registered steps run in
 * order: stamp the schema version, serialize into an in-memory Buffer, copy that text to the
 * caller's stream, then close the Buffer. Routing through the Buffer lets the text be read back as
 * a string before it reaches the caller.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using AtdSerializer.Model;

namespace AtdSerializer
{
    internal class SerializeProcessor : Processor<SerializerProcHandle>
    {
        private readonly XmlSerializer _serializer;
        private readonly XmlWriterSettings _settings;

        public SerializeProcessor(XmlSerializer serializer)
        {
            _serializer = serializer;
            _settings = new XmlWriterSettings
            {
                Encoding = Encoding.UTF8,
                Indent = true
            };

            RegisterProcess(SetVersion);
            RegisterProcess(Serialize);
            RegisterProcess(PublishData);
            RegisterProcess(CleanUp);
        }

        private void SetVersion(SerializerProcHandle handle)
        {
            // Overwrites the version on the caller's Report object itself, so every written report
            // carries the current schema version.
            handle.Report.Version = Report.SCHEMA_VERSION;
        }

        private void Serialize(SerializerProcHandle handle)
        {
            handle.Buffer = new MemoryStream();
            var writer = XmlWriter.Create(handle.Buffer, _settings);
            _serializer.Serialize(writer, handle.Report);
        }

        private void SanitizeData(SerializerProcHandle handle)
        {
            handle.Buffer.Seek(0, SeekOrigin.Begin);
            var reader = new StreamReader(handle.Buffer);
            var data = reader.ReadToEnd();
            data = AtdSanitizer.SanitizeData(data);
            handle.Buffer.Close();
            handle.Buffer.Dispose();
            handle.Buffer = new MemoryStream();
            var writer = new StreamWriter(handle.Buffer);
            writer.Write(data);
            writer.Flush();
        }

        private void PublishData(SerializerProcHandle handle)
        {
            handle.Buffer.Seek(0, SeekOrigin.Begin);
            var reader = new StreamReader(handle.Buffer);
            var data = reader.ReadToEnd();
            // Reading left the buffer at its end; this rewinds it to the start again.
            handle.Buffer.Seek(0, SeekOrigin.Begin);
            var writer = new StreamWriter(handle.Stream);
            writer.Write(data);
            // Flush pushes the text into the caller's stream; the writer is not disposed, so that
            // stream stays open for the caller.
            writer.Flush();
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
