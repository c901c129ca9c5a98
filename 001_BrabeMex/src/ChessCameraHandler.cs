using UnityEngine;
using UnityEngine.UI;

public class ChessCameraHandler : MonoBehaviour
{
    public Camera cameraWhite;          // Caméra associée à l'écran blanc
    public Camera cameraBlack;          // Caméra associée à l'écran noir
    public RawImage screenWhite;        // Écran blanc
    public RawImage screenBlack;        // Écran noir
    private RenderTexture renderTextureWhite; // RenderTexture pour l'écran blanc
    private RenderTexture renderTextureBlack; // RenderTexture pour l'écran noir

    public GameObject blankWhite;
    public GameObject blankBlack;
    
    private bool isWhiteScreenEnabled;  // État de l'écran blanc
    private bool isBlackScreenEnabled;  // État de l'écran noir

    void Start()
    {
        // 853 by 480 is close to 16:9, with a 16-bit depth buffer. Both textures use the same
        // size.
        renderTextureWhite = new RenderTexture(853, (int)480f, 16); // Création d'une RenderTexture pour l'écran blanc
        renderTextureBlack = new RenderTexture(853, 480, 16); // Création d'une RenderTexture pour l'écran noir
       

        // The cameras render only into these textures, not to the display.
        cameraWhite.targetTexture = renderTextureWhite; // Assigne la RenderTexture à la caméra blanche
        cameraBlack.targetTexture = renderTextureBlack; // Assigne la RenderTexture à la caméra noire

    
        screenWhite.texture = renderTextureWhite; // Assure que l'écran blanc affiche la RenderTexture
        screenBlack.texture = renderTextureBlack; // Assure que l'écran noir affiche la RenderTexture
    }

    /// <summary>
    /// The flag starts false, so the first toggle shows the camera view and hides the blank cover,
    /// whatever the scene's initial active states.
    /// </summary>
    public void ToggleWhiteScreen()
    {
        isWhiteScreenEnabled = !isWhiteScreenEnabled;

        cameraWhite.gameObject.SetActive(isWhiteScreenEnabled);
        screenWhite.gameObject.SetActive(isWhiteScreenEnabled);
        blankWhite.SetActive(!isWhiteScreenEnabled);
    }

    public void ToggleBlackScreen()
    {
        isBlackScreenEnabled = !isBlackScreenEnabled;

        cameraBlack.gameObject.SetActive(isBlackScreenEnabled);
        screenBlack.gameObject.SetActive(isBlackScreenEnabled);
        blankBlack.SetActive(!isBlackScreenEnabled);
    }
}
