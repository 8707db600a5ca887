/*
 * Public entry point that wraps a caller's report and stream in a handle and hands it to one of
 * two step pipelines. Both pipelines share the single XmlSerializer built for Report in the
 * constructor. The async methods only run the synchronous ones on the thread pool, so the stream
 * must not be touched until the task completes.
 */
using System.IO;
using System.Threading.Tasks;
using AtdSerializer.Model;
using System.Xml.Serialization;

namespace AtdSerializer
{
    public class AtdSerializer : IAtdSerializer
    {
        private readonly IProcessor<SerializerProcHandle> _serializeProcessor;
        private readonly IProcessor<SerializerProcHandle> _deserializeProcessor;

        public AtdSerializer()
        {
            var serializer = new XmlSerializer(typeof(Report));
            _serializeProcessor = new SerializeProcessor(serializer);
            _deserializeProcessor = new DeserializeProcessor(serializer);
        }

        public void Serialize(Report report, Stream stream)
        {
            var handle = new SerializerProcHandle
            {
                Report = report,
                Stream = stream
            };

            _serializeProcessor.Run(handle);
        }

        public Report Deserialize(Stream stream)
        {
            var handle = new SerializerProcHandle
            {
                Stream = stream
            };

            // The deserialize pipeline fills Report on the same handle it was given and returns
            // that handle.
            return _deserializeProcessor.Run(handle).Report;
        }

        public Task SerializeAsync(Report report, Stream stream)
        {
            return Task.Run(() => { Serialize(report, stream); });
        }

        public Task<Report> DeserializeAsync(Stream stream)
        {
            return Task.Run(() => { return Deserialize(stream); });
        }
    }
}
