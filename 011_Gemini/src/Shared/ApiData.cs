/*
 * Plain property holders shaped like JSON payloads: configuration with guard bands, organization,
 * software version and user device, with lowercase property names kept as they stand. Each
 * ToString prints the runtime type name and then label:value pairs, with a null string printed as
 * empty. The container nests one configuration, which in turn lists its guard bands.
 * JsonOrganization is the only class that converts into another model type.
 */
using System.Collections.Generic;
using System.Linq;

namespace Gemini.Shared
{
    public class JsonConfiguration
    {
        public string version { get; set; }
        public List<JsonGuardBand> guardband { get; set; }

        /// <summary>
        /// Each guard band is rendered by its own ToString, and the results are joined with
        /// newlines. They are placed on the lines after the version, so the output runs over
        /// several lines.
        /// </summary>
        public override string ToString()
        {
            var guardbandstring = string.Join("\n", guardband.Select(i => i.ToString()).ToArray());
            return $"{this.GetType()} version:{version ?? string.Empty} guardBand:\n{guardbandstring ?? string.Empty}";
        }
    }

    public class JsonConfigurationContainer
    {
        public JsonConfiguration configuration { get; set; }

        /// <summary>
        /// The null-conditional call means a container with no configuration prints only its type
        /// name and the label.
        /// </summary>
        public override string ToString()
        {
            return $"{this.GetType()} configuration:\n{configuration?.ToString() ?? string.Empty}";
        }
    }

    public class JsonGuardBand
    {
        public string testMethod { get; set; }
        public string label { get; set; }
        public double guardBand { get; set; }

        public override string ToString()
        {
            // guardBand is a double, so it always prints a number; the null fallback never applies
            // to it.
            return $"{this.GetType()} testMethod:{testMethod ?? string.Empty} label:{label ?? string.Empty} guardBand:{guardBand.ToString() ?? string.Empty}";
        }
    }

    public class JsonOrganization
    {
        public string id { get; set; }
        public string name { get; set; }
        public string href { get; set; }

        public JsonOrganization()
        {

        }

        /// <summary>
        /// Only id and name are passed to the Organization constructor; href is not carried over.
        /// </summary>
        public Organization ToOrganization()
        {
            return new Organization(this.id, this.name);
        }

        public override string ToString()
        {
            return $"{this.GetType()} id:{id ?? string.Empty} name:{name ?? string.Empty} href:{href ?? string.Empty}";
        }
    }

    public class JsonSoftwareVersion
    {
        public string pkg { get; set; }
        public string version { get; set; }
        public string url { get; set; }

        public JsonSoftwareVersion()
        {

        }

        public override string ToString()
        {
            return $"{this.GetType()} pkg:{pkg ?? string.Empty} version:{version ?? string.Empty} url:{url ?? string.Empty}";
        }
    }

    public class JsonUserDevice
    {
        public string tool { get; set; }
        public string platform { get; set; }
        public string provider { get; set; }
        public string deviceId { get; set; }

        public override string ToString()
        {
            return $"{this.GetType()} tool:{tool ?? string.Empty} platform:{platform ?? string.Empty} provider:{provider ?? string.Empty} deviceId:{deviceId ?? string.Empty}";
        }
    }
}
