/*
 * Sends a NavMeshAgent to random NavMesh points near its start or current position at random
 * intervals. When a PhotonView is present, this runs only on the Photon master client. Non-master
 * clients disable the component on enable. They forward ToggleWander to the master as a telegram,
 * which NotifyMasterToggleWander handles once LazyRegister has registered it.
 */
using TelegramSystem;
using UnityEngine;
using UnityEngine.AI;
public class NavMeshAgentWander : MonoBehaviour, ILazyTelegram
{
    public float wanderRadius = 5;

    public Vector2 wanderTimerRange = new Vector2(0.125f, 4);

    public bool useStaticCenter;

    Vector3 startPos;
    
    float wanderTimer;

    Transform target;
    NavMeshAgent agent;

    float timer;

    Photon.Pun.PhotonView photonView;

    [SerializeField] bool wanderEnabled = true;

    public void ToggleWander(bool val){
        if(Photon.Pun.PhotonNetwork.IsMasterClient){
            wanderEnabled = val;
            // Setting the destination to the current position halts any wander already under way.
            agent.SetDestination(transform.position);
        }else{
            photonView.SendTelegram("notify_master_toggle_wander", Photon.Pun.RpcTarget.MasterClient, val);
        }
    }
    void Awake()
    {

        agent = GetComponent<NavMeshAgent>();

        startPos = transform.position;

        photonView = GetComponent<Photon.Pun.PhotonView>();
    }

    private void OnEnable() {
        if(photonView != null && !Photon.Pun.PhotonNetwork.IsMasterClient){
            enabled = false;
            return;
        }
        wanderTimer = Random.Range(wanderTimerRange.x, wanderTimerRange.y);
        timer = wanderTimer;
    }

    private void OnDisable() {
        // Stops the agent only when the object is still active and wandering has been turned off.
        if(!gameObject.activeInHierarchy) return;
        if(wanderEnabled) return;
        agent?.SetDestination(transform.position);
    }

    void Update()
    {
        if(!wanderEnabled) return;

        timer += Time.deltaTime;

        // wanderTimer is rerolled inside RandomNavSphere, so each wait falls anywhere in
        // wanderTimerRange, 0.125 to 4 seconds by default.
        if (timer >= wanderTimer)
        {
            Vector3 newPos = RandomNavSphere(useStaticCenter ? startPos : transform.position, wanderRadius, -1);
            agent.SetDestination(newPos);
            timer = 0;
        }
    }
    
    public Vector3 RandomNavSphere(Vector3 origin, float dist, int layermask) {
        Vector3 randDirection = Random.insideUnitSphere * dist + origin;

        NavMeshHit navHit;

        // An area mask of -1 accepts every NavMesh area, and the search radius equals the wander
        // radius.
        NavMesh.SamplePosition (randDirection, out navHit, dist, layermask);
        
        wanderTimer = Random.Range(wanderTimerRange.x, wanderTimerRange.y);

        return navHit.position;
    }

    public void LazyRegister(){
        Telegram.Register("notify_master_toggle_wander", photonView, new System.Action<bool>(NotifyMasterToggleWander));
    }

    void NotifyMasterToggleWander(bool val){
        wanderEnabled = val;
        agent.SetDestination(transform.position);
    }
}
