/*
 * Shows objectToToggle while something sits on the sibling DalmebexPlacePoint and hides it again
 * on removal.
 */
using Autohand;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(DalmebexPlacePoint))]
public class DalmebexPlacePointToggleRenderer : MonoBehaviour
{
	[SerializeField]
	private GameObject objectToToggle;
    [SerializeField]
    private bool disableObjectOnStart = true;

    private void Start()
    {
        DalmebexPlacePoint placePointSeek = GetComponent<DalmebexPlacePoint>();

	    placePointSeek.onPlace.AddListener(delegate
	    {
		    objectToToggle.SetActive(true);
	    });

		placePointSeek.onRemove.AddListener(delegate
	    {
		    objectToToggle.SetActive(false);
		});

        // When this is false, the object keeps its scene state until the first place or remove.
        if(disableObjectOnStart)
        {
            objectToToggle.SetActive(false);
        }
    }
}
