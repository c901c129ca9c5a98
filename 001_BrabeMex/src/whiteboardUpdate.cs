using UnityEngine;

public class whiteboardUpdate : MonoBehaviour
{
    public Camera cam;
    // Start is called before the first frame update
    void Start()
    {
        // Renders every 0.3 s after a 2 s delay rather than every frame.
        InvokeRepeating(nameof(RenderCamera), 2, .3f);
    }

    private void RenderCamera()
    {
        cam.Render();
    }

    // Update is called once per frame
    void Update()
    {

    }
}
