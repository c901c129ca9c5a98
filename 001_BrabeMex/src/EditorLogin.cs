/*
 * Lets an inspector button log in with the credentials and 2FA code typed into this component,
 * passing them to the first VXRAccount found in the scene, which is then cached.
 */
using NaughtyAttributes;
using UnityEngine;
using BrabeMex.Startup;

public class EditorLogin : MonoBehaviour
{
    public string TestLogin = "";
    public string TestPassword = "";
    public string Test2FA = "";
    bool attemptingLogin;

    [SerializeField]
    bool rememberMe;

    VXRAccount account;

    public async void AttemptLogin()
    {
        // Drops repeat calls until the awaited login returns.
        if (attemptingLogin) return;
        attemptingLogin = true;
        await Account.Login(TestLogin, TestPassword, Test2FA, rememberMe);
        attemptingLogin = false;
    }

    private VXRAccount Account
    {
        get
        {
            if (account == null)
            {
                account = FindFirstObjectByType<VXRAccount>();
            }

            return account;
        }
    }

    [Button]
    public void ManuallyLogIn()
    {
        AttemptLogin();
    }
}
