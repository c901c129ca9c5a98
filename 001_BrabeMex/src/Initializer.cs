/*
 * At scene start, finds every IInit component under the active scene's roots, inactive ones
 * included, and calls Init on each in hierarchy order. A second routine briefly turns all voice
 * recorders off and back on.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using Photon.Voice.Unity;
using UnityEngine.SceneManagement;

public class Initializer : MonoBehaviour
{
    private IInit[] _cache;

    private void Awake()
    {
        var items = new System.Collections.Generic.List<GameObject>();
        // Only the active scene's roots are searched, so objects in other loaded scenes are not
        // initialized.
        UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects(items);
        _cache = items.Select(t1 => t1.GetComponentsInChildren<IInit>(true))
            .SelectMany(allComponents => allComponents).ToArray();

        foreach (var init in _cache)
        {
            init.Init();
        }
    }
    
    
    private IEnumerator OSXRecorderFix()
    {
        Recorder[] recorders = FindObjectsByType<Recorder>(FindObjectsSortMode.None);

        foreach (Recorder recorder in recorders)
            recorder.enabled = false;

        // The same array is re-enabled after three seconds, so recorders created during the wait
        // are untouched.
        yield return new WaitForSeconds(3);

        foreach (Recorder recorder in recorders)
            recorder.enabled = true;
    }
}
