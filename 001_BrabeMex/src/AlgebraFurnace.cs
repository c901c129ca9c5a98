/*
 * Burns whatever enters the trigger and counts the robots cashed in for the level payout. Robots
 * go back to their pool and are counted. Any other rigidbody plays the burn effects and is
 * destroyed, through Photon when it carries a PhotonView. When the level regulator reports
 * completion, the count times the level's per-robot dollar value is logged to the lab report and
 * paid out through the dollar spawner, and the count resets to zero.
 */
using Photon.Pun;
using UnityEngine;
using BrabeMex.Misc;

public class AlgebraFurnace : MonoBehaviour{
    [SerializeField] private LevelRegulator levelRegulator;
    [SerializeField] private TriggerDelegateObject burnTrigger;
    [SerializeField] private DollarSpawner dollarSpawner;
    [SerializeField] private AudioSource burnAudio;
    [SerializeField] private ParticleSystem burnParticle;

    private int robotsCashedInThisLevel;

    private void Awake(){
        burnTrigger.OnTriggerEnterEvent += OnBurnTriggerEnter;
        levelRegulator.OnCompleteLevel += OnLevelComplete;
    }

    /// <summary>
    /// Unsubscribing mirrors Awake so the trigger and regulator no longer call into a destroyed
    /// component.
    /// </summary>
    private void OnDestroy()
    {
        burnTrigger.OnTriggerEnterEvent -= OnBurnTriggerEnter;
        levelRegulator.OnCompleteLevel -= OnLevelComplete;
    }

    private void OnLevelComplete(){
        // For example, 3 robots at 5 each gives a payout of 15.
        int moneyToGive = robotsCashedInThisLevel * levelRegulator.DollarValueOfEachRobotForThisLevel;
        LabReport.Instance.AddWithTimeStamp("Robots solved: " + robotsCashedInThisLevel);
        LabReport.Instance.AddWithTimeStamp("Money earned: " + moneyToGive);
        robotsCashedInThisLevel = 0;
        
        if (dollarSpawner != null){
            
            dollarSpawner.BeginPayout(moneyToGive);
        }
    }

    private void OnBurnTriggerEnter(Collider other){
        // Colliders without a rigidbody are ignored, as are those on a body tagged Player.
        if (other.attachedRigidbody == null){
            return;
        }

        if (other.attachedRigidbody.CompareTag("Player")){
            return;
        }
        
        if (other.attachedRigidbody.gameObject.IsTaggedAs("Robot")){
            ReturnRobot(other.attachedRigidbody.GetComponent<AlgebraRobot>());
        }else{
            burnParticle.Play();
            burnAudio.Play();
            if (other.attachedRigidbody.GetComponent<PhotonView>()){
                PhotonNetwork.Destroy(other.attachedRigidbody.gameObject);
            }else{
                // This destroys the collider's own object, which can be a child of the rigidbody's
                // object.
                Destroy(other.gameObject);
            }
        }
    }

    private readonly System.Collections.Generic.HashSet<int> nonKinematicArmedRobotIds
        = new System.Collections.Generic.HashSet<int>();

    public void ReturnRobot(AlgebraRobot robot){
        // A robot-tagged body without an AlgebraRobot component returns here without being counted
        // or burned.
        if (robot == null) return;
        
        nonKinematicArmedRobotIds.Remove(robot.GetInstanceID());

        robotsCashedInThisLevel++;
        Debug.LogError("CASHED IN");
        robot.ReturnToObjectPool();
    }
}
