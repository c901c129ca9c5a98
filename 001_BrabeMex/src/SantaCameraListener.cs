/*
 * Adds a base64 JPEG snapshot of the main camera's view to each heartbeat payload under
 * "cameraView", but only when the server state asks for it. A snapshot is taken by pointing the
 * camera at a temporary render texture, rendering one frame, reading the pixels into a texture and
 * encoding them. The camera's target and the active render texture are restored in a finally
 * block, and the temporary resources are released even if encoding throws. The camera is looked up
 * once and cached, and looked up again only while no camera is found.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Rendering;
using static SantaSystem;

public class SantaCameraListener : AbstractSource
{
    Camera _cachedCamera;

    /// <summary>
    /// Unity's null check is also true for a destroyed camera, so a destroyed main camera is looked
    /// up again.
    /// </summary>
    Camera CachedCamera
    {
        get
        {
            if (_cachedCamera == null)
            {
                _cachedCamera = Camera.main;
            }
            return _cachedCamera;
        }
    }

    [SerializeField]
    int c_width = 400;

    [SerializeField]
    int c_height = 240;

    [SerializeField, Range(1, 100)]
    int jpgQuality = 50;

    /// <summary>
    /// Adds nothing when the server has not requested a view or no camera is available.
    /// </summary>
    protected override void Heartbeat(SantaData data, SantaServerState serverState)
    {
        if (!serverState.SendCameraView)
        {
            return;
        }

        Camera cam = CachedCamera;
        if (cam == null)
        {
            return;
        }

        byte[] jpgBytes = TakePicture(cam);
        string b64String = Convert.ToBase64String(jpgBytes);
        data.Add("cameraView", b64String);
    }

    byte[] TakePicture(Camera cam)
    {
        int width = 426;
        int height = 240;

        // Temporary RenderTexture for the camera
        RenderTexture tempRT = RenderTexture.GetTemporary(width, height, 16);

        // Save current camera target and render
        RenderTexture prevRT = cam.targetTexture;
        RenderTexture prevActive = RenderTexture.active;

        Texture2D tex = null;
        try
        {
            // The camera renders into the temporary target for this one call; the previous target
            // is put back in the finally block.
            cam.targetTexture = tempRT;
            cam.Render();

            // Read pixels into Texture2D
            RenderTexture.active = tempRT;
            tex = new Texture2D(width, height, TextureFormat.RGB24, false);
            // ReadPixels copies from the currently active render texture, so that must be set to
            // the temporary one first.
            tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
            tex.Apply();

            // Encode to JPEG
            byte[] jpgBytes = tex.EncodeToJPG(jpgQuality);
            // The finally block still runs after this return, restoring state and destroying the
            // CPU texture.
            return jpgBytes;
        }
        finally
        {
            // Restore camera and rendering state
            cam.targetTexture = prevRT;
            RenderTexture.active = prevActive;

            // Release temporary render texture
            RenderTexture.ReleaseTemporary(tempRT);

            // Destroy CPU texture we created
            if (tex != null)
            {
                Destroy(tex);
            }
        }
    }
    private void SaveImageToDisk(byte[] jpgBytes)
    {
        // Choose where you want to store them
        string folder = Path.Combine(Application.persistentDataPath, "SantaCameraDebug");

        // Make sure the folder exists
        if (!Directory.Exists(folder))
        {
            Directory.CreateDirectory(folder);
        }

        // Build a unique file name from the timestamp
        string fileName = $"camera_{DateTime.Now:yyyyMMdd_HHmmss_fff}.jpg";
        string fullPath = Path.Combine(folder, fileName);

        try
        {
            File.WriteAllBytes(fullPath, jpgBytes);
            Debug.Log($"SantaCameraListener: Saved camera image to {fullPath}");
        }
        catch (Exception ex)
        {
            Debug.LogError($"SantaCameraListener: Failed to save camera image: {ex}");
        }
    }
}
