/*
 * Records each tracked object's starting world position and rotation in Start. Reset and
 * ResetWorkspace move the objects back, and ResetWorkspace then also begins the task manager's
 * activity.
 */
using System.Collections.Generic;
using UnityEngine;
using BrabeMex.Tasks;

public class Workspace : MonoBehaviour
{
    [SerializeField] 
    List<PlaceholderMesh> placeholders = new List<PlaceholderMesh>();
    
    [SerializeField] 
    List<GameObject> trackedObjects = new List<GameObject>();
    
    Dictionary<GameObject, TransformWrapper> initialMarks = new Dictionary<GameObject, TransformWrapper>();
    
    [SerializeField]
    private TaskManager taskManager;

    private void Start()
    {
        foreach(GameObject go in trackedObjects)
        {
            // Scale is stored as one and never restored; listing an object twice makes Add throw.
            initialMarks.Add(go, new TransformWrapper(go.transform.position, go.transform.rotation, Vector3.one));
        }
    }

    /// <summary>
    /// Unity also calls a method named Reset in the editor when the component is added or reset;
    /// initialMarks is empty then, so nothing moves.
    /// </summary>
    public void Reset()
    {
        foreach (var kp in initialMarks)
        {
            kp.Key.transform.position = kp.Value.Position;
            kp.Key.transform.rotation = kp.Value.Rotation;
        }
    }

    public void ResetWorkspace()
    {
        foreach (var kp in initialMarks)
        {
            kp.Key.transform.position = kp.Value.Position;
            kp.Key.transform.rotation = kp.Value.Rotation;
        }
        
        taskManager?.BeginActivity();
    }
}
