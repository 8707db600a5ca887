namespace Foundation.Utils.Collections
{
    /// <summary>
    /// A protocol to specify that an object has a naming key that identifies it.
    /// </summary>
    public interface IAFLNamedObject
    {
        /// <summary>
        /// A <c>Key</c> value to hold a key value that can be used to identify a "named" child object.
        /// </summary>
        string ObjectNameKey { get; }
    }
}
