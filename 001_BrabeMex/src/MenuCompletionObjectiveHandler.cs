/*
 * Lists the module's objectives as instantiated rows with checkmarks and shows an all-complete
 * marker. On the first reload that finds a VXRLModuleCompletion, it subscribes to objective and
 * full-completion events and builds the list. Later reloads only rebuild the list, and OnDestroy
 * unsubscribes only if the subscription happened.
 */
using TMPro;
using UnityEngine;

public class MenuCompletionObjectiveHandler : VXRLCallbacks
{
    [SerializeField] private GameObject objectivePrefab;
    [SerializeField] private RectTransform container;
    [SerializeField] private GameObject allComplete;

    private bool connectedToCompletionInstance;

    public override void OnReloadComplete()
    {
        if (connectedToCompletionInstance)
        {
            UpdateCriteria();
        }
        else
        {
            // With no completion instance the flag stays false, so subscribing is retried on the
            // next reload.
            if (!VXRLModuleCompletion.Instance) return;
            VXRLModuleCompletion.Instance.OnObjectiveCompleted += UpdateCriteria;
            VXRLModuleCompletion.Instance.OnFullyComplete += SetFullyComplete;

            //force update
            UpdateCriteria();

            connectedToCompletionInstance = true;
        }
    }

    private void UpdateCriteria()
    {
        foreach (Transform child in container.transform)
        {
            // Only active children are destroyed, so an inactive child such as a template
            // survives. Destroy is deferred, so old rows stay in the container until the frame
            // ends.
            if (child.gameObject.activeSelf)
                Destroy(child.gameObject);
        }

        foreach (VXRLModuleCompletion.ModuleObjective c in VXRLModuleCompletion.GetObjectives())
        {
            GameObject instance = Instantiate(objectivePrefab, container);
            instance.SetActive(true);
            instance.GetComponentInChildren<TextMeshProUGUI>().text = c.objective;

            if(c.IsComplete)
            {
                // Each row is expected to contain a child named "Checkbox" that holds one named
                // "Checkmark".
                Transform t = instance.transform.Find("Checkbox").Find("Checkmark");
                if (t) t.gameObject.SetActive(true);
            }
        }
    }

    private void SetFullyComplete()
    {
        allComplete.SetActive(true);
    }

    private void OnDestroy()
    {
        if (!connectedToCompletionInstance) return;
        if (!VXRLModuleCompletion.Instance) return;
        VXRLModuleCompletion.Instance.OnObjectiveCompleted -= UpdateCriteria;
        VXRLModuleCompletion.Instance.OnFullyComplete -= SetFullyComplete;
    }
}
