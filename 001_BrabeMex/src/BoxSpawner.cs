/*
 * Spawns pooled boxes onto this object's Belt at a fixed interval, only while the belt reports
 * free space, and registers each box as the belt's current item.
 */
using UnityEngine;

public class BoxSpawner : MonoBehaviour
{
    [SerializeField] private float currentTime;
    [SerializeField] private float timeToSpawn;

    [SerializeField] private GameObject box;
    [SerializeField] private Transform spawnPos;
    [SerializeField] private RoboticsObjPool boxObjPool;

    private Belt thisBelt;
    private void Start() 
    {
        thisBelt = GetComponent<Belt>();   
    }
    void Update()
    {
        currentTime+=Time.deltaTime;

        // While the belt is occupied the timer keeps growing, so a box appears on the first frame
        // that space frees up; an empty pool still resets the timer, delaying the next try by a
        // full interval.
        if (currentTime >= timeToSpawn && !thisBelt.isSpaceTaken)
        {
            GameObject newObj = boxObjPool.GetPooledObject();
            if(newObj != null)
            {
                if(!newObj.GetComponent<BeltItem>())
                    newObj.AddComponent<BeltItem>();

                newObj.transform.position = spawnPos.position;
                newObj.transform.rotation = spawnPos.rotation;
                if(newObj.GetComponent<ConveyorBox>())
                    newObj.GetComponent<ConveyorBox>().isOnPalet = false;
                newObj.gameObject.SetActive(true);
                thisBelt.beltItem = (newObj.GetComponent<BeltItem>());
            }
            
            currentTime = 0;
        }
    }

}
