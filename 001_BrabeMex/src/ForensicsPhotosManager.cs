/*
 * Keeps the photos taken this session as sprites, with a parallel list of timestamp strings, and
 * can upload a photo as a PNG. The upload is a multipart form POST to a remote file-creation
 * endpoint, carrying the account's bearer token, and is sent only when a non-demo account is
 * logged in. The result is only printed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using BrabeMex.Startup;

public class ForensicsPhotosManager : MonoBehaviour {
    public bool IsHoldingCamera { get; set; }
    public List<Sprite> photoSprites;
    public List<string> dateTimes;
    
    /// <summary>
    /// Replaces the lists with empty ones, so any entries set in the inspector are cleared when the
    /// scene starts.
    /// </summary>
    private void Start() {
        photoSprites = new List<Sprite>(); 
        dateTimes = new List<string>();
    }

    /// <summary>
    /// Adds the sprite and its timestamp together so both lists keep the same indices; the sprite
    /// covers the whole texture with a centred pivot.
    /// </summary>
    public void AddPhotoToCollection(Texture2D photo, string dateTime) {
        Sprite newSprite = Sprite.Create(photo, new Rect(0, 0, photo.width, photo.height), Vector2.one * .5f);
        photoSprites.Add(newSprite);
        dateTimes.Add(dateTime);
    }

    public void StartSendPhotoToNexusCoroutine(string name, Texture2D tex) {
        StartCoroutine(UploadPhotoToNexus(name, tex));
    }

    IEnumerator UploadPhotoToNexus(string name, Texture2D tex) {
        // When logged out or on a demo account the coroutine ends at once without sending
        // anything.
        if (VXRAccount.Instance.IsLoggedIn && !VXRAccount.Instance.IsLoggedInDemoAccount) {
            byte[] bytes = tex.EncodeToPNG();
            WWWForm form = new WWWForm();
            form.AddField("name", name);
            form.AddField("mime", "image/png");
            form.AddField("path", "CrimeScenePhotos");
            form.AddField("type", "com.peltevo.brabemex.image");
            form.AddBinaryData("data", bytes, tex.name + ".png", "image/png");
            var url = NorveVikLinks.NexusApiUrl + "/files/create";
            using (UnityWebRequest request = UnityWebRequest.Post(url, form)) {
                request.SetRequestHeader("Authorization", "Bearer " + VXRAccount.Instance.apiKey.token);
                yield return request.SendWebRequest();

                if (request.result != UnityWebRequest.Result.Success) {
                    print($"Failed to upload {tex.name}: {request.result} - {request.error}");
                }
                else {
                    print($"Finished Uploading {tex.name}");
                }
            }
        }
    }
}
