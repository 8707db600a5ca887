/*
 * Describes one package version for a model, and equality rests only on Id. The four-argument
 * constructor builds Id as package:version, so package "fw" with version "2.1" gives "fw:2.1".
 * Equals and GetHashCode both ignore model and url. Two instances with a null Id compare equal and
 * hash like the empty string.
 */
namespace Gemini.Shared
{
    public class SoftwareVersion
    {
        public string Id { get; set; }
        public string Package { get; set; }
        public string Version { get; set; }
        public string Url { get; set; }
        public string Model { get; set; }

        public SoftwareVersion() { }

        public SoftwareVersion(string model, string package, string version, string url)
        {
            this.Id = $"{package}:{version}";
            this.Package = package;
            this.Version = version;
            this.Url = url;
            this.Model = model;
        }

        public override int GetHashCode()
        {
            return (this.Id ?? string.Empty).GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var objImplied = obj as SoftwareVersion;


            if (objImplied == null)
            {
                return false;
            }
            else
            {
                return this.Id == objImplied.Id;
            }
        }
    }
}
