namespace Gemini.Models.Constants
{
    /// <summary>
    /// The engine set of a test head: DCQ has a singlemode and a multimode engine, DSM only
    /// singlemode engines and DMM only multimode engines.
    /// </summary>
    public enum FamilyType
    {
        DCQ,
        DSM,
        DMM
    }
}
