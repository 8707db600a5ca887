/*
 * Switches the VFL on or off, reads its state, and registers a standing change listener.
 */
namespace Gemini.Olts
{
    public interface IVFL
    {
        #region VFL

        void SetVFLChangedListener(OnVFLChangedListener callback);

        void GetVFLState(OnVFLChangedListener callback, OnErrorListener error);

        void SetVFLState(bool vflOn, OnVFLChangedListener callback, OnErrorListener error);

        #endregion
    }
}
