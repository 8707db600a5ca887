/*
 * Holds shared, read-only PropertyChangedEventArgs instances that view models pass to
 * PropertyChanged instead of allocating new ones. Each instance's PropertyName comes from nameof
 * of its own field, so the field name is exactly the property name that bindings will match.
 * Reusing one instance across raises works because the args carry only that name.
 */
using System.ComponentModel;

namespace LANLADOR.AppShell.ViewModels
{
    /// <summary>
    /// One PropertyChangedEventArgs per property name of the installer list and page models, so
    /// raising a change allocates nothing.
    /// </summary>
    internal static class PropertyChangedEventArgsCache
    {
        /// <summary>
        /// Renaming any of these fields also renames the property the event reports, so each field
        /// must stay identical to the view-model property it announces or bindings on that property
        /// stop updating.
        /// </summary>
        public static readonly PropertyChangedEventArgs ActivityIndicatorColor = new PropertyChangedEventArgs(nameof(ActivityIndicatorColor));
        public static readonly PropertyChangedEventArgs ActivityIndicatorVisible = new PropertyChangedEventArgs(nameof(ActivityIndicatorVisible));
        /// <summary>
        /// BackgroundColor, ButtonColor and the other colour names here are plain property names;
        /// which model owns them is decided by the code that raises them, not here.
        /// </summary>
        public static readonly PropertyChangedEventArgs BackgroundColor = new PropertyChangedEventArgs(nameof(BackgroundColor));
        public static readonly PropertyChangedEventArgs BriefDescription = new PropertyChangedEventArgs(nameof(BriefDescription));
        public static readonly PropertyChangedEventArgs ButtonColor = new PropertyChangedEventArgs(nameof(ButtonColor));
        public static readonly PropertyChangedEventArgs ButtonEnabled = new PropertyChangedEventArgs(nameof(ButtonEnabled));
        public static readonly PropertyChangedEventArgs ButtonText = new PropertyChangedEventArgs(nameof(ButtonText));
        public static readonly PropertyChangedEventArgs ButtonVisible = new PropertyChangedEventArgs(nameof(ButtonVisible));
        /// <summary>
        /// Description, BriefDescription, FullDescription and ShowFullDescription are distinct
        /// names, so raising one does not refresh bindings on the others; a model that changes
        /// several must raise each one.
        /// </summary>
        public static readonly PropertyChangedEventArgs Description = new PropertyChangedEventArgs(nameof(Description));
        public static readonly PropertyChangedEventArgs DescriptionStatus = new PropertyChangedEventArgs(nameof(DescriptionStatus));
        public static readonly PropertyChangedEventArgs FullDescription = new PropertyChangedEventArgs(nameof(FullDescription));
        public static readonly PropertyChangedEventArgs HasError = new PropertyChangedEventArgs(nameof(HasError));
        public static readonly PropertyChangedEventArgs Icon = new PropertyChangedEventArgs(nameof(Icon));
        /// <summary>
        /// IndeterminateProgress, Progress, ProgressColor and ProgressVisible are separate
        /// notifications, so changing Progress alone does not notify the visibility or colour
        /// bindings.
        /// </summary>
        public static readonly PropertyChangedEventArgs IndeterminateProgress = new PropertyChangedEventArgs(nameof(IndeterminateProgress));
        public static readonly PropertyChangedEventArgs Installing = new PropertyChangedEventArgs(nameof(Installing));
        public static readonly PropertyChangedEventArgs ListVisible = new PropertyChangedEventArgs(nameof(ListVisible));
        public static readonly PropertyChangedEventArgs Message = new PropertyChangedEventArgs(nameof(Message));
        public static readonly PropertyChangedEventArgs MessageColor = new PropertyChangedEventArgs(nameof(MessageColor));
        public static readonly PropertyChangedEventArgs MessageVisible = new PropertyChangedEventArgs(nameof(MessageVisible));
        public static readonly PropertyChangedEventArgs Name = new PropertyChangedEventArgs(nameof(Name));
        public static readonly PropertyChangedEventArgs Package = new PropertyChangedEventArgs(nameof(Package));
        public static readonly PropertyChangedEventArgs Progress = new PropertyChangedEventArgs(nameof(Progress));
        public static readonly PropertyChangedEventArgs ProgressColor = new PropertyChangedEventArgs(nameof(ProgressColor));
        public static readonly PropertyChangedEventArgs ProgressVisible = new PropertyChangedEventArgs(nameof(ProgressVisible));
        public static readonly PropertyChangedEventArgs ShowFullDescription = new PropertyChangedEventArgs(nameof(ShowFullDescription));
        /// <summary>
        /// The Status-prefixed entries differ from their unprefixed counterparts, for example
        /// StatusMessageColor and MessageColor, so each of the pair is notified independently.
        /// </summary>
        public static readonly PropertyChangedEventArgs StatusActivityIndicatorColor = new PropertyChangedEventArgs(nameof(StatusActivityIndicatorColor));
        public static readonly PropertyChangedEventArgs StatusActivityIndicatorVisible = new PropertyChangedEventArgs(nameof(StatusActivityIndicatorVisible));
        public static readonly PropertyChangedEventArgs StatusColor = new PropertyChangedEventArgs(nameof(StatusColor));
        public static readonly PropertyChangedEventArgs StatusMessage = new PropertyChangedEventArgs(nameof(StatusMessage));
        public static readonly PropertyChangedEventArgs StatusMessageColor = new PropertyChangedEventArgs(nameof(StatusMessageColor));
        public static readonly PropertyChangedEventArgs StatusMessageVisible = new PropertyChangedEventArgs(nameof(StatusMessageVisible));
        public static readonly PropertyChangedEventArgs StatusText = new PropertyChangedEventArgs(nameof(StatusText));
        public static readonly PropertyChangedEventArgs StatusVisible = new PropertyChangedEventArgs(nameof(StatusVisible));
        /// <summary>
        /// Like every field here, Version is created once by the static initializer and is never
        /// replaced.
        /// </summary>
        public static readonly PropertyChangedEventArgs Version = new PropertyChangedEventArgs(nameof(Version));
    }
}
