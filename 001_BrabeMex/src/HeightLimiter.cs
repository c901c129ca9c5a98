/*
 * Holds a rigidbody's world height between minHeight and maxHeight while enabled. Start switches
 * the component off, which makes the body kinematic; enabling it makes the body non-kinematic and
 * starts the FixedUpdate clamp, which moves the object straight to any bound it crosses.
 */
using UnityEngine;

public class HeightLimiter : MonoBehaviour
{
    [SerializeField]
    private float maxHeight;
    [SerializeField]
    private float minHeight;
    private Rigidbody rb;
    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
    }
    private void Start()
    {
        GetComponent<HeightLimiter>().enabled = false;
    }
    private void OnEnable()
    {
        rb.isKinematic = false;

    }
    private void OnDisable()
    {
        rb.isKinematic = true;
    }
    private void FixedUpdate()
    {
        //Clamps an object within a certain height range while grabbed by the hand.
        if (transform.position.y > maxHeight)
        {
            transform.position = new Vector3(transform.position.x, maxHeight, transform.position.z);
        }
        if (transform.position.y < minHeight)
        {
            transform.position = new Vector3(transform.position.x, minHeight, transform.position.z);
        }
    }
}
