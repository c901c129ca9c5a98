/*
 * Shows a task result by setting highlightMesh's material to correct or incorrect; the text mesh,
 * the pooled reference and the static scale range, shared by every instance, are fields for other
 * code.
 */
using UnityEngine;

public class TaskFeedbackObject : MonoBehaviour
{
    public Material correct;
    public Material incorrect;
    
    public Pooled pooled;
    
    public static Vector2 minMaxScaleRange = new(0.125f, 0.5f);
    
    
    public MeshRenderer highlightMesh;
    public TMPro.TextMeshPro textMesh;


    public void Correct()
    {
        highlightMesh.material = correct;
    }

    public void Incorrect()
    {
        highlightMesh.material = incorrect;
    }

    private void Borrowed()
    {
        
    }

    private void Returned()
    {
        
    }
}
