/*
 * Outcome codes for credential loading; None means no error occurred.
 */
namespace GarbeNix.Authentication
{
    public enum AuthenticationError
    {
        None,
        RequestCancelled,
        FailedToLoadCredentials
    }
}
