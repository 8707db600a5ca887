/*
 * Xamarin.Forms navigation across three kinds of stack: pushed pages, modals on the main page, and
 * popups through Rg.Plugins.Popup. Configure maps page keys to types, and pages are built by
 * reflection from a type and an argument array. When a page can't be built, the navigation is
 * skipped. Pushes, pops and removals act on CurrentNavigation, which is chosen afresh on every
 * call, so the same call lands on different stacks depending on what is open. Every operation
 * reads Application.Current.MainPage and needs one to be set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using LANLADOR.AppShell.AppCore.Messages;
using LANLADOR.AppShell.Services.Interfaces;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace LANLADOR.AppShell.Views.XamarinForms.Services
{
    /// <summary>
    /// Xamarin.Forms navigation of the shell. Pages are pushed on the navigation of the top modal
    /// page when one is open, otherwise on the detail page of the master-detail shell (or on the
    /// main page itself). Pages are made from their type, with the given constructor arguments.
    /// A page that cannot be made is reported to the messenger as an ErrorMessage.
    /// </summary>
    public class NavigationService : INavigationService
    {
        /// <summary>
        /// Page key to page type, filled by Configure. Every access locks the dictionary itself, so
        /// registrations and look-ups from different threads don't interleave.
        /// </summary>
        private readonly Dictionary<string, Type> _pagesByKey = new Dictionary<string, Type>();
        private readonly IMessenger _messenger;

        public NavigationService(IMessenger messenger)
        {
            _messenger = messenger;
        }

        public void Configure(string pageKey, Type pageType)
        {
            lock (_pagesByKey)
            {
                // A key configured twice keeps the last type.
                _pagesByKey[pageKey] = pageType;
            }
        }

        /// <summary>
        /// The page type configured for a key; an unknown key throws ArgumentException.
        /// </summary>
        public Type GetPageType(string pageKey)
        {
            lock (_pagesByKey)
            {
                Type pageType;
                if (!_pagesByKey.TryGetValue(pageKey, out pageType))
                    throw new ArgumentException($"No such page: {pageKey}. Did you forget to call NavigationService.Configure?", nameof(pageKey));
                return pageType;
            }
        }

        #region Pages

        public Task NavigateTo(string pageKey, bool animated = true)
        {
            // Passes null arguments, which CreatePage turns into an empty array so the page's
            // parameterless constructor is used.
            return NavigateTo(pageKey, null, animated);
        }

        public Task NavigateTo(string pageKey, object[] parameter, bool animated = true, bool replaceExisting = false)
        {
            return NavigateTo(GetPageType(pageKey), parameter, animated, replaceExisting);
        }

        public Task NavigateTo<T>(bool animated = true)
        {
            return NavigateTo(typeof(T), null, animated);
        }

        public Task NavigateTo<T>(object[] parameter, bool animated = true)
        {
            return NavigateTo(typeof(T), parameter, animated);
        }

        /// <summary>
        /// With replaceExisting, a page of the same type already on the stack is removed once the
        /// new one is shown.
        /// </summary>
        public async Task NavigateTo(Type pageType, object[] parameter, bool animated = true, bool replaceExisting = false)
        {
            var page = CreatePage(pageType, parameter);
            if (page == null)
                return;

            var navigation = CurrentNavigation;
            // Old pages are collected before the push because the new page has the same type and
            // would otherwise be removed too. Removing them only after the push keeps the stack
            // from emptying. For example, [Home, Details] pushing another Details with
            // replaceExisting leaves [Home, new Details].
            var existing = replaceExisting ? navigation.NavigationStack.Where(p => p.GetType() == pageType).ToList() : new List<Page>();
            await navigation.PushAsync(page, animated);
            foreach (var old in existing)
                navigation.RemovePage(old);
        }

        public Task NavigateTo(object page, bool animated = true)
        {
            // Unlike the type-based overloads, an object that isn't a Page throws
            // ArgumentException here instead of being reported as an ErrorMessage.
            return CurrentNavigation.PushAsync(AsPage(page), animated);
        }

        public Task PopToRoot(bool animated = true)
        {
            return CurrentNavigation.PopToRootAsync(animated);
        }

        /// <summary>
        /// Closes the top page: a pushed page if the current stack has one, otherwise the top modal.
        /// </summary>
        public async Task GoBack(bool animated = true)
        {
            var navigation = CurrentNavigation;
            // For example, a stack [Home, Settings] pops Settings. A stack holding only its root
            // closes the top modal instead, and with no modal open nothing happens.
            if (navigation.NavigationStack.Count > 1)
                await navigation.PopAsync(animated);
            else if (RootNavigation.ModalStack.Count > 0)
                await RootNavigation.PopModalAsync(animated);
        }

        public Task PopToPage(string pageKey, bool animated = true)
        {
            return PopToPage(GetPageType(pageKey), animated);
        }

        public Task PopToPage<T>(bool animated = true)
        {
            return PopToPage(typeof(T), animated);
        }

        /// <summary>
        /// Pops pages until one of the type is on top; when none is on the stack, nothing is popped.
        /// </summary>
        public async Task PopToPage(Type pageType, bool animated = true)
        {
            var navigation = CurrentNavigation;
            if (!navigation.NavigationStack.Any(p => p.GetType() == pageType))
                return;
            // Count > 1 keeps the root from being popped. For example, [A, B, C] with type B pops
            // C and stops with B on top.
            while (navigation.NavigationStack.Count > 1 && navigation.NavigationStack.Last().GetType() != pageType)
                await navigation.PopAsync(animated);
        }

        public Task RemovePage(string pageKey)
        {
            return RemovePage(GetPageType(pageKey));
        }

        public Task RemovePage<T>()
        {
            return RemovePage(typeof(T));
        }

        /// <summary>
        /// Removes the pages of the type from the current stack; the root page stays.
        /// </summary>
        public async Task RemovePage(Type pageType)
        {
            var navigation = CurrentNavigation;
            var stack = navigation.NavigationStack;
            // The top page is popped rather than removed, so the page below becomes current
            // through a normal pop without animation.
            if (stack.Count > 1 && stack.Last().GetType() == pageType)
                await navigation.PopAsync(false);
            // Skip(1) keeps the root page even when it is of the type. ToList takes a copy because
            // the stack changes during removal.
            foreach (var page in navigation.NavigationStack.Skip(1).Where(p => p.GetType() == pageType).ToList())
                navigation.RemovePage(page);
        }

        public void ChangeDrawerState(bool isPresented)
        {
            // Does nothing when the main page is not a master-detail shell.
            if (Application.Current?.MainPage is MasterDetailPage shell)
                shell.IsPresented = isPresented;
        }

        public bool IsPageShown(Type pageType)
        {
            var root = RootNavigation;
            // Searches the main page's stack, the modals and the shell's detail stack, and looks
            // one level into any NavigationPage among them. A page inside a modal NavigationPage
            // is therefore found.
            return root.NavigationStack.Concat(root.ModalStack).Concat(DetailStack)
                .SelectMany(Unwrap)
                .Any(p => p.GetType() == pageType);
        }

        #endregion

        #region Modals

        public Task PushModal(object page, bool animated = true)
        {
            // Modals always go on the main page's navigation, not on CurrentNavigation, so a new
            // modal sits on top of any open one.
            return RootNavigation.PushModalAsync(AsPage(page), animated);
        }

        public Task PushModal<T>(bool animated = true)
        {
            return PushModal(typeof(T), null, animated);
        }

        public Task PushModal(Type pageType, bool animated = true)
        {
            return PushModal(pageType, null, animated);
        }

        public Task PushModal<T>(object[] parameter, bool animated = true)
        {
            return PushModal(typeof(T), parameter, animated);
        }

        public async Task PushModal(Type pageType, object[] parameter, bool animated = true)
        {
            var page = CreatePage(pageType, parameter);
            // When the page can't be made, CreatePage has already sent an ErrorMessage and no
            // modal is pushed.
            if (page != null)
                await RootNavigation.PushModalAsync(page, animated);
        }

        public async Task PopModal(bool animated = true)
        {
            if (RootNavigation.ModalStack.Count > 0)
                await RootNavigation.PopModalAsync(animated);
        }

        public async Task PopAllModals(bool animated = true)
        {
            // Pops one modal at a time, awaiting each, until the modal stack is empty.
            while (RootNavigation.ModalStack.Count > 0)
                await RootNavigation.PopModalAsync(animated);
        }

        #endregion

        #region Popups

        public Task PushPopup<T>(bool animated = true)
        {
            return PushPopup(typeof(T), animated);
        }

        public async Task PushPopup(Type pageType, bool animated = true)
        {
            // Popups are made with no constructor arguments. A page that is made but is not a
            // PopupPage throws from the overload below.
            var page = CreatePage(pageType, null);
            if (page != null)
                await PushPopup(page, animated);
        }

        public Task PushPopup(object page, bool animated = true)
        {
            var popup = page as PopupPage;
            if (popup == null)
                throw new ArgumentException($"{page?.GetType()} is not a popup page.", nameof(page));
            return PopupNavigation.Instance.PushAsync(popup, animated);
        }

        public async Task PopPopup(bool animated = true)
        {
            // With no popup open, this does nothing instead of calling the popup service.
            if (IsPopupShown())
                await PopupNavigation.Instance.PopAsync(animated);
        }

        public async Task PopAllPopups(bool animated = true)
        {
            if (IsPopupShown())
                await PopupNavigation.Instance.PopAllAsync(animated);
        }

        public Task RemovePopup<T>(bool animated = true)
        {
            return RemovePopup(typeof(T), animated);
        }

        public async Task RemovePopup(Type popupType, bool animated = true)
        {
            // ToList copies the matching popups because removing them changes PopupStack while it
            // is being walked.
            foreach (var popup in PopupNavigation.Instance.PopupStack.Where(p => p.GetType() == popupType).ToList())
                await PopupNavigation.Instance.RemovePageAsync(popup, animated);
        }

        public bool IsPopupShown()
        {
            return PopupNavigation.Instance.PopupStack.Count > 0;
        }

        #endregion

        #region Helpers

        private static INavigation RootNavigation
        {
            get
            {
                var main = Application.Current?.MainPage;
                // Every navigation call goes through here, so without a main page all of them
                // throw InvalidOperationException.
                if (main == null)
                    throw new InvalidOperationException("The application has no main page to navigate from.");
                return main.Navigation;
            }
        }

        /// <summary>
        /// Empty when the main page isn't a master-detail shell or has no detail page.
        /// </summary>
        private static IEnumerable<Page> DetailStack =>
            (Application.Current?.MainPage as MasterDetailPage)?.Detail?.Navigation.NavigationStack ?? Enumerable.Empty<Page>();

        /// <summary>
        /// The navigation that new pages go on: the top modal's, else the shell's detail page's,
        /// else the main page's.
        /// </summary>
        private static INavigation CurrentNavigation
        {
            get
            {
                var root = RootNavigation;
                var modal = root.ModalStack.LastOrDefault();
                if (modal != null)
                    return modal.Navigation;
                // RootNavigation has already thrown when there is no main page, so
                // Application.Current is set here.
                if (Application.Current.MainPage is MasterDetailPage shell && shell.Detail != null)
                    return shell.Detail.Navigation;
                return root;
            }
        }

        private static IEnumerable<Page> Unwrap(Page page)
        {
            yield return page;
            // Only one level is unwrapped: a NavigationPage found in the inner stack is yielded
            // but not opened again.
            if (page is NavigationPage navigationPage)
            {
                foreach (var inner in navigationPage.Navigation.NavigationStack)
                    yield return inner;
            }
        }

        private static Page AsPage(object page)
        {
            var result = page as Page;
            if (result == null)
                throw new ArgumentException($"{page?.GetType()} is not a page.", nameof(page));
            return result;
        }

        private Page CreatePage(Type pageType, object[] parameter)
        {
            try
            {
                // Activator picks the constructor that matches the argument types. For example, an
                // array holding one TestSetupBase selects
                // TestSetupsCreateSecondPage(TestSetupBase). A type that isn't a Page fails the
                // cast and is reported like any other failure.
                return (Page)Activator.CreateInstance(pageType, parameter ?? new object[0]);
            }
            catch (Exception e)
            {
                // A constructor that throws arrives wrapped in TargetInvocationException, so the
                // inner exception is reported to show the actual cause.
                var error = e is System.Reflection.TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                _messenger?.Send(new ErrorMessage
                {
                    ErrorFrom = pageType,
                    IsGenericError = false,
                    Exception = error,
                    Title = pageType?.Name,
                    Message = error.Message
                });
                // Null tells callers to skip the navigation.
                return null;
            }
        }

        #endregion
    }
}
