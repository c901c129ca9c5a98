/*
 * Splits a networked rock into eight half-size pieces. The owner's Break spawns each piece through
 * Photon, passing its index, the current velocity, a random value and the rotation as
 * instantiation data, and then destroys the original. OnPhotonInstantiate runs for each new piece;
 * it uses that data to free the piece, push it outward and halve its mass.
 */
using Autohand;
using Photon.Pun;
using UnityEngine;

public class AsteroidBreak : MonoBehaviourPun, IPunInstantiateMagicCallback
{
    public float force = 10f;
    /// <summary>
    /// There is one corner direction per piece, and Break's loop index picks the entry, so the loop
    /// count must match these eight entries.
    /// </summary>
    private Vector3[] offsets = new Vector3[]
    {
        new Vector3(  0.25f,   0.25f,   0.25f),
        new Vector3( -0.25f,   0.25f,   0.25f),
        new Vector3(  0.25f,   0.25f,  -0.25f),
        new Vector3( -0.25f,   0.25f,  -0.25f),
        new Vector3(  0.25f,  -0.25f,   0.25f),
        new Vector3( -0.25f,  -0.25f,   0.25f),
        new Vector3(  0.25f,  -0.25f,  -0.25f),
        new Vector3( -0.25f,  -0.25f,  -0.25f)
    };

    /// <summary>
    /// Registers this object under its name plus its view ID, which is the same key Break passes to
    /// PhotonNetwork.Instantiate.
    /// </summary>
    void Awake() => PhotonNetwork.PrefabPool.RegisterPrefab(gameObject.name + gameObject.GetPhotonView().ViewID, gameObject);

    public void Break()
    {
        if (photonView.IsMine)
        {
            for(int i = 0; i<8; ++i)
            {
                GameObject go = PhotonNetwork.Instantiate(gameObject.name + gameObject.GetPhotonView().ViewID, transform.position, transform.rotation, 0, new object[]{i, GetComponent<Rigidbody>().linearVelocity, Random.value, transform.rotation} );
                go.transform.localPosition += offsets[i];
                go.transform.localScale = transform.localScale/2f;
            }
            PhotonNetwork.Destroy(gameObject);
        }
    }

    public void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        object[] data = info.photonView.InstantiationData;
        int index = (int)(data[0]);
        Vector3 velocity = (Vector3)(data[1]);
        float rand = (float)(data[2]);
        Quaternion rotation = (Quaternion)data[3];

        // Remove and deparent
        FixedJoint[] joints = GetComponents<FixedJoint>();
        foreach(FixedJoint joint in joints)
        {
            Destroy(joint);
        }
        transform.parent = null;
        gameObject.layer = LayerMask.NameToLayer(Hand.grabbableLayerNameDefault);

        Rigidbody rb = GetComponent<Rigidbody>();
        rb.ResetCenterOfMass();
        rb.ResetInertiaTensor();
        rb.linearVelocity = velocity;

        //Force positions
        rb.AddRelativeForce(rotation*(offsets[index]*force), ForceMode.Impulse);
        rb.AddRelativeTorque(rotation*(offsets[index]*force+ Vector3.one*(rand/3f)), ForceMode.Impulse);

        //Weight balance
        rb.mass = rb.mass/2f;
        GetComponent<Grabbable>().jointBreakForce /= 2f;

        //One hand for small objects
        if(transform.localScale.x < 0.03f)
        {
            GetComponent<Grabbable>().singleHandOnly = true;
        }
    }
}
