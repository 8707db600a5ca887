/*
 * Decides which Feature enum values are on for this device and maps features to navigation-drawer
 * string resources. The constructor builds the resource maps first. It then enables every Feature
 * value and, on a Foundation configuration, moves PushNotification and ConnectStatus to the
 * disabled list. The lists are only filled during construction, and later calls just read them.
 * The home-page map is left empty, so GetHomePageResourceForFeature returns null for every
 * feature.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LANLADOR.Foundation.Common;
using Gemini.Shared;
using Foundation.Utils;
namespace Gemini.Services
{
    public class FeatureService : IFeatureService
    {
        private IConfigurationService _configService;

        private Dictionary<Feature, int> _navDrawerFeatureResourceMap;
        private Dictionary<Feature, int> _homePageFeatureResourceMap;
        /// <summary>
        /// _allFeatures holds every enum value, and the enabled and disabled lists together split
        /// it. On a non-Foundation device, the disabled list stays empty.
        /// </summary>
        List<Feature> _allFeatures;
        List<Feature> _enabledFeatures;
        List<Feature> _disabledFeatures;

        /// <summary>
        /// The live lists are returned, so a caller that changes them also changes what
        /// IsFeatureEnabled reports.
        /// </summary>
        public List<Feature> EnabledFeatures { get { return _enabledFeatures; } }
        public List<Feature> DisabledFeatures { get { return _disabledFeatures; } }

        public FeatureService(IConfigurationService configService)
        {        
            _configService = configService;
            // _allFeatures and _enabledFeatures are replaced in SetDefaultFeatures, and only
            // _disabledFeatures keeps this instance.
            _allFeatures = new List<Feature>();
            _enabledFeatures = new List<Feature>();
            _disabledFeatures = new List<Feature>();

            // Both steps run once, during construction.
            InitFeatureMaps();
            SetDefaultFeatures();
        }

        private void SetDefaultFeatures()
        {
            _allFeatures = new List<Feature>((Feature[]) Enum.GetValues(typeof(Feature)));
            // ToList makes a separate copy, so removing disabled features leaves _allFeatures
            // whole.
            _enabledFeatures = _allFeatures.ToList();

            if (_configService.IsFoundation)
            {
                RemoveFoundationFeatures();
            }
        }

        private void RemoveFoundationFeatures()
        {
            Logger.GetLogger().Log("FeatureService : Removing features for foundation device");

            _disabledFeatures.Add(Feature.PushNotification);
            _disabledFeatures.Add(Feature.ConnectStatus);

            // List.Remove drops the first match and does nothing if the feature is already absent.
            _disabledFeatures.ForEach(feature =>
            {
                _enabledFeatures.Remove(feature);
            });
        }

        public bool IsFeatureEnabled(Feature feature)
        {
            // This is a linear search of the enabled list.
            return _enabledFeatures.Contains(feature);
        }

        public int? GetNavDrawerResourceForFeature(Feature feature)
        {
            return GetResourceFromMap(feature, _navDrawerFeatureResourceMap);
        }

        public int? GetHomePageResourceForFeature(Feature feature)
        {
            return GetResourceFromMap(feature, _homePageFeatureResourceMap);
        }

        /// <summary>
        /// Any feature without a map entry yields null instead of throwing. For example,
        /// Feature.Home maps to nav_drawer_home.
        /// </summary>
        private int? GetResourceFromMap(Feature feature, Dictionary<Feature, int> map)
        {
            if (!map.ContainsKey(feature))
            {
                return null;
            }
            else
            {
                return map[feature];
            }
        }

        private void InitFeatureMaps()
        {
            // Disabled features still have entries here because the map never consults the enabled
            // list, so callers must check IsFeatureEnabled on their own.
            _navDrawerFeatureResourceMap = new Dictionary<Feature, int>
            {
                { Feature.Home, Resource.String.nav_drawer_home },
                { Feature.Projects, Resource.String.nav_drawer_projects },
                { Feature.Settings, Resource.String.nav_drawer_settings },
                { Feature.About, Resource.String.nav_drawer_about },
                { Feature.Bluetooth, Resource.String.nav_drawer_equipment },
                { Feature.Results, Resource.String.nav_drawer_results },
                { Feature.Help, Resource.String.nav_drawer_help },
                { Feature.Legal, Resource.String.nav_drawer_legal },
                { Feature.ConnectStatus, Resource.String.nav_drawer_connection },
                { Feature.Sync, Resource.String.nav_drawer_sync },
                { Feature.PushNotification, Resource.String.nav_drawer_notifications }
            };

            _homePageFeatureResourceMap = new Dictionary<Feature, int>();
        }
    }
}
