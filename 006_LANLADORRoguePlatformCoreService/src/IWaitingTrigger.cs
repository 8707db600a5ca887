namespace LANLADOR.RoguePlatform.CoreServices
{
    /// <summary>
    /// Interface defining a service used to trigger any objects that implement the ITriggerable interface
    /// </summary>
    public interface IWaitingTrigger
    {
        /// <summary>
        /// Method used to set an object that implements the ITriggerable interface
        /// </summary>
        /// <param name="triggerable">Object that implements the ITriggerable interface object to update</param>
        void SetItem(ITriggerable triggerable);

        /// <summary>
        /// Method used to trigger all objects that have been given to the IWaitingTrigger object with a call to SetItem
        /// </summary>      
        void Trigger();

        /// <summary>
        /// Contains whether the trigger has been fired
        /// </summary>
        bool IsTriggered { get; set; }
    }
}
