using System;
using System.Collections;
using System.IO;
using UnityEngine;

/// <summary>
/// The watch's photo camera: the timer button counts TimerDuration seconds down, then the camera takes one photo
/// from its preview and, when saveLocal is set, saves it as a PNG in the data folder.
/// </summary>
public class PhotoCamera : AbstractCamera
{
    private PhotoCameraMenu _connectedMenu;

    public void ConnectMenu(PhotoCameraMenu menu)
    {
        _connectedMenu = menu;
    }

    public override void OnTimerButtonPressed()
    {
        // Only the owner takes photos, and one timer runs at a time.
        if (!IsMine || IsWorking)
        {
            return;
        }

        StartCoroutine(TimerRoutine());
    }

    private IEnumerator TimerRoutine()
    {
        IsWorking = true;
        yield return new WaitForSeconds(TimerDuration);
        TakePhoto();
        IsWorking = false;
    }

    private void TakePhoto()
    {
        if (!PreviewTexture || !saveLocal)
        {
            return;
        }

        RenderTexture.active = PreviewTexture;
        var photo = new Texture2D(PreviewTexture.width, PreviewTexture.height, TextureFormat.RGB24, false);
        photo.ReadPixels(new Rect(0, 0, PreviewTexture.width, PreviewTexture.height), 0, 0);
        photo.Apply();
        RenderTexture.active = null;

        string path = Path.Combine(Application.persistentDataPath, $"Photo_{DateTime.Now:yyyyMMdd_HHmmss}.png");
        File.WriteAllBytes(path, photo.EncodeToPNG());
        Destroy(photo);
    }
}
