/*
 * Lets code ask which platform it runs on, and obtain carrier information through a separate
 * factory.
 */
namespace LANLADOR.Foundation.Common
{
    public enum FoundationPlatforms
    {
        /// <summary>
        /// Being first, Unknown has value zero and is the default of an uninitialized
        /// FoundationPlatforms.
        /// </summary>
        Unknown,
        iOS,
        Android,
        Foundation,
        Windows
    }

    public interface ICarrierInformationFactory
    {
        CarrierInformation GetCarrierInfomation();
    }

    public interface IFoundationPlatformService
    {
        FoundationPlatforms GetCurrentPlatform();
    }
}
