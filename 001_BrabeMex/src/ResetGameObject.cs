/*
 * Keeps a template object hidden and manages one live copy of it. Awake records the template's
 * parent and active state and then hides the template, so each copy is instantiated under that
 * parent and given the recorded state. ResetCopy destroys the current copy, waits until it is
 * actually gone, and then makes a fresh one; isResetting makes overlapping reset requests return
 * without doing anything. ResetCopyAndActivate runs that same routine and then activates the new
 * copy.
 */
using System.Collections;
using UnityEngine;
using NaughtyAttributes;

public class ResetGameObject : MonoBehaviour
{
    [SerializeField] private bool createInstanceOnAwake = true;
    public GameObject template;

    private Transform originalParent;
    private bool originalActivationStatus;
    private GameObject copyInstance;

    private bool isResetting;
    
    private void Awake()
    {
        originalParent = template.transform.parent;
        originalActivationStatus = template.activeSelf;
        // The active state is read before hiding, so copies get the template's first state and not
        // the inactive one.
        template.SetActive(false);

        if (createInstanceOnAwake)
        {
            CreateCopy();
            copyInstance.SetActive(true);
        }
    }

    public void CreateCopyAndActivate()
    {
        Debug.Log("Create and Activate");
        CreateCopy();
        copyInstance.SetActive(true);
    }
    
    public void CreateCopy()
    {
        Debug.Log("CreateCopy");
        // Only the latest copy is referenced; calling this again without destroying replaces the
        // reference and leaves the older copy in the scene.
        copyInstance = Instantiate(template, originalParent);
        copyInstance.name = template.name + " (copy)";
        copyInstance.SetActive(originalActivationStatus);
    }

    public void DestroyCopy()
    {
        if (copyInstance == null)
        {
            return;
        }
        
        Destroy(copyInstance);
    }

    [Button]
    public void ResetCopy()
    {
        if (isResetting)
        {
            return;
        }
        
        StartCoroutine(ResetRoutine());
    }

    public void ResetCopyAndActivate()
    {
        if (isResetting)
        {
            return;
        }
        
        StartCoroutine(WaitUntilCopyExistsToActivate());
    }

    public void EnableCopy()
    {
        copyInstance.SetActive(true);
    }

    private IEnumerator ResetRoutine()
    {
        isResetting = true;

        DestroyCopy();

        // Destroy takes effect later in the frame, and Unity's overloaded null check turns true
        // only once the object is gone, so this avoids two copies existing at once.
        yield return new WaitUntil(() => copyInstance == null);
        
        CreateCopy();
        
        isResetting = false;
    }

    private IEnumerator WaitUntilCopyExistsToActivate()
    {
        // Waiting on the nested coroutine means copyInstance already holds the new copy when it is
        // activated.
        yield return StartCoroutine(ResetRoutine());
        
        copyInstance.SetActive(true);
    }
}
