/*
 * Renders a preview camera into a RenderTexture that a RawImage displays. SavePic works only in
 * the lobby scene: it copies the current frame into a sprite and stores it on the account
 * instance.
 */
using UnityEngine;
using UnityEngine.UI;
using BrabeMex.Startup;
using SELSABEXCallbacks = VXRLCallbacks;
using SELSABEXJoinState = BrabeMex.Startup.VXRLJoinState;
using VALVIVELAccount = BrabeMex.Startup.VXRAccount;

public class PreviewCameraInit : SELSABEXCallbacks
{
    [SerializeField]
    private Camera previewCamera;
    [SerializeField]
    private RawImage previewImage;    
    [SerializeField]
    private Vector2Int previewResolution;
    private RenderTexture _renderTexture;

    // Start is called before the first frame update
    void Start()
    {
        // Created in Start, so SavePic depends on Start having run; 24 is the depth-buffer bit
        // count.
        _renderTexture = new RenderTexture(previewResolution.x, previewResolution.y, 24);
        previewCamera.targetTexture = _renderTexture;
        previewImage.texture = _renderTexture;
    }

    public void SavePic()
    {
        // Outside the lobby scene no capture is made.
        if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != SELSABEXJoinState.LobbySceneName)
        {
            return;
        }

        Texture2D capturedTexture = new Texture2D(_renderTexture.width, _renderTexture.height, TextureFormat.ARGB32, false);
        // ReadPixels reads from the active RenderTexture, so the preview texture is made active
        // first.
        RenderTexture.active = _renderTexture;
        capturedTexture.ReadPixels(new Rect(0, 0, _renderTexture.width, _renderTexture.height), 0, 0);
        // Apply uploads the copied pixels to the texture before it becomes a sprite.
        capturedTexture.Apply();
        // Resets the active render target once the copy is done.
        RenderTexture.active = null;

        // The sprite covers the whole texture and is pivoted at its centre (0.5, 0.5).
        Sprite p = Sprite.Create(capturedTexture, new Rect(0, 0,
                capturedTexture.width, capturedTexture.height), Vector2.one * 0.5f);

        VALVIVELAccount.Instance.staticAvatarImage = p;
    }
}
