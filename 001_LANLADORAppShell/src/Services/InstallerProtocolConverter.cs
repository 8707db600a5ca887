/*
 * Encodes InstallerMessage objects as a flat JSON string dictionary and decodes them back. ToBytes
 * writes command, SerialNumber, a count and numbered item keys for the packages; FromBytes reads
 * the same keys and rebuilds each Package from its item string. Decoding never throws: any parsing
 * failure is stored on the message's Error and the partly filled message is returned.
 */
using System;
using System.Collections.Generic;
using LANLADOR.Foundation.Common;
using LANLADOR.Foundation.Converter;
using LANLADOR.AppShell.Services.Interfaces;

namespace LANLADOR.AppShell.Services
{
    public class InstallerProtocolConverter : IConverter<InstallerMessage>
    {
        private ILogger _logger;

        public InstallerProtocolConverter(ILogger logger)
        {
            _logger = logger;
        }

        public InstallerMessage FromBytes(byte[] data)
        {
            return SafeFromBytes(data);
        }

        public byte[] ToBytes(InstallerMessage obj)
        {
            // Absent fields are left out, not written as null; keys are case-sensitive, with
            // command in lower case and SerialNumber capitalized, matching what the parser reads.
            Dictionary<string, string> dict = new Dictionary<string, string>();
            if(obj.Command != null)
            {
                dict.Add("command", obj.Command);
            }

            if(obj.SerialNumber != null)
            {
                dict.Add("SerialNumber", obj.SerialNumber);
            }

            if(obj.Packages != null)
            {
                dict.Add("count", obj.Packages.Count.ToString());
                int counter = 0;
                // A null Model, Name or Version is concatenated as empty text, so a package with
                // no version goes out as "aflapps-meter-".
                foreach(Package package in obj.Packages)
                {
                    // Each package goes out as "Model-Name-Version", for example
                    // "aflapps-meter-1.2". The version is read back as all after the second
                    // hyphen; a hyphen inside the model or name will shift the fields.
                    dict.Add("item" + counter++, package.Model + "-" + package.Name + "-" + package.Version);
                }
            }

            return JSONFormatter.ToBytes(dict);
        }

        private InstallerMessage SafeFromBytes(byte[] bytes)
        {
            InstallerMessage obj = new InstallerMessage();

            try
            {
                UnsafeParseInstallerMessage(bytes, obj);
            }
            catch (Exception error)
            {
                obj.Error = error;
            }

            return obj;
        }

        private void UnsafeParseInstallerMessage(byte[] bytes, InstallerMessage obj)
        {
            Dictionary<string, string> dict = JSONFormatter.FromBytes(bytes);

            if(dict.ContainsKey("SerialNumber"))
            {
                obj.SerialNumber = dict["SerialNumber"];
            }

            if(dict.ContainsKey("command"))
            {
                obj.Command = dict["command"];
            }

            List<Package> packages = new List<Package>();

            // Without count the message gets an empty package list; a count that int.Parse rejects
            // throws here, leaving Packages unassigned and Error set by SafeFromBytes.
            if(!dict.ContainsKey("count"))
            {
                obj.Packages = packages;
                return;
            }

            string countStr = dict["count"];
            int count = int.Parse(countStr);

            // Items are looked up from item0 to item(count-1); a missing key is logged and
            // skipped, so the list can end up shorter than count.
            for(int i = 0; i < count; i++)
            {
                Package p = new Package();

                string key = string.Format("{0}{1}", "item", i);

                if(dict.ContainsKey(key))
                {
                    try
                    {
                        // The version keeps all after the second hyphen, so "a-b-c-d" gives version
                        // "c-d". Fewer than three pieces throws, and that item is skipped.
                        string[] packageDetails = dict[key].Split(new[] { '-' }, 3);

                        p.Model = packageDetails[0];
                        p.Name = packageDetails[1];
                        p.Version = packageDetails[2];
                        packages.Add(p);
                    }
                    catch(Exception)
                    {
                        _logger.Debug("Could not parse package name.");
                		continue;
                	}
                }
                else
                {
                    _logger.Debug("Failed to parse package");
                }
            }

            obj.Packages = packages;
        }
    }
}
