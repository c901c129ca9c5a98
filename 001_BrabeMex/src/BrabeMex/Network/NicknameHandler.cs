/*
 * Keeps the Photon nickname in step with the user's display name. On start, login and logout, the
 * name is taken from the non-demo account, then from a name saved in PlayerPrefs, and if both are
 * empty a new one is generated. Saving stores the name through the account web API for a logged-in
 * non-demo user, or in PlayerPrefs otherwise. It then updates the room's HostName when this client
 * is master, sets the nickname and raises OnNickNameChanged. If the web request fails, the
 * account's current name is saved again, skipping the web API.
 */
using Photon.Pun;
using System;
using System.Collections;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using BrabeMex.Startup;

namespace BrabeMex.Network
{
    public class NicknameHandler : VXRLCallbacks
    {
        void Start()
        {
            LoadDisplayName();
        }

        public override void OnLoginSuccessful()
        {
            LoadDisplayName();
        }

        public override void OnLogoutSuccessful()
        {
            LoadDisplayName();
        }

        /// <summary>
        /// The OnNickNameChanged callback fires only when the nickname actually changes.
        /// </summary>
        public void LoadDisplayName()
        {
            string newName = "";

            if (VXRAccount.Instance.IsLoggedIn && !VXRAccount.Instance.IsLoggedInDemoAccount)
            {
                newName = VXRAccount.Instance.accountInfo.name;
            }

            if (string.IsNullOrEmpty(newName) && PlayerPrefs.HasKey("DisplayName"))
            {
                newName = PlayerPrefs.GetString("DisplayName");
            }

            if (string.IsNullOrEmpty(newName))
            {
                // ResetDisplayName always ends with a non-empty name, so the save it calls does
                // not loop back here.
                ResetDisplayName();
                return;
            }

            if (PhotonNetwork.NickName == newName) return;
            PhotonNetwork.NickName = newName;
            VXRLCallbackDispatch.TriggerVXRLCallback(VXRLCallbackMethod.OnNickNameChanged, (listener) => { listener.OnNickNameChanged(); });
        }

        public void SaveDisplayName(NewVXRLInputField input)
        {
            SaveDisplayName(input.InputFieldText);
        }

        /// <summary>
        /// skipNexus is set only on the failure path of the web request, so a rejected name is not
        /// sent to the server again.
        /// </summary>
        async void SaveDisplayName(string newName, bool skipNexus = false)
        {
            if (string.IsNullOrEmpty(newName))
            {
                ResetDisplayName();
                return;
            }

            if (!skipNexus && VXRAccount.Instance.IsLoggedIn && !VXRAccount.Instance.IsLoggedInDemoAccount)
            {
                await SetDisplayNameInNexus(newName);
            }
            else
            {
                PlayerPrefs.SetString("DisplayName", newName);
                PlayerPrefs.Save();
            }

            // Only the master client rewrites room properties: every custom property is copied and
            // only HostName takes the new name, then the whole table is set on the room.
            if (PhotonNetwork.InRoom && PhotonNetwork.IsMasterClient)
            {
                ExitGames.Client.Photon.Hashtable tempRoomSettingsHashtable = new ExitGames.Client.Photon.Hashtable();
                foreach (System.Collections.DictionaryEntry entry in PhotonNetwork.CurrentRoom.CustomProperties)
                {
                    if (entry.Key.ToString() == "HostName")
                    {
                        tempRoomSettingsHashtable.Add(entry.Key, newName);
                        continue;
                    }
                    tempRoomSettingsHashtable.Add(entry.Key, entry.Value);
                }
                PhotonNetwork.CurrentRoom.SetCustomProperties(tempRoomSettingsHashtable, null, null);
            }

            if (PhotonNetwork.NickName == newName) return;
            PhotonNetwork.NickName = newName;

            if (PhotonNetwork.InRoom)
            {
                LabReport.Instance.AddWithTimeStamp("Changed user Display Name to " + newName);
            }
            VXRLCallbackDispatch.TriggerVXRLCallback(VXRLCallbackMethod.OnNickNameChanged, (listener) => { listener.OnNickNameChanged(); });
        }

        private void ResetDisplayName()
        {
            string newName = "";

            if (VXRAccount.Instance.IsLoggedIn && !VXRAccount.Instance.IsLoggedInDemoAccount)
            {
                // Uses the part of the account email before the '@'.
                newName = VXRAccount.Instance.accountInfo.email.Split('@')[0];
            }

            if (string.IsNullOrEmpty(newName))
            {
                // Random.Range with ints excludes the upper bound, so this gives "Guest1111" to
                // "Guest9999".
                newName = "Guest" + UnityEngine.Random.Range(1111, 10000).ToString();
            }

            SaveDisplayName(newName);
        }

        public void FillInputBox(NewVXRLInputField input)
        {
            input.SetText(PhotonNetwork.NickName, true);
        }

        /// <summary>
        /// Returns false without sending anything when there is no API token. Otherwise it POSTs
        /// the name as JSON with a bearer token and checks the request once per frame until it
        /// completes. On success it updates the cached account name and returns true. On failure it
        /// logs the error, saves the account's existing name locally and returns false.
        /// </summary>
        public async Task<bool> SetDisplayNameInNexus(string name)
        {
            if (string.IsNullOrEmpty(VXRAccount.Instance.apiKey.token)) return false;

            string url = NorveVikLinks.NexusApiUrl + "/account/display-name";
            UnityWebRequest displayNameRequest = new UnityWebRequest(url, "POST");

            var data = new ALambda<string>(name);
            displayNameRequest.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(data)));
            displayNameRequest.downloadHandler = new DownloadHandlerBuffer();

            displayNameRequest.SetRequestHeader("Content-Type", "application/json");
            displayNameRequest.SetRequestHeader("Authorization", "Bearer " + VXRAccount.Instance.apiKey.token);

            var sendHandle = displayNameRequest.SendWebRequest();
            while (!sendHandle.isDone)
            {
                await Awaitable.NextFrameAsync();
            }

            if (displayNameRequest.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Error changing display name: " + displayNameRequest.error);
                SaveDisplayName(VXRAccount.Instance.accountInfo.name, true);
                return false;
            }
            else
            {
                VXRAccount.Instance.accountInfo.name = name;
                return true;
            }
        }
    }
}
