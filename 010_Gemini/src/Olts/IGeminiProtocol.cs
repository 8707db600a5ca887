/*
 * Sends Gemini requests over a FoundationPipe supplied through SetPipe and delivers events to the
 * listener set with SetOnGeminiEventListener. The longer SendRequest overload adds a timeout and a
 * retry count that defaults to 1.
 */
using LANLADOR.Foundation.Common;

namespace Gemini.Olts
{
    public interface IGeminiProtocol
    {
        void SetPipe(FoundationPipe pipe);
        void SetOnGeminiEventListener(OnGeminiEventListener listener);
        void SendRequest(GeminiRequest request, OnGeminiRequestCompleteListener listener);
        void SendRequest(GeminiRequest request, OnGeminiRequestCompleteListener listener, int timeout, int retries = 1);
    }
}
