using Android.Content;

namespace LANLADOR.Foundation.Android
{
    /**
     * @brief This class represents the LANLADOR Foundation Service Registrar. It is used to request a registration of a <FoundationService
     */
    public class FoundationServiceRegistrar
    {
        /**
         * @brief Intent action needed to indicate to the LANLADOR Foundation
         * that a new <FoundationService> wants to register with the LANLADOR Foundation.
         */
        public static readonly string REGISTER_SERVICE = "com.foundation.plugin.REGISTER_SVC";

        /**
         * @brief Intent action needed to describe services thatare being registered with LANLADOR Foundation.
         */
        public static readonly string REGISTRATION_INFO = "com.foundation.plugin.REGISTRATION_INFO";

        /**
         * @brief Method to broadcast a registration request to the LANLADOR Foundation.
         * @param context
         * @param request - Optional Package Name.
         */
        public static void RequestRegistration(Context context, string request)
        {
            // Sent as a broadcast with the registration action, which the host platform is
            // expected to receive.
            Intent intent = new Intent(FoundationServiceRegistrar.REGISTER_SERVICE);

            // The extra is only added when a request is given. A null request sends a bare
            // registration intent.
            if (request != null)
            {
                intent.PutExtra(FoundationServiceRegistrar.REGISTRATION_INFO, request);
            }

            context.SendBroadcast(intent);
        }
    }
}
