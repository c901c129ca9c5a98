/*
 * Fills the player menu with account details: avatar image, profile picture, role, nickname, email
 * and group. EnableMenu does this work and runs again on login, logout, nickname change and before
 * reload. It awaits FetchPFP, which polls a web request once per frame, for the profile picture.
 */
using System.Threading.Tasks;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using BrabeMex.Startup;
using TMPro;

public class PlayerMenu : VXRLCallbacks
{
    [SerializeField] TextMeshProUGUI displayname;
    [SerializeField] TextMeshProUGUI email;
    [SerializeField] TextMeshProUGUI role;
    [SerializeField] TextMeshProUGUI org;
    [SerializeField] Image pfp;
    [SerializeField] Image staticDisplay;
    [SerializeField] Sprite blankPfp;
    public Button changeName;
    [SerializeField] VXRLMenuInfoPopup changeNameInfo;

    /// <summary>
    /// async void, so callers do not wait for the picture download; the role, name, email and group
    /// steps run only after it finishes.
    /// </summary>
    public async void EnableMenu()
    {
        if (VXRLMenu.MiniMenu && staticDisplay && VXRAccount.Instance.staticAvatarImage != null)
        {
            staticDisplay.sprite = VXRAccount.Instance.staticAvatarImage;
            staticDisplay.enabled = true;
        }
        else if (staticDisplay) staticDisplay.enabled = false;

        // Name changes are allowed for a non-demo logged-in account, or whenever
        // OneOfTheDevThingsEnabled is set; the info popup is enabled exactly when they are not.
        changeName.interactable = (VXRAccount.Instance.IsLoggedIn &&
                                   !VXRAccount.Instance.IsLoggedInDemoAccount) ||
                                   VXRAccount.Instance.OneOfTheDevThingsEnabled;
        changeNameInfo.enabled = !changeName.interactable;

        // A fetch happens only while the current sprite is still blank, so a loaded picture is not
        // fetched again on each refresh.
        if (!VXRAccount.Instance.IsLoggedIn || VXRAccount.Instance.IsLoggedInDemoAccount)
            pfp.sprite = blankPfp;
        else if (pfp.sprite == blankPfp)
        {
            var pfpAccount = VXRAccount.Instance.accountInfo;
            string pfpUrl = pfpAccount.pfp;
            Texture2D pfpTexture = await FetchPFP(pfpUrl);
            // The account may have changed during the await, so the texture is applied only if the
            // same account and URL are still current; otherwise it is discarded. A failed fetch
            // resets the sprite to blank.
            if (VXRAccount.Instance.IsLoggedIn && !VXRAccount.Instance.IsLoggedInDemoAccount &&
                VXRAccount.Instance.accountInfo == pfpAccount && pfpAccount.pfp == pfpUrl)
            {
                if (pfpTexture == null)
                    pfp.sprite = blankPfp;
                else
                    pfp.sprite = Sprite.Create(pfpTexture, new Rect(0, 0, pfpTexture.width, pfpTexture.height), Vector2.zero);
            }
        }

        //role
        if (VXRAccount.Instance.IsLoggedIn && !VXRAccount.Instance.IsLoggedInDemoAccount && VXRAccount.Instance.accountInfo != null && !string.IsNullOrEmpty(VXRAccount.Instance.accountInfo.role))
        {
            string roleName = VXRAccount.Instance.accountInfo.role;
            // Role "org-admin" gives the key vxrlmenu_nexusrole_org_admin, with fallback text
            // "Org-admin" when no translation exists.
            string translationKey = $"vxrlmenu_nexusrole_{roleName.Replace('-', '_').ToLower()}";
            
            VXRLTranslationHandler.TranslateImmediate(role, new VXRLTranslation(translationKey)
                .WithFallbackText(char.ToUpper(roleName[0]) + roleName[1..]));
        }
        else if (VXRAccount.Instance.IsLoggedInDemoAccount)
        {
            VXRLTranslationHandler.TranslateImmediate(role, "common_demo");
        }
        else
        {
            VXRLTranslationHandler.TranslateImmediate(role, "common_guest");
        }
        
        // displayname
        displayname.text = PhotonNetwork.NickName;

        //email
        if (VXRAccount.Instance.IsLoggedIn)
        {
            // Email and group name are shown as plain text, not as translation keys.
            VXRLTranslationHandler.TranslateImmediate(this.email, VXRLTranslation.AsPlainText(VXRAccount.Instance.accountInfo.email));
            //org
            if (VXRAccount.Instance.accountInfo.current_group != null)
                VXRLTranslationHandler.TranslateImmediate(org, VXRLTranslation.AsPlainText(VXRAccount.Instance.accountInfo.current_group.name));
            else
            {
                VXRLTranslationHandler.TranslateImmediate(org, "common_na");
            }
        }
        else
        {
            VXRLTranslationHandler.TranslateImmediate(this.email, "vxrlmenu_signin_logged_out");
            VXRLTranslationHandler.TranslateImmediate(this.org, "vxrlmenu_signin_logged_out");
        }
        
        FirstTimeBadges.UpdateBadge("nickname");
    }

    public override void OnLoginSuccessful()
    {
        EnableMenu();
    }

    public override void OnLogoutSuccessful()
    {
        EnableMenu();
    }

    public override void OnNickNameChanged()
    {
        EnableMenu();
    }

    public override void OnBeforeReload()
    {
        EnableMenu();
    }

    /// <summary>
    /// Returns null for an empty URL or a failed request, logging the error, and otherwise the
    /// downloaded texture. It polls isDone once per frame rather than awaiting the operation.
    /// </summary>
    public async Task<Texture2D> FetchPFP(string pfpUrl)
    {
        if (string.IsNullOrEmpty(pfpUrl))
            return null;
        using UnityWebRequest request = UnityWebRequestTexture.GetTexture(pfpUrl);
        UnityWebRequestAsyncOperation asyncOperation = request.SendWebRequest();


        while (!asyncOperation.isDone)
            await Awaitable.NextFrameAsync();

        if (request.result == UnityWebRequest.Result.Success)
            return ((DownloadHandlerTexture)request.downloadHandler).texture;

        Debug.LogError("Error fetching profile picture: " + request.error);

        return null;
    }
}
