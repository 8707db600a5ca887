/*
 * Round-trips a byte payload through the JSON and BSON converters and exercises ConverterService
 * registration. A registered converter is used for its type, a second registration is refused, and
 * after unregistering the DefaultService is used, if one is set. The test also checks that
 * MapperService converts only the exact target and source pair it was registered with.
 */
using LANLADOR.Foundation.Converter;
using LANLADOR.Foundation.Mapper;
using Xunit;

namespace Gemini.Tests.Foundation
{
    /// <summary>JSON and BSON converters, the converter registry and the mapper.</summary>
    public class ConverterTests
    {
        [Fact]
        public void JsonAndBsonRoundTrip()
        {
            var blob = new Blob { Data = new byte[] { 1, 2, 250 } };
            // The bytes include 250, which is above 127, so the round trip is not limited to small
            // byte values.
            Assert.Equal(blob.Data, new JsonConverterService().FromBytes<Blob>(new JsonConverterService().ToBytes(blob)).Data);
            Assert.Equal(blob.Data, new BsonConvertService().FromBytes<Blob>(new BsonConvertService().ToBytes(blob)).Data);
        }

        [Fact]
        public void RegistryUsesTheRegisteredConverterElseTheDefault()
        {
            var converters = new ConverterService();
            converters.RegisterType<Blob>(new BlobConverter());
            // The registered converter returns the Data bytes unchanged, so { 9 } goes out and
            // comes back as is.
            Assert.Equal(new byte[] { 9 }, converters.FromBytes<Blob>(converters.ToBytes(new Blob { Data = new byte[] { 9 } })).Data);
            Assert.Throws<ConverterAlreadyRegisteredException>(() => converters.RegisterType<Blob>(new BlobConverter()));
            converters.UnregisterType<Blob>();
            // After unregistering, with no DefaultService set, ToBytes throws instead of falling
            // back.
            Assert.Throws<ConverterNotRegisteredException>(() => converters.ToBytes(new Blob()));
            // With a DefaultService set, an unregistered type goes through it instead.
            converters.DefaultService = new JsonConverterService();
            Assert.Equal(new byte[] { 9 }, converters.FromBytes<Blob>(converters.ToBytes(new Blob { Data = new byte[] { 9 } })).Data);
        }

        [Fact]
        public void MapperConvertsARegisteredPairAndRefusesAnUnregisteredOne()
        {
            var mapper = new MapperService();
            mapper.Register<string, int>(new IntToText());

            // The type arguments are ordered target then source: Convert<string, int>(7) maps an
            // int to a string, giving "#7".
            Assert.Equal("#7", mapper.Convert<string, int>(7));
            // The pair must match exactly. A long source, or int and string swapped, finds no
            // registration.
            Assert.Throws<MapNotRegisteredException>(() => mapper.Convert<string, long>(7L));
            Assert.Throws<MapNotRegisteredException>(() => mapper.Convert<int, string>("7"));
        }

        private class IntToText : IMap<string, int>
        {
            public string Map(int from) { return "#" + from; }
        }

        private class BlobConverter : IConverter<Blob>
        {
            public byte[] ToBytes(Blob obj) { return obj.Data; }

            public Blob FromBytes(byte[] data) { return new Blob { Data = data }; }
        }
    }

    public class Blob { public byte[] Data { get; set; } }
}
