/*
 * Records one fiber's test outcome within a project and fiber group, with the measurement data and
 * the environments at both ends. LastUpdated is read from Data, which the constructor creates, so
 * Data is non-null until reassigned.
 */
namespace Gemini.Models
{
    public class Result
    {
        public long _Id { get; set; }
        public string ProjectUid { get; set; }
        public string FiberGroupUid { get; set; }
        public long Fiber { get; set; }
        public long LastUpdated {
            get
            {
                return Data.LastUpdated;
            }
        }
        public bool Passed { get; set; }
        public bool Complete { get; set; }
        public ResultData Data { get; set; }

        /// <summary>
        /// This is only the inverse of Passed, so a result with Passed false counts as failed
        /// whether or not it is Complete.
        /// </summary>
        public bool Failed { get { return !Passed; } }

        public TestEnvironment RemoteEnviroment { get; set; }
        public TestEnvironment MainEnvironment { get; set; }

        public Result()
        {
            this.Data = new ResultData();
        }
    }
}
