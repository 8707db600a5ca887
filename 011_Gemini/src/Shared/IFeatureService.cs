using System.Collections.Generic;

namespace Gemini.Shared
{
    /// <summary>
    /// Enumerates all runtime configurable features.
    /// </summary>
    /// <remarks>
    /// Options with a value need to be located in order to be nagivated to.
    /// </remarks>
    public enum Feature
    {
        /// <summary>
        /// Values are implicit starting at 0, so inserting a member renumbers every member after
        /// it.
        /// </summary>
        Projects = 0,
        ManualMode,
        TestSetups,
        Limits,
        RemoteMode,
        Referencing,
        SignIn,
        SignOut,
        Updates,
        Settings,
        Bluetooth,
        Help,
        MitetoStatus,
        ConnectStatus,
        Home,
        About,
        Results,
        Legal,
        Sync,
        PushNotification,
    }

    /// <summary>
    /// This service determines at runtime if a Feature should be enabled/disabled. Additionally, if the feature
    /// requires UI manipulation (i.e. a nav drawer option), this service determines it.
    /// </summary>
    /// <remarks>
    /// The log drawer option is always hidden but is a special case as it can be toggled.
    /// </remarks>
    public interface IFeatureService
    {
        bool IsFeatureEnabled(Feature feature);

        /// <summary>
        /// Not all features need UI represention beyond the runtime states, so this is optional. Returns the resource id of
        /// the drawable for the given feature, if and only if it has a navigation drawer option.
        /// </summary>
        /// <param name="feature">The feature in question that has a navigation drawer option.</param>
        /// <returns>The resource id of the feature or null if it was not found.</returns>
        /// <see cref="IsFeatureEnabled(Feature)" />
        int? GetNavDrawerResourceForFeature(Feature feature);
        /// <summary>
        /// Same lookup as GetNavDrawerResourceForFeature but for the home page; null means the
        /// feature has no home page entry.
        /// </summary>
        int? GetHomePageResourceForFeature(Feature feature);
        /// <summary>
        /// The feature lists are expected to match IsFeatureEnabled.
        /// </summary>
        List<Feature> EnabledFeatures { get; }
        List<Feature> DisabledFeatures { get; }
    }
}
