namespace Gemini.Shared
{
    /// <summary>
    /// Reads projects and their fiber groups from the repositories for the .atd export.
    /// </summary>
    public interface ITurboAtdRepoService : IAtdRepoServiceBase<TurboAtdData>
    {
    }
}
