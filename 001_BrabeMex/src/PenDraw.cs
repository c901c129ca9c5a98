using UnityEngine;
using Autohand;

/// <summary>
/// Draws and erases on a CPU texture shown on the board, using raycasts from the grabbed pen and
/// eraser tips.
/// </summary>
public class PenDraw : MonoBehaviour
{
    [SerializeField] private float penDrawDistance = 0.05f;
    [SerializeField] private int penSize = 5;
    [SerializeField] private Color penColor = Color.green;
    [SerializeField] private float maxWriteStopTime = 0.01f;

    [SerializeField] private float eraserDrawDistance = 0.1f;
    [SerializeField] private int eraserSize = 20;

    public RenderTexture renderTex;
    public Material targetMaterial;
    public LayerMask drawingSurfaceMask;

    private Texture2D tex2D;
    private Vector2? previousUV = null;
    private Color[] originalColors;

    public Transform writerTip;
    public Grabbable writerGrabbable;
    public Rigidbody writerRB;
    public bool isWriterActive;

    private float writeStopTimer = 0f;

    [SerializeField] AudioSource writingSound = null;
    private bool writeSoundIsPlaying = false;

    public Transform eraserTip;
    public Grabbable eraserGrabbable;
    public Rigidbody eraserRB;
    public bool isEraserActive;

    [SerializeField] AudioSource eraseSound = null;
    [SerializeField] AudioSource eraseAllSound = null;
    private bool eraseSoundIsPlaying;

    void Start()
    {
        // The texture takes the render texture's size, but no pixels are copied from it.
        tex2D = new Texture2D(renderTex.width, renderTex.height, TextureFormat.RGBA32, false);
        targetMaterial.mainTexture = tex2D;
        // Snapshot of the blank board; erasing restores these pixels, so it must be taken before
        // any drawing.
        originalColors = tex2D.GetPixels();


        // Subscribe to pen activation/deactivation events
        writerGrabbable.onGrab.AddListener(OnWriterGrabbed);
        writerGrabbable.onRelease.AddListener(OnWriterReleased);

        eraserGrabbable.onGrab.AddListener(OnEraserGrabbed);
        eraserGrabbable.onRelease.AddListener(OnEraserReleased);

    }

    private void OnDestroy()
    {
        // Unsubscribe from pen activation/deactivation events
        writerGrabbable.onGrab.RemoveListener(OnWriterGrabbed);
        writerGrabbable.onRelease.RemoveListener(OnWriterReleased);

        eraserGrabbable.onGrab.RemoveListener(OnEraserGrabbed);
        eraserGrabbable.onRelease.RemoveListener(OnEraserReleased);
    }

    void Update()
    {
        // Draw on texture when pen is active
        if (isWriterActive)
        {
            // Cast a ray from the pen tip to detect the 3D model
            RaycastHit hit;
            // Only hits within penDrawDistance on the drawing-surface layers draw, and the hit
            // needs a mesh collider for textureCoord to be valid.
            if (Physics.Raycast(writerTip.position, writerTip.forward, out hit, penDrawDistance, drawingSurfaceMask))
            {
                // Get the UV coordinates of the hit point
                Vector2 uv = hit.textureCoord;

                // Convert UV coordinates to texture coordinates
                int texX = (int)(uv.x * tex2D.width);
                int texY = (int)(uv.y * tex2D.height);

                // Check if there was a previous UV position
                if (previousUV.HasValue)
                {
                    // Convert previous UV coordinates to texture pixel coordinates
                    Vector2 prevTexCoord = new Vector2(previousUV.Value.x * tex2D.width, previousUV.Value.y * tex2D.height);
                    // Pixel-space points so the line step count below is in pixels.
                    Vector2 currTexCoord = new Vector2(uv.x * tex2D.width, uv.y * tex2D.height);

                    // Draw a line between the previous and current UV positions
                    DrawBetweenPoints(prevTexCoord, currTexCoord);
                }
                else
                {
                    // If no previous UV position, simply draw at the current position
                    DrawOnTexture(texX, texY);
                }

                // Update the previous UV position
                previousUV = uv;

                // Apply changes to the texture
                tex2D.Apply();

                // Any hit resets the gap timer, so short misses between hits keep the stroke
                // joined.
                writeStopTimer = 0f;

                // sound
                if (!writeSoundIsPlaying)
                {
                    writeSoundIsPlaying = true;
                    writingSound.Play();
                }
            }
            else
            {
                // Counts how long the tip has been off the surface.
                writeStopTimer += Time.deltaTime;

                if(writeSoundIsPlaying)
                {
                    writeSoundIsPlaying = false;
                    writingSound.Stop();
                }

                // If no hit, reset the previous UV position
                if (writeStopTimer >= maxWriteStopTime)
                {
                    previousUV = null;
                }
            }
        }


        // Erase on texture when eraser is active
        if (isEraserActive)
        {
            // Cast a ray from the eraser tip to detect the 3D model
            RaycastHit hit;
            if (Physics.Raycast(eraserTip.position, eraserTip.forward, out hit, eraserDrawDistance, drawingSurfaceMask))
            {
                // Get the UV coordinates of the hit point
                Vector2 uv = hit.textureCoord;

                // Convert UV coordinates to texture coordinates
                int texX = (int)(uv.x * tex2D.width);
                int texY = (int)(uv.y * tex2D.height);


                // Erasing is a single square per frame with no line between frames, so a fast
                // eraser leaves gaps.
                EraseOnTexture(texX, texY);

                // Apply changes to the texture
                tex2D.Apply();

                if(!eraseSoundIsPlaying)
                {
                    eraseSoundIsPlaying = true;
                    eraseSound.Play();
                }
            }
            else if(eraseSoundIsPlaying)
            {
                eraseSoundIsPlaying = false;
                eraseSound.Stop();
            }
        }
    }

    // Draw a small square at the specified position
    public void DrawOnTexture(int x, int y)
    {
        Debug.Log("Drawing On Texture");

        // Fill the square around the specified position
        for (int i = -penSize; i < penSize; i++)
        {
            for (int j = -penSize; j < penSize; j++)
            {
                // Check if the pixel is within the texture
                if ((x + i) >= 0 && (x + i) < tex2D.width && (y + j) >= 0 && (y + j) < tex2D.height)
                {
                    tex2D.SetPixel(x + i, y + j, penColor); // Draw the pixel
                }
            }
        }
    }

    // Draw a line between two points by stepping along it
    public void DrawBetweenPoints(Vector2 start, Vector2 end)
    {
        // About one stamp per pixel of distance; the end point itself is not stamped (i < steps)
        // and is drawn as the start of the next segment.
        int steps = Mathf.CeilToInt(Vector2.Distance(start, end));
        for (int i = 0; i < steps; i++)
        {
            Vector2 point = Vector2.Lerp(start, end, (float)i / steps);
            int x = Mathf.RoundToInt(point.x);
            int y = Mathf.RoundToInt(point.y);
            DrawOnTexture(x, y);
        }
    }

    // Erase drawing at the specified position
    void EraseOnTexture(int x, int y)
    {
        // Restore the original pixels in the square around the specified position
        for (int i = -eraserSize; i < eraserSize; i++)
        {
            for (int j = -eraserSize; j < eraserSize; j++)
            {
                // Check if the pixel is within the texture
                if ((x + i) >= 0 && (x + i) < tex2D.width && (y + j) >= 0 && (y + j) < tex2D.height)
                {
                    // Row-major index into the GetPixels array, which starts at the bottom row,
                    // e.g. x 3, y 2 on a 512-wide texture gives 1027.
                    int index = (y + j) * tex2D.width + (x + i);
                    tex2D.SetPixel((x + i), (y + j), originalColors[index]);
                }
            }
        }
    }

    public void EraseAll()
    {
        // Puts back the whole snapshot from Start in one step.
        tex2D.SetPixels(originalColors);
        tex2D.Apply();
        eraseAllSound.Play();
    }

    private void OnEraserReleased(Hand arg0, Grabbable arg1)
    {
        isEraserActive = false;
        if (eraseSoundIsPlaying)
        {
            eraseSoundIsPlaying = false;
            eraseSound.Stop();
        }
        // While released the rigidbody stays kinematic so it does not fall; grabbing makes it
        // dynamic.
        eraserRB.isKinematic = true;
    }

    private void OnEraserGrabbed(Hand arg0, Grabbable arg1)
    {
        isEraserActive = true;
        eraserRB.isKinematic = false;
    }

    // Invoked when the pen is released
    private void OnWriterReleased(Hand hand, Grabbable grabbable)
    {
        // Set the pen as inactive
        isWriterActive = false;
        if (writeSoundIsPlaying)
        {
            writeSoundIsPlaying = false;
            writingSound.Stop();
        }
        writerRB.isKinematic = true;
    }

    // Invoked when the pen is grabbed
    private void OnWriterGrabbed(Hand hand, Grabbable grabbable)
    {
        // Set the pen as active
        isWriterActive = true;
        writerRB.isKinematic = false;
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        RaycastHit hit;
        if (Physics.Raycast(writerTip.position, writerTip.forward, out hit, penDrawDistance, drawingSurfaceMask))
        {
            Gizmos.DrawLine(writerTip.position, hit.point);
        }
        else
        {
            Gizmos.DrawLine(writerTip.position, writerTip.position + writerTip.forward * penDrawDistance);
        }
    }
}
