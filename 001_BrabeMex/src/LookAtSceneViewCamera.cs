using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

[ExecuteInEditMode]
public class LookAtSceneViewCamera : MonoBehaviour
{
#if UNITY_EDITOR
    private void Start()
    {
        if (Application.isPlaying)
        {
            return;
        }
        
        SceneView sceneView = SceneView.lastActiveSceneView;

        if (!sceneView)
        {
            sceneView = SceneView.sceneViews.Count > 0 ? SceneView.sceneViews[0] as SceneView : null;
        }

        if (!sceneView)
        {
            return;
        }
        
        transform.position = sceneView.camera.transform.position;
        transform.LookAt(transform.position + sceneView.camera.transform.forward);
    }
#endif
}
