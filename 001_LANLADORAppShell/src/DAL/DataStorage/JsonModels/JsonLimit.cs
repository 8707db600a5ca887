/*
 * Carries a test limit to and from JSON, with keys set by JsonProperty attributes. The constructor
 * flattens a stored Limit's LossThreshold list into a key-to-value dictionary. ToLimit turns that
 * dictionary back into LossThreshold objects linked by LimitId. Only the fiber type id travels;
 * the FiberType navigation property is not rebuilt.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace LANLADOR.AppShell.DAL.DataStorage.JsonModels
{
    public class JsonLimit
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("lastUpdated")]
        public long LastUpdated { get; set; }

        /// <summary>
        /// Protected and without a JsonProperty attribute, so Json.NET neither writes nor reads it.
        /// </summary>
        protected string TestPort{ get; set; }

        [JsonProperty("fiberType")]
        public string FiberType { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("maxLength")]
        public double? MaxLength { get; set; }

        [JsonProperty("lossThresholdType")]
        public string LossThresholdType { get; set; }

        [JsonProperty("lossThresholds")]
        public Dictionary<string, double> LossThresholds { get; set; }

        [JsonProperty("lossPerSplice")]
        public double? LossPerSplice { get; set; }

        [JsonProperty("lossPerConnector")]
        public double? LossPerConnector { get; set; }

        [JsonProperty("archived")]
        public bool Archived { get; set; }

        [JsonProperty("isCustomTestLimit")]
        public bool IsCustomTestLimit { get; set; }

        public JsonLimit()
        {
            // Starts with an empty dictionary so ToLimit can enumerate it when the JSON has no
            // lossThresholds key.
            LossThresholds = new Dictionary<string, double>();
        }

        public JsonLimit(Limit limit)
        {
            Id = limit.Id;
            LastUpdated = limit.LastUpdated;
            // limit.FiberType must be loaded, not just FiberTypeId, or this throws a
            // NullReferenceException.
            this.FiberType = limit.FiberType.Id;
            Name = limit.Name;
            Description = limit.Description;
            MaxLength = limit.MaxLength;
            LossThresholdType = limit.LossThresholdType;
            // limit.LossThresholds must be non-null, and entries with null keys are skipped. Two
            // thresholds with the same key make Dictionary.Add throw ArgumentException. For
            // example, thresholds ("a", 0.5) and ("b", 0.75) become {"a": 0.5, "b": 0.75}.
            LossThresholds = limit.LossThresholds.Where(e => e.Key != null).Aggregate(new Dictionary<string, double>(), (output, pair) =>
            {
                output.Add(pair.Key ?? "", pair.Value);
                return output;
            });
            LossPerSplice = limit.LossPerSplice;
            LossPerConnector = limit.LossPerConnector;
            Archived = limit.Archived;
            IsCustomTestLimit = limit.IsCustomTestLimit;
        }

        public Limit ToLimit()
        {
            return new Limit
            {
                Id = Id,
                Name = Name,
                FiberTypeId = this.FiberType,
                Description = Description,
                MaxLength = MaxLength,
                LossThresholdType = LossThresholdType,
                LossThresholds = LossThresholds.Select(pair => new LossThreshold
                {
                    LimitId = Id,
                    Key = pair.Key,
                    Value = (double)pair.Value
                }).ToList(),
                LossPerSplice = LossPerSplice,
                LossPerConnector = LossPerConnector,
                Archived = Archived,
                IsCustomTestLimit = IsCustomTestLimit,
            };
        }
    }
}
