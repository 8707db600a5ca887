namespace Gemini.Shared
{
    /// <summary>
    /// The view that contains the subviews.
    /// </summary>
    public interface IMasterView
    {
        /// <summary>
        /// Transitions to the given subview.
        /// </summary>
        /// <param name="tag">The diagnostic name of the view.</param>
        /// <param name="view">The subview.</param>
        void TransitionToView(string tag, object view);
    }
}
