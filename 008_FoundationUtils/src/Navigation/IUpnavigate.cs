namespace Foundation.Utils.Navigation
{
    #region Interfaces

    /// <summary>
    /// Upnavigate type that is specific to a usage type and exposes
    /// the current node as a typed item.
    /// </summary>
    /// <typeparam name="T">The <see cref="IUpnavigate"/> type of the current node item.</typeparam>
    public interface IUpnavigate<out T>: IUpnavigate where T: class, IUpnavigate
    {
        /// <summary>
        /// Covariant in T, so an IUpnavigate&lt;Derived&gt; can be used where an
        /// IUpnavigate&lt;Base&gt; is expected.
        /// </summary>
        T CurrentNodeItem { get; }
    }

    /// <summary>
    /// Defines the interface for navigating back through a chain of nodes.
    /// </summary>
    /// <seealso cref="GoBack()"/>
    /// <seealso cref="CurrentNode"/>
    /// <seealso cref="NodeTag"/>
    /// <seealso cref="NextNodeTag"/>
    public interface IUpnavigate
    {
        /// <summary>
        /// the current node instance...
        /// </summary>
        object CurrentNode { get; }

        /// <summary>
        /// Authors undo semantics for a linked list like the above
        /// </summary>
        /// <remarks>
        /// This is roughly the same general semantics as a linked-list <c>deleteLeft</c>
        /// </remarks>
        bool GoBack();

        /// <summary>
        /// Destroys the node forefront.
        /// </summary>
        void DestroyNode();
        
        /// <summary>
        /// Lifecycle hooks with no contract stated here; callers should not assume any ordering
        /// among them beyond what implementations document.
        /// </summary>
        void PauseNode();
        void ResumeNode();
        void ClearCurrentNode();

        /// <summary>
        /// Node Tag to key off of when needing to navigate to a NON-head node tag...
        /// </summary>
        /// <value></value>
        string NodeTag{ get; }

        /// <summary>
        /// <see cref="NodeTag"/> of the Pending Node head to retrieve.
        /// </summary>
        string NextNodeTag { get; }
    }

    #endregion 

    #region Internal Usage

    /// <summary>
    /// Vends an <see cref="IUpnavigate"/> instance.
    /// </summary>
    internal interface IUpnavigateProvider
    {
        /// <summary>
        /// Internal, so only this assembly can obtain a navigator this way.
        /// </summary>
        IUpnavigate GetNavigatorInternal();
    }
    #endregion 
}
