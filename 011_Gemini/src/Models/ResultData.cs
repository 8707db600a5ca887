/*
 * Collects a fiber's measurements: the loss and ORL lists, a length measurement and EFI results
 * from each end. The Has methods report which kinds are present, and TestSetup uses them to judge
 * completeness and failure. Merge folds incoming data into this instance, with each kind following
 * its own rule. LastUpdated reports the newest timestamp across everything held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gemini.Models.Constants;
using Gemini.Shared;

namespace Gemini.Models
{
    public class ResultData
    {
        public List<LossMeasurement> LossMeasurements { get; set; }

        public List<ORLLossMeasurement> ORLLossMeasurements { get; set; }
        public LengthMeasurement LengthMeasurement { get; set; }
        public EfiMeasurement MainEfiMeasurement { get; set; }
        public EfiMeasurement RemoteEfiMeasurement { get; set; }
        public long LastUpdated {
            get
            {
                // This is a running maximum that starts at 0. Despite its name, lastOrlMeasurement
                // below carries the overall maximum through every later step. Example: losses up
                // to 100, ORL up to 80 and a length at 120 give 120.
                long lastLossMeasurement = 0;
                if (!LossMeasurements.IsNullOrEmpty())
                {
                    lastLossMeasurement = LossMeasurements.Aggregate(lastLossMeasurement, (current, lossMeasurement) => Math.Max(current, lossMeasurement.Timestamp));
                }

                long lastOrlMeasurement = lastLossMeasurement;
                if (!ORLLossMeasurements.IsNullOrEmpty())
                {
                    lastOrlMeasurement = ORLLossMeasurements.Aggregate(lastOrlMeasurement, (current, oRLLossMeasurement) => Math.Max(current, oRLLossMeasurement.Timestamp));
                }

                if (this.LengthMeasurement != null)
                {
                    lastOrlMeasurement = Math.Max(this.LengthMeasurement.Timestamp, lastOrlMeasurement);
                }

                if (MainEfiMeasurement != null)
                {
                    lastOrlMeasurement = Math.Max(MainEfiMeasurement.Timestamp, lastOrlMeasurement);
                }

                if (RemoteEfiMeasurement != null)
                {
                    lastOrlMeasurement = Math.Max(RemoteEfiMeasurement.Timestamp, lastOrlMeasurement);
                }

                return lastOrlMeasurement;
            }
        }

        public bool HasOlts()
        {
            // OLTS data counts only when both a length measurement and at least one loss
            // measurement are present.
            return (LengthMeasurement != null) && (LossMeasurements != null) && (LossMeasurements.Count > 0);
        }

        public bool HasORL()
        {
            return (ORLLossMeasurements != null) && (ORLLossMeasurements.Count > 0);
        }

        public bool HasEfi()
        {
            return HasMainEfi() || HasRemoteEfi();
        }

        public bool HasMainEfi()
        {
            return MainEfiMeasurement != null;
        }

        public bool HasRemoteEfi()
        {
            return RemoteEfiMeasurement != null;
        }

        public void Merge(ResultData data)
        {
            if (data.HasOlts())
            {
                if (data.LengthMeasurement != null)
                {
                    // The incoming length replaces the current one only when it is strictly newer.
                    // On equal timestamps the current one stays.
                    if ((this.LengthMeasurement == null ||
                        this.LengthMeasurement.Timestamp < data.LengthMeasurement.Timestamp))
                    {
                        this.LengthMeasurement = data.LengthMeasurement;
                    }
                }

                // Unlike the length, loss measurements are replaced wholesale whenever the
                // incoming data has OLTS data.
                LossMeasurements = data.LossMeasurements;
            }

            if (data.HasORL())
            {
                ORLLossMeasurements = data.ORLLossMeasurements;
            }

            // Runs for both ends even when the incoming measurement is null. How the two are
            // combined is decided by EfiMeasurement.Merge.
            MainEfiMeasurement = EfiMeasurement.Merge(MainEfiMeasurement, data.MainEfiMeasurement);

            RemoteEfiMeasurement = EfiMeasurement.Merge(RemoteEfiMeasurement, data.RemoteEfiMeasurement);
        }

        public bool PassesAllMainGuardBands(Constants.TestMethod tm)
        {
            // A null list gives false, but an empty list gives true, because All over no elements
            // is true.
            return LossMeasurements != null && LossMeasurements.All(a => a.IsMainPassingGuardBand(tm));
        }

        public bool PassesAllRemoteGuardBands(Constants.TestMethod tm)
        {
            return LossMeasurements != null && LossMeasurements.All(a => a.IsRemotePassingGuardBand(tm));
        }
    }
}
