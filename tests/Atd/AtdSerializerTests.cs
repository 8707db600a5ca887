/*
 * Checks that an .atd report with characters that are special in XML, such as < and &, can be
 * written and read back, and that its file path is built from the job name, route ends and cable
 * id. It also checks that a fiber's CRC stays the same when the current culture uses a comma as
 * the decimal mark.
 */
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using AtdSerializer.Model;
using AtdSerializer.Util;
using Gemini.Shared;
using Xunit;

namespace Gemini.Tests.Atd
{
    /// <summary>An .atd report written and read back.</summary>
    public class AtdSerializerTests
    {
        [Fact]
        public async Task ReportWrittenAndReadBackEqual()
        {
            var report = new Report();
            var job = new ReportJob { Name = "Job <1> & co" };
            var route = new ReportJobRoute { End1 = "A", End2 = "B" };
            route.Cable.Add(new ReportJobRouteCable { CableID = "C1" });
            job.Route.Add(route);
            report.Job.Add(job);

            var serializer = new global::AtdSerializer.AtdSerializer();
            var stream = new MemoryStream();
            await serializer.SerializeAsync(report, stream);
            Assert.Contains("<Report", System.Text.Encoding.UTF8.GetString(stream.ToArray()));
            // The stream is rewound so reading starts at the beginning of what was written.
            stream.Position = 0;
            var back = await serializer.DeserializeAsync(stream);

            Assert.Equal("Job <1> & co", back.Job[0].Name);
            Assert.Equal("C1", back.Job[0].Route[0].Cable[0].CableID);
            // The path is the job name, then a folder named End1_End2_CableID, then a file named
            // End1-End2-CableID.atd.
            Assert.Equal(Path.Combine("Job <1> & co", "A_B_C1", "A-B-C1.atd"), AtdFileUtility.GenerateFilePath(back));
        }

        [Fact]
        public void FiberCrcIsTheSameUnderACommaDecimalCulture()
        {
            var fiber = new CertificationFiberType();
            fiber.PowerData.Add(new PowerThresholdDataType { Value = -3.25, Reference = -1.5 });
            CultureInfo culture = CultureInfo.CurrentCulture;
            // The finally block puts the original culture back for the tests that follow.
            try
            {
                CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
                ushort invariant = AtdCrc.CalulateCRC(fiber);
                // Under de-DE, -3.25 is written as "-3,25", so the CRC must not depend on culture
                // formatting.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                Assert.Equal(invariant, AtdCrc.CalulateCRC(fiber));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
