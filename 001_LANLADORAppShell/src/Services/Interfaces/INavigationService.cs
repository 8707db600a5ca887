/*
 * Contract for moving between pages, modals and popups; every call is asynchronous except the
 * drawer toggle and the two visibility checks. A target can be named by a string key that
 * Configure pairs with a page Type, by a generic type argument, by a Type or by a page object.
 * Optional object arrays carry parameters for the target, and most calls take an animated flag
 * that defaults to true.
 */
using System;
using System.Threading.Tasks;

namespace LANLADOR.AppShell.Services.Interfaces
{
    public interface INavigationService
    {
        void Configure (string pageKey, Type pageType);
        Task NavigateTo(string pageKey, bool animated = true);
        /// <summary>
        /// replaceExisting defaults to false and appears only on this key overload and the Type
        /// overload, so the generic and object overloads cannot request it.
        /// </summary>
        Task NavigateTo(string pageKey, object[] parameter, bool animated = true, bool replaceExisting = false);
        Task NavigateTo<T>(bool animated = true);
        Task NavigateTo<T>(object[] parameter, bool animated = true);
        Task NavigateTo(Type pageType, object[] parameter, bool animated = true, bool replaceExisting = false);
        Task NavigateTo(object page, bool animated = true);
        Task PopToRoot(bool animated = true);
        Task GoBack(bool animated = true);
        Task PopToPage(string pageKey, bool animated = true);
        Task PopToPage<T>(bool animated = true);
        Task PopToPage(Type pageType, bool animated = true);
        Task RemovePage(string pageKey);
        Task RemovePage<T>();
        Task RemovePage(Type pageType);
        void ChangeDrawerState(bool isPresented);

        Task PushModal(object page, bool animated = true);
        Task PushModal<T>(bool animated = true);
        Task PushModal(Type pageType, bool animated = true);
        Task PushModal<T>(object[] parameter, bool animated = true);
        Task PushModal(Type pageType, object[] parameter, bool animated = true);

        Task PopModal(bool animated = true);
        Task PopAllModals(bool animated = true);

        Task PushPopup<T>(bool animated = true);
        Task PushPopup(Type pageType, bool animated = true);
        Task PushPopup(object page, bool animated = true);

        Task PopPopup(bool animated = true);
        Task PopAllPopups(bool animated = true);

        Task RemovePopup<T>(bool animated = true);
        Task RemovePopup(Type popupType, bool animated = true);

        bool IsPageShown(Type pageType);
        bool IsPopupShown();
    }
}
