/*
 * Request handler: given a Y request, it returns a ResponsePointer of X.
 */
using Newtonsoft.Json;

namespace LANLADOR.Foundation.Protocols
{
    public delegate ResponsePointer<X> OnRequestReceived<X, Y>(Y request);
}
