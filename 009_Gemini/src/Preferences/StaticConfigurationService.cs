/*
 * Fetches configuration from the client on a background task and stores each test method's guard
 * band in preferences, keyed by test method name. Update stops early, leaving preferences
 * unchanged, when no container comes back, the version is not an integer, or the version is 1 or
 * lower. Exceptions from the fetch, the conversion or the writes are logged inside the task, so
 * the returned task still completes normally.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using LANLADOR.Foundation.Common;
using Gemini.Client;
using Gemini.Shared;

namespace Gemini.Preferences
{
    public class StaticConfigurationService
    {
        private IGalaxyClient _client;
        private IGenericPreferencesService _preferences;

        public StaticConfigurationService(IGalaxyClient client, IGenericPreferencesService preferencesService)
        {
            _client = client;
            _preferences = preferencesService;
        }

        public Task Update()
        {
            return Task.Run(() =>
            {
                try
                {
                    var container = _client.GetConfiguration();

                    // Example: a version of "2" parses to 2 and is applied, while "1", "abc" or a
                    // null version are skipped.
                    var didParse = int.TryParse(container?.configuration?.version, out var version);

                    if (container == null || !didParse || version <= 1)
                    {
                        return;
                    }

                    var configurations = ConfigurationToKeyValuePair(container);

                    foreach (var keyValuePair in configurations)
                    {
                        // Keys are written one at a time, so an exception partway through leaves
                        // the earlier keys already stored.
                        _preferences.SetValueForKey(keyValuePair.Key,  keyValuePair.Value);
                    }
                }
                catch (Exception e)
                {
                    Logger.GetLogger().Error("Could not get static config information from MiteTo:D {0}", e);
                }
            });
        }

        private Dictionary<string, string> ConfigurationToKeyValuePair(JsonConfigurationContainer container)
        {
            var config = new Dictionary<string, string>();

            foreach (var band in container.configuration.guardband)
            {
                // Only the first guard band for each test method is kept; later duplicates are
                // just logged.
                if (!config.ContainsKey(band.testMethod))
                {
                    // The invariant culture keeps the decimal point as '.' whatever the device
                    // locale, so 0.5 is stored as "0.5".
                    config.Add(band.testMethod, band.guardBand.ToString(CultureInfo.InvariantCulture));
                }
                else
                {
                    Logger.GetLogger().Log("Miteto just returned two different guard bands for the same test method");
                }
            }

            return config;
        }
    }
}
