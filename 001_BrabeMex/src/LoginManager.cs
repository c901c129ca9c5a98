using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using TMPro;

//variables used for holding information used to login
[System.Serializable]
public class LoginData
{
    public string token;
}

//variables to hold information about the users account
[System.Serializable]
public class UserInfoData
{
    public string id;
    public string name;
    public string role;   
    public VXRAccountInfo.AccountGroup current_group;
}

//variables to hold information on a specific product in users inventory
[System.Serializable]
public class InventoryItemData
{
    public string slotID;
    public string productID;
    public string title;
    public string purchased;
    public string expires;
    public string quantity;
    public string app;
    public string storefront;
    public string extra;
}

//variables to hold users inventory
[System.Serializable]
public class InventoryData
{
    public InventoryItemData[] inventory;
}

//used to hold objects of type T
[System.Serializable]
public class JSONArrayHelper<T>
{
    public T[] array;
}

/// <summary>
/// Signs in to the account service, then checks inventory, then loads account info. Only users with
/// a listed subscription reach the menu.
/// </summary>
public class LoginManager : MonoBehaviour
{
    private static LoginManager instance;

    public static LoginManager Instance
    {
        get { return instance; }
    }

    //UI elements
    public GameObject loginCanvas;
    public GameObject loginErrorMsg;
    public GameObject noSubErrorMsg;
    public GameObject networkErrorMsg;
    public GameObject userInfoCanvas;
    public TextMeshProUGUI usernameText;
    public GameObject logoutButton;
    public GameObject keyboardUI;
    public GameObject loadingUI;

    //other objects
    public MenuManager_FieldTripsVTT menuManager;

    private LoginData loginData;

    private UserInfoData userInfo;
    private InventoryData userInventory;

    private string expirationDate;

    private void Awake()
    {
        // A second instance destroys its whole GameObject, so only the first one answers Instance.
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
    }

    public void AttemptLogin(string email, string password)
    {
        // The coroutine runs up to its first yield before the UI toggles below.
        StartCoroutine(SendLoginRequest(email, password));
        keyboardUI.SetActive(false);
        loadingUI.SetActive(true);
    }

    private System.Collections.IEnumerator SendLoginRequest(string email, string password)
    {
        //adding login email and password information to form
        WWWForm form = new WWWForm();
        form.AddField("email", email);
        form.AddField("password", password);
        form.AddField("app", "vxrglobaltraveler");

        //posting login data to auth/log url with out form
        UnityWebRequest loginRequest = UnityWebRequest.Post(NorveVikLinks.NexusApiUrl + "/auth/login", form);
        yield return loginRequest.SendWebRequest();

        //send request and await the response
        if (loginRequest.result != UnityWebRequest.Result.Success)
        {
            Debug.Log(loginRequest.error);
            // 401 is shown as wrong credentials. Every other failure is shown as a network error.
            if (loginRequest.responseCode == 401)
            {
                loginErrorMsg.SetActive(true);
                noSubErrorMsg.SetActive(false);
                networkErrorMsg.SetActive(false);
            }
            else
            {
                networkErrorMsg.SetActive(true);
                loginErrorMsg.SetActive(false);
                noSubErrorMsg.SetActive(false);
            }

            //on error login failed
            loadingUI.SetActive(false);
            keyboardUI.SetActive(true);
            yield break;
        }


        //if request was succesful print to console and save the response as login data
        string json = loginRequest.downloadHandler.text;
        Debug.Log("login request succeeded");
        loginData = JsonUtility.FromJson<LoginData>(json);

        // The token is kept across sessions in PlayerPrefs, and it is also sent on the inventory
        // and account requests.
        PlayerPrefs.SetString("userToken", loginData.token);

        noSubErrorMsg.SetActive(false);
        loginErrorMsg.SetActive(false);


        // if logged in successfully, remove now outdated login.dat file with stored credentials
        string filePath = Path.Combine(Application.persistentDataPath, "credentials.dat");
        if (File.Exists(filePath))
        {
            // Stored credentials are removed only after the server has accepted a login.
            File.Delete(filePath);
        }

        //moving to the user info page
        StartCoroutine(GetUserInventory());

    }

    private System.Collections.IEnumerator GetUserInventory()
    {
        //getting user inventory by sending the login token as an authorization to the Inventory URL
        UnityWebRequest infoRequest = UnityWebRequest.Get(NorveVikLinks.NexusApiUrl + "/inventory");
        infoRequest.SetRequestHeader("Authorization", "Bearer " + loginData.token);
        yield return infoRequest.SendWebRequest();

        // On failure this shows the network error, and the sign-in chain stops here.
        if (infoRequest.result != UnityWebRequest.Result.Success)
        {
            Debug.Log(infoRequest.error);
            loadingUI.SetActive(false);
            keyboardUI.SetActive(true);
            networkErrorMsg.SetActive(true);
            yield break;
        }

        string response = infoRequest.downloadHandler.text;
        Debug.Log("Inventory response: " + response);

        userInventory = new InventoryData();
        userInventory.inventory = DeserializeJSONArray<InventoryItemData>(response);

        // An empty inventory array gives Length 0 and then fails the subscription check.
        Debug.Log(string.Format("User Inventory: {0}", userInventory.inventory.Length));

        VerifySubscription();
    }

    private System.Collections.IEnumerator GetUserInfo()
    {
        //getting user account info by sending the login token as an authorization
        UnityWebRequest infoRequest = UnityWebRequest.Get(NorveVikLinks.NexusApiUrl + "/account/info");
        infoRequest.SetRequestHeader("Authorization", "Bearer " + loginData.token);
        yield return infoRequest.SendWebRequest();

        //error handling
        if (infoRequest.result != UnityWebRequest.Result.Success)
        {
            Debug.Log(infoRequest.error);
            yield break;
        }

        //if successful read the user info
        string response = infoRequest.downloadHandler.text;
        //convert the user data into a UserInfoData variable that can be passed around
        userInfo = JsonUtility.FromJson<UserInfoData>(response);

        usernameText.text = userInfo.name;
        PlayerPrefs.SetString("userName", userInfo.name);

        //disable login canvas and enables user account info canvas
        userInfoCanvas.SetActive(true);
        loginCanvas.SetActive(false);

        //loading app content
        menuManager.StartMenuGeneration();


    }

    /// <summary>
    /// Hides the account UI before the server answers, so it stays hidden even if logout fails.
    /// </summary>
    public void RequestLogout()
    {
        //disable account info UI
        userInfoCanvas.SetActive(false);

        //send logout request
        StartCoroutine(SendLogoutRequest());
    }

    private System.Collections.IEnumerator SendLogoutRequest()
    {
        WWWForm form = new WWWForm();

        //posting logout url with empty form
        UnityWebRequest logoutRequest = UnityWebRequest.Post(NorveVikLinks.NexusApiUrl + "/auth/logout", form);
        yield return logoutRequest.SendWebRequest();

        // 400 is treated as already logged out and resets just as a success does. Other failures
        // leave the UI unchanged.
        if (logoutRequest.result != UnityWebRequest.Result.Success)
        {
            Debug.Log(logoutRequest.error);

            //already logged out
            if (logoutRequest.responseCode == 400) // no account is logged in
            {
                Debug.Log("Attempted Logout: No account is logged in");
                loginCanvas.SetActive(true);
                // DeleteAll clears every PlayerPrefs key, not just token, name and expiry.
                PlayerPrefs.DeleteAll();
            }

            yield break;
        }

        // Only an exact 200 resets the UI. Other success codes do nothing.
        if (logoutRequest.responseCode == 200)
        {
            Debug.Log("Attempted Logout: Account logged out");
            loginCanvas.SetActive(true);
            PlayerPrefs.DeleteAll();
        }
    }

    //Check the users product inventory to verify subscription
    private void VerifySubscription()
    {
        // Only the product ID grants access. The expiry string is stored exactly as received.
        bool hasSubscription = false;

        foreach (var item in userInventory.inventory)
        {
            //Checking all subscriptions
            if (item.productID == "vxrglobaltraveler.license.annual")
            {
                hasSubscription = true;
                // With several matching items, the last one in the list decides the stored expiry.
                expirationDate = item.expires;
                Debug.Log("Expires: " + expirationDate);

                //stores expiration date in local storage
                PlayerPrefs.SetString("expirationDate", expirationDate);
            }
            else if (item.productID == "vxrglobaltraveler.license.3month")
            {
                hasSubscription = true;
                expirationDate = item.expires;
                Debug.Log("Expires: " + expirationDate);

                //stores expiration date in local storage
                PlayerPrefs.SetString("expirationDate", expirationDate);
            }
            else if (item.productID == "vxrglobaltraveler.license.2-week")
            {

                hasSubscription = true;
                expirationDate = item.expires;
                Debug.Log("Expires: " + expirationDate);

                //stores expiration date in local storage
                PlayerPrefs.SetString("expirationDate", expirationDate);
            }
        }

        if (!hasSubscription)
        {
            // Logout hides the account UI while the login canvas and no-subscription message are
            // shown.
            RequestLogout();
            loginCanvas.SetActive(true);
            noSubErrorMsg.SetActive(true);
        }
        else
        {
            //if user has an active subscription proceed to get their account info and begin LP content
            StartCoroutine(GetUserInfo());
        }
    }

    /// <summary>
    /// JsonUtility can't parse a top-level array, so the text is wrapped first. For example,
    /// [{...}] becomes {"array":[{...}]}.
    /// </summary>
    public T[] DeserializeJSONArray<T>(string json)
    {
        return JsonUtility.FromJson<JSONArrayHelper<T>>(json = "{\"array\":" + json + "}").array;
    }

}
