/*
 * Callback reporting transfer progress as a single integer value.
 */
using LANLADOR.Foundation.Converter;

namespace LANLADOR.Foundation.Protocols
{
    public delegate void ProgressUpdatedEventHandler(int progress);
}
