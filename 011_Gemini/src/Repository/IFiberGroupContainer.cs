using Gemini.Models;

namespace Gemini.Repository
{
    /// <summary>
    /// We need something that can hold a FiberGroup, but isn't a generic container for all
    /// sorts of objects.
    /// </summary>
    public interface IFiberGroupContainer
    {
        void SetFiberGroup(FiberGroup fiberGroup);
    }
}
