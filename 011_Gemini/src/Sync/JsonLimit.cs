/*
 * Converts between the Limit model and a flat form for JSON sync, in both directions. The Limit
 * constructor fills every field and rewrites the numeric loss-threshold map as string keys and
 * invariant-culture string values. CreateLimit reverses that by parsing the strings back into a
 * Dictionary<long, double> and rebuilding the fiber type through DetermineFiberType. Using the
 * invariant culture both ways keeps a value such as 0.75 as "0.75" whatever the device locale.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Gemini.Models;
using Gemini.Models.Constants;
using Gemini.Shared;
using Newtonsoft.Json;
using Convert = System.Convert;

namespace Gemini.Sync
{
    public class JsonLimit
    {
        public string id { get; set; }
        public long lastUpdated { get; set; }
        /// <summary>
        /// Within this class it is set only by the Limit constructor, from the source fiber type's
        /// mode id, and read only by DetermineFiberType as a fallback.
        /// </summary>
        protected string testPort { get; set; }
        public CategoryType? catType { get; set; }
        public StandardType? stdType { get; set; }
        public string fiberType { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public double? maxLength { get; set; }
        public string lossThresholdType { get; set; }
        public Dictionary<string, string> lossThresholds { get; set; }
        public double? lossPerSplice { get; set; }
        public double? lossPerConnector { get; set; }
        public bool archived { get; set; }
        public bool isCustomTestLimit { get; set; }
        public double? lossPerTestCordToTestCord { get; set; }
        public double? lossPerTestCordToFUT { get; set; }
        public List<string> referenceMethodsSupported { get; set; }
        public bool obsolete { get; set; }
        public string calculationToUse { get; set; }

        public JsonLimit()
        {
            // An explicit null in the JSON still replaces this empty map, which is why CreateLimit
            // checks for null before converting it.
            lossThresholds = new Dictionary<string, string>();
        }

        public JsonLimit(Limit limit)
        {
            id = limit.Id;
            lastUpdated = limit.LastUpdated;
            fiberType = limit.FiberType.Id;
            testPort = limit.FiberType.Mode.Id;
            name = limit.Name;
            description = limit.Description;
            maxLength = limit.MaxLength;
            lossThresholdType = limit.LossThresholdType;
            catType = limit.CategoryType;
            stdType = limit.StandardType;
            // Each key becomes its ToString text and each value an invariant-culture string, so
            // key 3 with value 0.5 becomes "3" -> "0.5"; Add throws ArgumentException if two pairs
            // yield the same key text.
            lossThresholds = limit.LossThresholds
                                  .Aggregate(new Dictionary<string, string>(), (output, pair) => {
                                      output.Add(pair.Key.ToString() ?? "", Convert.ToString(pair.Value, CultureInfo.InvariantCulture));
                                      return output;
                                  });
            lossThresholds = limit.LossThresholds
                                  .Aggregate(new Dictionary<string, string>(), (output, pair) => {
                                      output.Add(pair.Key.ToString() ?? "", Convert.ToString(pair.Value, CultureInfo.InvariantCulture));
                                      return output;
                                  });
            lossPerSplice = limit.LossPerSplice;
            lossPerConnector = limit.LossPerConnector;
            archived = limit.Archived;
            isCustomTestLimit = limit.IsCustomTestLimit;
            lossPerTestCordToTestCord = limit.LossPerTestCordToTC;
            lossPerTestCordToFUT = limit.LossPerTestCordToFUT;
            referenceMethodsSupported = limit.ReferenceMethodsSupported;
            obsolete = limit.Obsolete;
            calculationToUse = limit.CalculationToUse;
        }

        /// <summary>
        /// ReferenceMethodsSupported and LossThresholds are assigned only when the JSON values are
        /// non-null, so otherwise they keep whatever a new Limit starts with.
        /// </summary>
        public Limit CreateLimit()
        {
            var limit = new Limit();
            limit.Id = id;
            limit.LastUpdated = lastUpdated;
            limit.FiberType = DetermineFiberType();
            limit.Name = name;
            limit.Description = description;
            limit.CategoryType = catType;
            limit.StandardType = stdType;
            limit.MaxLength = maxLength;
            limit.LossThresholdType = lossThresholdType;
            limit.LossPerSplice = lossPerSplice;
            limit.LossPerConnector = lossPerConnector;
            limit.Archived = archived;
            limit.IsCustomTestLimit = isCustomTestLimit;
            if (lossThresholds != null) {
                limit.LossThresholds = lossThresholds
                    .Aggregate(new Dictionary<long, double>(), (dict, pair) => {
                                   // The indexer lets a later key overwrite an earlier one that
                                   // parses to the same number, such as "05" and "5"; int.Parse
                                   // throws FormatException on a non-integer key, and values parse
                                   // with the invariant culture so "0.5" is 0.5 in any locale.
                                   dict[int.Parse(pair.Key)] = double.Parse(pair.Value.ToString(), CultureInfo.InvariantCulture);
                                   return dict;
                               });
            }
            limit.LossPerTestCordToTC = lossPerTestCordToTestCord;
            limit.LossPerTestCordToFUT = lossPerTestCordToFUT;
            if(referenceMethodsSupported != null){
                limit.ReferenceMethodsSupported = referenceMethodsSupported;
            }
            limit.Obsolete = obsolete;
            limit.CalculationToUse = calculationToUse == null ? null : calculationToUse;
            return limit;
        }
        /// <summary>
        /// A non-null fiberType id wins and goes through FiberType.ForId; otherwise the mode id in
        /// testPort decides, MULTIMODE giving FiberType.MMF and any other mode FiberType.SMF.
        /// </summary>
        private FiberType DetermineFiberType()
        {
            if (fiberType != null) {
                return FiberType.ForId(fiberType);
            }
            return FiberMode.ForId(testPort) == FiberMode.MULTIMODE ? FiberType.MMF : FiberType.SMF;
        }

        /// <summary>
        /// Null id, name or description print as empty text.
        /// </summary>
        public override string ToString()
        {
            return string
               .Format("{0} id:{1} name:{2} description:{3} archived:{4}",
                    GetType(),
                    id ?? string.Empty,
                    name ?? string.Empty,
                    description ?? string.Empty,
                    archived
                 );
        }
    }
}
