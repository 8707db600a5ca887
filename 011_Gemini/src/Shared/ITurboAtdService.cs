namespace Gemini.Shared
{
    /// <summary>
    /// Saves projects to .atd files, one report per fiber group.
    /// </summary>
    public interface ITurboAtdService : IAtdServiceBase<TurboAtdData>
    {
    }
}
