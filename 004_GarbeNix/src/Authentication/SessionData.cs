/*
 * Immutable result of a credential lookup: either a host and token with Error None, or an error
 * code with both strings null.
 */
namespace GarbeNix.Authentication
{
    public sealed class SessionData
    {
        internal readonly string Host;


        public readonly string Token;


        public readonly AuthenticationError Error;


        /// <summary>
        /// Host and Token are null whenever this is true.
        /// </summary>
        public bool HasError => Error != AuthenticationError.None;


        internal SessionData(string host, string token)
        {
            Host = host;
            Token = token;
            Error = AuthenticationError.None;
        }


        internal SessionData(AuthenticationError error)
        {
            Host = null;
            Token = null;
            Error = error;
        }
    }
}
