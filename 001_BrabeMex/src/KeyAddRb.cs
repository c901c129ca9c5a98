/*
 * Parents the key under its parent and hides it one second after start; the first SetParent call
 * then frees it as a physics object and forces hands to release the parent's Grabbable.
 */
using UnityEngine;

public class KeyAddRb : MonoBehaviour
{
    [SerializeField]
    private GameObject parent;

    [SerializeField]
    private GrabbableController grabbableController;

    private bool didIt = false;

    // Start is called before the first frame update
    void Start()
    {
        StartCoroutine(SetParentCoroutine());
    }


    public void SetParent()
    {
        if (didIt)
            return;

        didIt = true;
        // didIt makes the release run once; later calls return before starting another coroutine.
        StartCoroutine(GetKeyReadyCoroutine());
    }


    System.Collections.IEnumerator SetParentCoroutine()
    {
        yield return new WaitForSeconds(1);
        this.transform.parent = parent.transform;
        this.gameObject.SetActive(false);
    }

    System.Collections.IEnumerator GetKeyReadyCoroutine()
    {
        yield return new WaitForSeconds(0.01f);
        this.transform.parent = null;
        this.GetComponent<Rigidbody>().isKinematic = false;
        this.GetComponent<Rigidbody>().useGravity = true;
        parent.GetComponent<Autohand.Grabbable>().ForceHandsRelease();
        grabbableController.enabled = true;
        // The parent's own parent also becomes non-kinematic, so it responds to physics once the
        // key is out.
        parent.transform.parent.GetComponent<Rigidbody>().isKinematic = false;
    }
}
