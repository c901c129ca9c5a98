/*
 * Drives a NavMesh-based pallet shuttle as a per-frame state machine. Update dispatches on
 * currentState, and each state handler steers the agent toward a target. Once within a fixed
 * distance, the handler moves pallets and switches to the next state. In Idle the AGV scans its
 * paletizers: one needing a pallet sends it through GetNewPalet and then ProvidePalet, and one
 * holding a completed pallet sends it through GetPalet and then RemovePalet; both chains end back
 * in Idle. DetectHuman and ResumeMovement pause and restore whatever state was running, with
 * cachedState holding it between the two calls.
 */
using System;
using System.Collections.Generic;
using ECM2.Essentials.Physics;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.AI;

public class AGVAI : MonoBehaviour
{
    /// <summary>
    /// The numeric values are explicit, so a currentState serialized in the inspector keeps its
    /// meaning even if members are reordered.
    /// </summary>
    public enum AGVState
    {
        GetPalet = 0, RemovePalet = 1, HumanDeteced = 2, Idle = 3, GetNewPalet = 4, ProvidePalet = 5 , Broken = 6
    }

    /// <summary>
    /// Parking position used by the Broken state and by FixAGV.
    /// </summary>
    [SerializeField] private Vector3 stopPos;
    Quaternion stopRot;
    public AGVState currentState;
    [SerializeField] private Breadboard AGVBreadboard;
    [SerializeField] private AGVPlayerDetection playerDetection;
    [SerializeField] private GameObject paletToSpawn;
    public NavMeshAgent agent{get; private set;}

    
    public IndustrialRobotPaletizer[] myPaletizers;

    public IndustrialRobotPaletizer currentPaletizer;

    public IndustrialPalet targetPalet;

    /// <summary>
    /// State to restore when the human pause ends; it is written only on entering HumanDeteced, so
    /// repeated detections keep the first recorded state.
    /// </summary>
    private AGVState cachedState;
    private AudioSource audioSource;


    public IndustrialPalet newPalet;
    [SerializeField] private GameObject myPaletBox;
    public Transform paletPos;
    public Transform dropOffPoint;
    [SerializeField] private RoboticsObjPool palletObjPool;
    public Transform idlePos;

    void Start()
    {
        // The NavMeshAgent lives on a parent object, which is why the Broken state snaps
        // transform.parent rather than this transform.
        agent = GetComponentInParent<NavMeshAgent>();
        audioSource = GetComponent<AudioSource>();
        stopRot = Quaternion.Euler(new Vector3(0,0,0));
    }

    // Update is called once per frame
    void Update()
    {
        if(currentState == AGVState.GetNewPalet)
            GetNewPalet();

        else if(currentState == AGVState.ProvidePalet)
            ProvidePalet();
        else if(currentState == AGVState.Idle)
        {
            if(!audioSource.isPlaying)
            {
                audioSource.Play();
            }
            CheckForPalets();
        }
        else if(currentState == AGVState.GetPalet)
            MoveToPalet();

        
        else if(currentState == AGVState.RemovePalet)
            DropOffPalet();
        else if(currentState == AGVState.Broken)
        {
            if(audioSource.isPlaying)
            {
                audioSource.Stop();
            }
            // Broken drives back to stopPos, then, once within 1 unit, snaps the parent to stopPos
            // with zero rotation; a pallet still being delivered is hidden and released.
            if(Vector3.Distance(transform.position, stopPos) > 1)
            {
                agent.destination = stopPos;
            }
            else if(transform.parent.rotation != stopRot)
            {
                transform.parent.SetPositionAndRotation(stopPos, stopRot);
            }

            if(newPalet != null)
            {
                newPalet.gameObject.SetActive(false);
                newPalet = null;
            }
            
        }
        
    }

    private void GetNewPalet()
    {
        // Unity's Vector3 != compares within a tiny tolerance, so the destination is reassigned
        // every frame until the positions nearly coincide; arrival itself is judged by the
        // distance check that follows.
        if(transform.position != myPaletBox.gameObject.transform.position)
            agent.destination = myPaletBox.gameObject.transform.position;

        // Within 3 units of the pallet box, a pooled pallet is seated under paletPos and its
        // collider is enabled if present, since DropOffPalet turns pallet colliders off.
        if(Vector3.Distance(this.gameObject.transform.position, myPaletBox.transform.position) <= 3)
        {
            GameObject newObj = palletObjPool.GetPooledObject();
            // When the pool has nothing to hand out, the AGV stays in GetNewPalet and asks again
            // next frame.
            if(newObj != null)
            {
                newPalet = newObj.GetComponent<IndustrialPalet>();
                newPalet.gameObject.transform.parent = (paletPos);
                newPalet.transform.position = paletPos.position;
                newPalet.transform.rotation = paletPos.rotation;
                newPalet.gameObject.SetActive(true);
                if(newPalet.GetComponent<BoxCollider>())
                    newPalet.GetComponent<BoxCollider>().enabled = true;
                
                currentState = AGVState.ProvidePalet;
            }
        }
    }

    private void ProvidePalet()
    {
        if(currentPaletizer.myPalet != null)
            currentState = AGVState.Idle;
        if(!playerDetection.enabled)
            playerDetection.enabled = true;

        // Steering aims at the paletizer's drop-off point, while arrival is measured against
        // myPaletPos with a 4-unit radius.
        if(transform.position != currentPaletizer.myPaletPos.position)
            agent.destination = currentPaletizer.myDropOffPoint.position;

        if(Vector3.Distance(this.gameObject.transform.position, currentPaletizer.myPaletPos.position) <= 4)
        {
                 
            // The hand-off links both ways: the paletizer gets the pallet and the pallet records
            // its paletizer, which MoveToPalet later reads to find where to collect it.
            newPalet.gameObject.transform.parent = null;
            newPalet.transform.position = currentPaletizer.myPaletPos.position;
            newPalet.transform.rotation = currentPaletizer.myPaletPos.rotation;
            currentPaletizer.myPalet = newPalet;
            newPalet.currentPaletizer = this.currentPaletizer;
            newPalet = null;
            currentState = AGVState.Idle;
        }
    }
    private void CheckForPalets()
    {
        if(transform.position != idlePos.position)
            agent.destination = idlePos.position;

        // The loop does not stop at the first match, so the last qualifying paletizer decides.
        // With paletizer 0 needing a pallet and paletizer 1 holding a completed one, the AGV
        // leaves in GetPalet for paletizer 1 while currentPaletizer still points at 0.
        for (int i = 0; i < myPaletizers.Length; i++)
        {
            if(myPaletizers[i].needPalet)
            {
                currentPaletizer = myPaletizers[i];
                currentState = AGVState.GetNewPalet;
            }
            else if(myPaletizers[i].myPalet != null && myPaletizers[i].myPalet.paletCompleted)
            {
                targetPalet = myPaletizers[i].myPalet;
                currentState = AGVState.GetPalet;
            }
        }
    }



    private void MoveToPalet()
    {

        if(transform.position != targetPalet.gameObject.transform.position)
            agent.destination = targetPalet.currentPaletizer.myDropOffPoint.position;

        if(Vector3.Distance(this.gameObject.transform.position, targetPalet.transform.position) <= 4)
        {
            // Taking the pallet clears the paletizer's link and sets needPalet, so the next Idle
            // scan brings a fresh pallet. The pallet's currentPaletizer is cleared last because
            // the lines before it reach the paletizer through that field.
            targetPalet.gameObject.transform.parent = (paletPos);
            targetPalet.transform.position = paletPos.position;
            targetPalet.currentPaletizer.myPalet.paletCompleted = false;
            targetPalet.currentPaletizer.myPalet = null;
            targetPalet.currentPaletizer.needPalet = true;
            targetPalet.currentPaletizer = null;
            currentState = AGVState.RemovePalet;
        }


        
        
    }
    

    public void DetectHuman()
    {
        // Only the first detection records the running state; a second call while already paused
        // cannot overwrite cachedState with HumanDeteced.
        if(currentState != AGVState.HumanDeteced)
            cachedState = currentState;

        currentState = AGVState.HumanDeteced;
        agent.isStopped = true;

    }
    public void ResumeMovement()
    {
        // A pause that began in Broken returns to Idle instead if the breadboard has been
        // completed; otherwise the cached state resumes unchanged.
        if(cachedState == AGVState.Broken && AGVBreadboard.isComplete)
            cachedState = AGVState.Idle;

        currentState = cachedState;
        agent.isStopped = false;       
    }
    private void DropOffPalet()
    {

        if(transform.position != dropOffPoint.position)
            agent.destination = dropOffPoint.position;

        if(Vector3.Distance(this.gameObject.transform.position, dropOffPoint.transform.position) <= 3)
        {
            targetPalet.transform.position = dropOffPoint.position;
            targetPalet.gameObject.transform.parent = null;
            targetPalet.GetComponent<BoxCollider>().enabled = false;

            // Boxes are gathered first and detached afterwards, because unparenting them inside
            // the index loop would shift the indices of the remaining children.
            List <GameObject> boxesToClear = new();

            for (int i = 0; i < targetPalet.transform.childCount; i++)
            {
             if(targetPalet.transform.GetChild(i).name.Contains("box"))
                {
                    boxesToClear.Add(targetPalet.transform.GetChild(i).gameObject);
                }
            }

            // The pallet is hidden and its box count reset; each child whose name contains "box"
            // is unparented and hidden separately.
            targetPalet.gameObject.SetActive(false);
            targetPalet.boxNumber = 0;
            foreach (GameObject item in boxesToClear)
            {
                item.transform.parent = null;
                item.SetActive(false);
            }
            targetPalet = null;
            currentState = AGVState.Idle;
        }
        
    }

    public void FixAGV()
    {
       // Unlike the Broken handling, this snaps this transform rather than its parent, and it
       // returns straight to Idle.
       transform.SetPositionAndRotation(stopPos, Quaternion.identity);
       currentState = AGVState.Idle;
    }
    

}
