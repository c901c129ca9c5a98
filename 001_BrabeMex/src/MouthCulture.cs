/*
 * Records that the culture swab touched the mouth. Incubator.EnableButton reads the swabbed flag,
 * set from outside through SetSwabbed, together with cultureCollected.
 */
using UnityEngine;
using UnityEngine.Events;

public class MouthCulture : MonoBehaviour
{
    public UnityEvent OnSwabbed;
    [SerializeField] public bool swabbed;
    public bool cultureCollected;

    private void OnTriggerEnter(Collider other)
    {
        // The swab is matched by object name, and OnSwabbed fires on every entry.
        if(other.gameObject.name == "CultureSwab")
        {
            cultureCollected = true;
            OnSwabbed.Invoke();
        }
    }

    public void SetSwabbed(bool set)
    {
        swabbed = set;
    }
}
