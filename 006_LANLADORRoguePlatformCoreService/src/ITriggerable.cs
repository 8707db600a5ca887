namespace LANLADOR.RoguePlatform.CoreServices
{
    /// <summary>
    /// Interface defining a triggerable object
    /// </summary>
    public interface ITriggerable
    {
        /// <summary>
        /// Method is called to trigger an object that implements this interface
        /// </summary>
        void Triggered();
    }
}
