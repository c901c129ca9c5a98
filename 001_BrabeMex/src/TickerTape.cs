/*
 * Spawns a networked TickerTape object one unit above this object while it keeps moving. Awake
 * registers the prefab under that name with Photon's prefab pool. Update counts frames in which
 * the local position changed and instantiates one once the count reaches secondsPerTick.
 */
using UnityEngine;
using Photon.Pun;

public class TickerTape : MonoBehaviour
{
    private Vector3 oldPos;
    /// <summary>
    /// Counts frames with movement, not seconds, and is not reset while the object stands still.
    /// Example: with secondsPerTick 30, a spawn follows every 30th moving frame.
    /// </summary>
    [SerializeField] private int timeCount = 0; 
    [SerializeField] private int secondsPerTick;
    [SerializeField] private GameObject tickerTapeObject;

    private void Awake()
    {
        if (tickerTapeObject)
        {
            PhotonNetwork.PrefabPool.RegisterPrefab("TickerTape", tickerTapeObject);
        }
    }
    void Update()
    {
        if(ObjectInMotion())
        {
            timeCount += 1;
            if (timeCount >= secondsPerTick)
            {
                PhotonNetwork.Instantiate("TickerTape", new Vector3(gameObject.transform.position.x, gameObject.transform.position.y+1, gameObject.transform.position.z), Quaternion.identity, 0);
                timeCount = 0;
            }
        }
    }
    /// <summary>
    /// Also stores the new position, so each call compares against the previous call. oldPos starts
    /// at the zero vector, so the first check counts as motion unless the local position is the
    /// origin.
    /// </summary>
    bool ObjectInMotion() 
    {
        if (transform.localPosition != oldPos) 
        {
            oldPos = transform.localPosition;
            return true;
        }
        return false;
    }
}
