/*
 * Converts a fiber's test result between the model classes and a JSON shape used for differential
 * sync. The constructor reads a Result and keeps only loss, ORL and EFI data that is not older
 * than the given changedSince timestamp. ToResult goes the other way, building a Result and its
 * ResultData from a downloaded object. Each nested part is converted by its own Json wrapper
 * class. A part that is missing or was filtered out stays null in both directions.
 */
using Gemini.Client;
using Gemini.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gemini.Sync
{
    public class JsonTestResults
    {
        public string fiberId { get; set; }
        public string fiberGroupUuid { get; set; }
        public long lastUpdated { get; set; }
        public JsonLengthMeasurement lengthMeasurement { get; set; }
        public List<JsonLossMeasurement> mismatchLossMeasurements { get; set; }
        public List<JsonORLLossMeasurement> mismatchORLLossMeasurements { get; set; }
        public JsonEfiMeasurement mainEfi { get; set; }
        public JsonEfiMeasurement remoteEfi { get; set; }
        [JsonProperty("mainEnvironment")]
        public JsonTestEnvironment MainEnvironment { get; set; }
        [JsonProperty("remoteEnvironment")]
        public JsonTestEnvironment RemoteEnvironment { get; set; }

        public JsonTestResults() { }

        /// <summary>
        /// Create a JSON wrapper for an EIS Result object. This is used in the 
        /// context of a differential sync.
        /// </summary>
        /// <param name="result">The EIS result object.</param>
        /// <param name="changedSince">The timestamp from the last TestResult db update.</param>
        /// <param name="efiDataLoader"></param>
        public JsonTestResults(Result result, long changedSince, IEfiDataLoader efiDataLoader)
        {
            // The fiber number is sent as a string, and ToResult parses it back with long.Parse.
            this.fiberId = result.Fiber.ToString();
            this.fiberGroupUuid = result.FiberGroupUid;
            this.lastUpdated = result.LastUpdated;

            this.MainEnvironment = new JsonTestEnvironment(result.MainEnvironment);
            this.RemoteEnvironment = new JsonTestEnvironment(result.RemoteEnviroment);

            // The constructor requires result.Data to be non-null, since it is dereferenced with
            // no check.
            ResultData d = result.Data;
            if (d.LengthMeasurement != null)
            {
                this.lengthMeasurement = new JsonLengthMeasurement(d.LengthMeasurement);
            }

            if (d.LossMeasurements != null)
            {
                // Each loss measurement is wrapped and then filtered by its timestamp. For
                // example, with changedSince 1000, entries stamped 900 and 1200 leave only the
                // 1200 entry.
                this.mismatchLossMeasurements = new List<JsonLossMeasurement>(d.LossMeasurements.Select(lossMeasurement => new JsonLossMeasurement(lossMeasurement)));
                // just in case..
                this.mismatchLossMeasurements.RemoveAll(lossMeasurement => { return lossMeasurement.timestamp < changedSince; });
                // An empty filtered list is replaced by null, so the JSON never carries an empty
                // list. ToResult treats null as "no loss measurements".
                if (this.mismatchLossMeasurements.Count == 0)
                {
                    this.mismatchLossMeasurements = null;
                }
            }

            // ORL measurements get the same age filter and the same empty-to-null rule as the loss
            // list above.
            if (d.HasORL())
            {
                this.mismatchORLLossMeasurements = new List<JsonORLLossMeasurement>(d.ORLLossMeasurements.Select(orlMeasurement => new JsonORLLossMeasurement(orlMeasurement)));
                // just in case..
                this.mismatchORLLossMeasurements.RemoveAll(orlMeasurement => { return orlMeasurement.timestamp < changedSince; });
                if (this.mismatchORLLossMeasurements.Count == 0)
                {
                    this.mismatchORLLossMeasurements = null;
                }
            }

            // An EFI measurement is included only when it exists and its timestamp is at or after
            // changedSince. Otherwise mainEfi stays null.
            if (d.HasMainEfi() && d.MainEfiMeasurement.Timestamp >= changedSince)
            {
                this.mainEfi = new JsonEfiMeasurement(d.MainEfiMeasurement, efiDataLoader);
            }

            if (d.HasRemoteEfi() && d.RemoteEfiMeasurement.Timestamp >= changedSince)
            {
                this.remoteEfi = new JsonEfiMeasurement(d.RemoteEfiMeasurement, efiDataLoader);
            }
        }

        /// <summary>
        /// Create a Result from this Result. This is used to create a Result from a JSON download.
        /// </summary>
        /// <param name="projectUuid">The UUID of the Project to which this Result belongs.</param>
        /// <returns>A Result.</returns>
        public Result ToResult(string projectUuid)
        {
            Result result = new Result();
            // This throws if fiberId is null or is not a whole number.
            result.Fiber = long.Parse(fiberId);
            result.FiberGroupUid = fiberGroupUuid;
            result.ProjectUid = projectUuid;
            result.Data = new ResultData();
            // Null-conditional conversion leaves the length, EFI and environment parts null when
            // they were absent from the JSON.
            result.Data.LengthMeasurement = lengthMeasurement?.ToLengthMeasurement();
            if (mismatchLossMeasurements != null)
            {
                result.Data.LossMeasurements = new List<LossMeasurement>(mismatchLossMeasurements.Select(measurement => measurement.ToLossMeasurement()));
            }
            if (mismatchORLLossMeasurements != null)
            {
                result.Data.ORLLossMeasurements = new List<ORLLossMeasurement>(mismatchORLLossMeasurements.Select(orl => orl.ToOrlLossMeasurement()));
            }
            result.Data.MainEfiMeasurement = mainEfi?.ToMeasurement();
            result.Data.RemoteEfiMeasurement = remoteEfi?.ToMeasurement();
            result.MainEnvironment = MainEnvironment?.ToTestEnvironment();
            result.RemoteEnviroment = RemoteEnvironment?.ToTestEnvironment();
            return result;
        }

        public override string ToString()
        {
            // A missing list is shown as the literal marker "NULL!!!" so that it can be told apart
            // from an empty one.
            string mismatchString = mismatchLossMeasurements == null ?
                "NULL!!!" :
                string.Join("\n\t\t\t", mismatchLossMeasurements.Select(i => i.ToString()).ToArray());

            string mismatchorlString = mismatchORLLossMeasurements == null ?
            "NULL!!!" :
            string.Join("\n\t\t\t", mismatchORLLossMeasurements.Select(i => i.ToString()).ToArray());

            // lastUpdated is shown by reading the long as a DateTime binary value through
            // DateTime.FromBinary.
            return string.Format(
                    "{0}  fiberGroupUuid:{1} fiberId:{2} lastUpdated:{3}\n\t\t\tlengthMeasurement:\n\t\t\t{4}\n\t\t\tmismatchLossMeasurements:\n\t\t\t{5}\n\t\t\tmismatchOrlLossMeasurements:\n\t\t\t{6}\n",
                    GetType(), (fiberGroupUuid == null ? string.Empty : fiberGroupUuid), (fiberId == null ? string.Empty : fiberId), DateTime.FromBinary(lastUpdated),
                    lengthMeasurement, mismatchString, mismatchorlString);
        }
    }
}
