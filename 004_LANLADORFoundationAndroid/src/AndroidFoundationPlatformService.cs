/*
 * Reports which platform the app runs as, fixed once at construction from the configuration's
 * IsFoundation flag: Foundation when set, otherwise Android.
 */
using LANLADOR.Foundation.Common;

namespace LANLADOR.Foundation.Android
{
    public class AndroidFoundationPlatformService : IFoundationPlatformService
    {
        private FoundationPlatforms _currentPlatform;

        public AndroidFoundationPlatformService(IConfigurationService configurationService)
        {
            _currentPlatform = configurationService.IsFoundation ? FoundationPlatforms.Foundation : FoundationPlatforms.Android;
        }

        public FoundationPlatforms GetCurrentPlatform()
        {
            return _currentPlatform;
        }
    }
}
