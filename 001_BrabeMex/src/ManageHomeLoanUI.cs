using UnityEngine;

public class ManageHomeLoanUI : MonoBehaviour
{
    [SerializeField]private GameObject[] steps;
    /// <summary>
    /// Hides every step object and leaves it to the caller to reactivate the first step.
    /// </summary>
    public void ResetUI()
    {
        foreach(GameObject go in steps)
        {
            go.SetActive(false);
        }
    }
}
