/*
 * Reads the host and token from the launch parameters and wraps them in a SessionData. If either
 * value is null or empty, it returns a FailedToLoadCredentials result instead.
 */
using System.Threading;
using System.Threading.Tasks;

namespace GarbeNix.Authentication
{
    internal static class PorticoSession
    {
        /// <summary>
        /// Gets the credentials for the reporting module.
        /// </summary>
        public static async Task<SessionData> GetCredentials(CancellationToken cancellationToken = default)
        {
            LaunchParameters.GetCredentials(out var host, out var token);


            // An empty host or token counts as missing, so no session is built from only one of
            // them.
            if (string.IsNullOrEmpty(host) ||
                string.IsNullOrEmpty(token))
            {
                return new SessionData(AuthenticationError.FailedToLoadCredentials);
            }


            var credentials = new SessionData(host, token);


            if (credentials.HasError)
            {
                Log.ErrorFormat("Failed to get credentials. {0}", credentials.Error);
            }


            return credentials;
        }
    }
}
