using UnityEngine;

/// <summary>
/// Renders one frame from a copy of a camera at a fixed resolution and saves it as a PNG.
/// </summary>
public class ScreenshotCapture : MonoBehaviour
{
    public Camera cameraToCapture;
    public int resolutionWidth = 1920;
    public int resolutionHeight = 1080;

    // Method to capture the screenshot
    public void CaptureScreenshot()
    {
        // Create a temporary camera to avoid screen space UI issues.
        GameObject tempCameraObject = new GameObject("TempScreenshotCamera");
        // The copy renders into its own target, so the original camera's output is left alone.
        Camera tempCamera = tempCameraObject.AddComponent<Camera>();

        // Copy the camera settings from the original camera
        tempCamera.CopyFrom(cameraToCapture);
        
        // Create a RenderTexture with the desired resolution
        RenderTexture renderTexture = new RenderTexture(resolutionWidth, resolutionHeight, 24);
        tempCamera.targetTexture = renderTexture;

        // Render the temporary camera
        tempCamera.Render();

        // Read the pixels from the RenderTexture into a new Texture2D
        RenderTexture.active = renderTexture;
        Texture2D screenshot = new Texture2D(resolutionWidth, resolutionHeight, TextureFormat.RGB24, false);
        screenshot.ReadPixels(new Rect(0, 0, resolutionWidth, resolutionHeight), 0, 0);
        screenshot.Apply();

        // Clean up
        tempCamera.targetTexture = null;
        RenderTexture.active = null;
        Destroy(renderTexture);
        Destroy(tempCameraObject);

        // Encode the screenshot to PNG and save it
        byte[] bytes = screenshot.EncodeToPNG();
        // Every capture overwrites the same file in the data folder.
        string filePath = System.IO.Path.Combine(Application.dataPath, "Screenshot.png");
        System.IO.File.WriteAllBytes(filePath, bytes);
        Debug.Log("Screenshot saved to: " + filePath);
    }
}
