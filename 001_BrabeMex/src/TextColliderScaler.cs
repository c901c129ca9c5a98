/*
 * Sizes a box collider to the rendered extent of this object's text, once, in Start.
 */
using TMPro;
using UnityEngine;

public class TextColliderScaler : MonoBehaviour
{
    private TextMeshPro textMesh;
    [SerializeField] private BoxCollider boxCollider;

    // Start is called before the first frame update
    void Start()
    {
        textMesh = GetComponent<TextMeshPro>();
        ResizeCollider();
    }

    private void ResizeCollider()
    {
        if (textMesh != null && boxCollider != null)
        {
            // Renderer bounds are world-space and axis-aligned, so this size matches the text only
            // when the object has unit scale and no rotation.
            Vector3 size = textMesh.GetComponent<Renderer>().bounds.size;
            boxCollider.size = size;
        }
        else
        {
            Debug.LogError("TextMesh or BoxCollider component not found!");
        }
    }
}
