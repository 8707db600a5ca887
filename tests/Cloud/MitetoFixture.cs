/*
 * Holds the fixture server and a Fake helper for interfaces. MitetoFixture writes a users file
 * with one user in two organizations, starts the server on port 0 so the system picks a free port,
 * and removes both on Dispose. Fake builds a DispatchProxy whose members return what the given
 * function answers for each MethodInfo. When the function gives null for a value type, it returns
 * that type's default.
 */
using System;
using System.IO;
using System.Reflection;

namespace Gemini.Tests.Cloud
{
    /// <summary>
    /// The Miteto stand-in started on a free 127.0.0.1 port with one user in two organizations.
    /// </summary>
    public sealed class MitetoFixture : IDisposable
    {
        public const string Email = "ana@example.com";
        public const string Password = "fiber-ana";
        public const string OrgId = "org-acme";

        /// <summary>
        /// GetTempFileName creates the file, which the constructor then overwrites with the users
        /// JSON.
        /// </summary>
        private readonly string _usersFile = Path.GetTempFileName();

        public MitetoServer.Server Server { get; }

        public MitetoFixture()
        {
            File.WriteAllText(_usersFile, "{\"users\":[{\"email\":\"" + Email + "\",\"password\":\"" + Password + "\",\"organizations\":["
                + "{\"id\":\"" + OrgId + "\",\"name\":\"Acme Fiber\"},{\"id\":\"org-north\",\"name\":\"North Networks\"}]}]}");
            // Port 0 lets the system choose a free port; tests reach the server through
            // Server.BaseUrl.
            Server = MitetoServer.Server.Start(0, _usersFile);
        }

        public void Dispose()
        {
            Server.Dispose();
            // The server is disposed before its users file is deleted.
            File.Delete(_usersFile);
        }
    }

    /// <summary>
    /// An interface implementation whose members give what the answer function returns (default values otherwise).
    /// </summary>
    public class Fake : DispatchProxy
    {
        private Func<MethodInfo, object> _answer;

        public static T Of<T>(Func<MethodInfo, object> answer = null)
        {
            // DispatchProxy.Create returns T, so the cast goes through object to reach the Fake
            // fields.
            var fake = DispatchProxy.Create<T, Fake>();
            ((Fake)(object)fake)._answer = answer;
            return fake;
        }

        protected override object Invoke(MethodInfo method, object[] args)
        {
            // Only the MethodInfo is passed, so answers can depend on the member's name but not on
            // its arguments. Property getters appear as "get_" plus the property name.
            var result = _answer?.Invoke(method);
            // A null answer cannot be returned for a value type, so that type's default is created
            // instead, such as false for bool or 0 for int. Void methods and reference types get
            // null.
            if (result == null && method.ReturnType.IsValueType && method.ReturnType != typeof(void))
                return Activator.CreateInstance(method.ReturnType);
            return result;
        }

        public static Plugin.Connectivity.Abstractions.IConnectivity Online() =>
            Of<Plugin.Connectivity.Abstractions.IConnectivity>(m => m.Name == "get_IsConnected" ? (object)true : null);
    }
}
