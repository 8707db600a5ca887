using System.Collections.Generic;

namespace Gemini.Services
{
    /// <summary>
    /// Takes no arguments, so a handler must read the current state from IAccountService itself.
    /// </summary>
    public delegate void AuthenticationStatusEventHandler();

    /// <summary>
    /// Interface for accessing Account-related functionality for the library.
    /// </summary>
    public interface IAccountService
    {
        /// <summary>
        /// called after user logs in and login completes -- has nothing to do with sync 
        /// </summary>
        event AuthenticationStatusEventHandler SignedIn;

        /// <summary>
        /// called when the user signs out 
        /// </summary>
        event AuthenticationStatusEventHandler SignedOut;

        /// <summary>
        /// Read Online, AccountName and the organization members together with IsSignedIn, because
        /// the state can change when SignedIn or SignedOut fire.
        /// </summary>
        string AccountName { get; }

        bool Online { get; }

        /// <summary>
        /// Contains the ID of the user's current Organization.
        /// </summary>
        string CurrentOrganizationId { get; }

        /// <summary>
        /// Contains the name of the user's current Organization.
        /// </summary>
        string CurrentOrganizationName { get; }

        /// <summary>
        /// Contains a list of Organizations along with their associated ACLs
        /// associated with the current user.
        /// </summary>
        List<Gemini.Shared.Organization> Organizations { get; }

        /// <summary>
        /// Determines if there are any Organizations associated with the user.
        /// </summary>
        bool HasAnyOrganization { get; }

        /// <summary>
        /// Determines if the user is assigned to more than one Organization.
        /// </summary>
        bool IsMultiOrganization { get; }

        /// <summary>
        /// Attempts to authenticate the user using the supplied credentials.
        /// </summary>
        /// <param name="email">A string containing the email address of the user.</param>
        /// <param name="password">A string containing the password of the user.</param>
        /// <param name="success">Callback invoked when authentication succeeds.</param>
        /// <param name="failed">Callback invoked with an exception if authentication fails.</param>
        void SignIn(string email, string password, System.Action success, System.Action<System.Exception> failed);

        void SignOut();

        /// <summary>
        /// fullSync defaults to false, which asks for an incremental sync; pass true to request a
        /// full sync instead.
        /// </summary>
        void Sync(bool fullSync = false);

        /// <summary>
        /// Organizations lists the organizations to choose from; ClearCurrentOrganization resets
        /// the choice.
        /// </summary>
        void SetCurrentOrganization(Shared.Organization organization);

        void ClearCurrentOrganization();

        /// <summary>
        /// Runs the full sync that follows a sign in; the SignedIn event is documented as unrelated
        /// to sync.
        /// </summary>
        void RunFullSyncPostSignIn();

        /// <summary>
        /// Signs in using the account already stored on the device.
        /// </summary>
        void FetchLocalAccountAndSignIn();

        bool IsSignedIn();

        /// <summary>
        /// Pause and Resume are meant to be called as a pair; the Paused value of
        /// CloudConnectionStateEnum reflects the state between them.
        /// </summary>
        void Pause();
        void Resume();
        string GetPassword();
    }
}
