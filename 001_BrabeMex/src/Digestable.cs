/*
 * Moves a food object along a list of waypoints, hiding its mesh behind a particle trail, and
 * switches organ highlights at fixed waypoint indices. StartDigestionNetworked sends the
 * "StartDigestion" telegram, and on each receiving client the registered handler StartDigestion
 * starts the FollowPath coroutine and raises onDigestBegin. At index 11 the coroutine spawns the
 * two energy particles and raises onReachSmallIntestine. At the last waypoint it restores the
 * mesh, raises onDigestEnd and deactivates the object. organHighlights keeps the highlight counter
 * each organ had when this object lit it, so an organ is unlit only if nobody highlighted it
 * since.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using TelegramSystem;
using UnityEngine.Events;

public class Digestable : MonoBehaviourPun, ILazyTelegram
{
    [SerializeField] private List<GameObject> organs;
    [SerializeField] private List<Transform> path;
    [SerializeField] private GameObject energyParticleL;
    [SerializeField] private GameObject energyParticleR;
    [SerializeField] private EnergyBar energyBar;
    [SerializeField] private ParticleSystem foodParticleSystem;
    [SerializeField] private MeshRenderer mesh;
    /// <summary>
    /// Four slots, one for each organ index 0 to 3, filled by HighlightOrgan with the organ's
    /// highlightCounter value right after it was lit.
    /// </summary>
    private List<int> organHighlights;

    /// <summary>
    /// Index of the waypoint now being approached; FollowPath resets it to 0 each time it starts.
    /// </summary>
    public int currentPathIndex = 0;
    private float speed;

    public UnityEvent onDigestBegin;
    public UnityEvent onReachSmallIntestine;
    public UnityEvent onDigestEnd;


    public void LazyRegister()
    {
        Telegram.Register("StartDigestion", photonView, StartDigestion);
    }

    private void Start()
    {
        ResetNutrientValues();
        // Units per second, because MoveTowards is scaled by Time.deltaTime; at 0.1, a waypoint
        // 0.5 units away takes about 5 seconds to reach.
        speed = 0.1f;
        organHighlights = new List<int> { 0, 0, 0, 0 };
    }

    private void ResetNutrientValues()
    {
    }


    private IEnumerator FollowPath()
    {
        // StartCoroutine runs this code up to the first yield at once, so the mesh is already
        // hidden when StartDigestion raises onDigestBegin.
        mesh.enabled = false;
        foodParticleSystem.Play();

        currentPathIndex = 0;
        while (currentPathIndex < path.Count)
        {
            Vector3 targetPosition = path[currentPathIndex].position;

            // Move towards the target position until close enough
            if (photonView.IsMine)
            {
                // The owner, like other clients, waits until within 0.05 units.
                while (Vector3.Distance(transform.position, targetPosition) > 0.05f)
                {
                    transform.position = Vector3.MoveTowards(transform.position, targetPosition, speed * Time.deltaTime);
                    yield return null;
                }
            }
            else
            {
                while (Vector3.Distance(transform.position, targetPosition) > 0.05f)
                {
                    transform.position = Vector3.MoveTowards(transform.position, targetPosition, speed * Time.deltaTime);
                    yield return null;
                }
            }

            // Waypoint indices are tied to organs: 1 lights organ 0, 6 moves to organ 1, 11 to
            // organ 2, and 44 to organ 3. The organs list needs four entries, and the path at
            // least 45 waypoints, for every stage to fire.
            if (currentPathIndex == 1)
            {
                HighlightOrgan(organs[0], 0, "Esophagus");
            }
            else if (currentPathIndex == 6)
            {
                HighlightOrgan(organs[1], 1, "Stomach");
                UnhighlightOrganIfHighlighted(organs[0], 0, "Esophagus");
            }
            else if (currentPathIndex == 11)
            {
                SpawnEnergyParticles();
                onReachSmallIntestine.Invoke();
                HighlightOrgan(organs[2], 2, "Small Intestine");
                UnhighlightOrganIfHighlighted(organs[1], 1, "Stomach");
            }
            else if (currentPathIndex == 44)
            {
                HighlightOrgan(organs[3], 3, "Large Intestine");
                UnhighlightOrganIfHighlighted(organs[2], 2, "Small Intestine");

            }
            else if (currentPathIndex > path.Count - 2)
            {
                // Reached only at index path.Count - 1 when that index is not one of the organ
                // indices above; with 50 waypoints it runs at 49, after arrival.
                UnhighlightOrganIfHighlighted(organs[3], 3, "Large Intestine");

                mesh.enabled = true;
                // Deactivating the object stops this coroutine at the next yield, so onDigestEnd
                // is invoked before it.
                onDigestEnd?.Invoke();
                gameObject.SetActive(false);
                yield return null;
            }

            currentPathIndex++;
        }

        // Runs when the loop ends without taking the deactivating branch, as with an empty path.
        onDigestEnd?.Invoke();
    }

    /// <summary>
    /// Stores the counter read after Highlight has incremented it, so a later unhighlight from this
    /// object matches only if no other caller has lit the organ since. A null organ is skipped and
    /// its stored value stays unchanged.
    /// </summary>
    private void HighlightOrgan(GameObject organ, int index, string organName)
    {
        if (organ != null)
        {
            organ.GetComponent<OrganHighlight>().Highlight();
            organHighlights[index] = organ.GetComponent<OrganHighlight>().highlightCounter;
        }
    }

    /// <summary>
    /// Example: stored 3, but another food has since raised the counter to 4, so the organ stays
    /// lit for that food.
    /// </summary>
    private void UnhighlightOrganIfHighlighted(GameObject organ, int index, string organName)
    {
        if (organHighlights[index] == organ.GetComponent<OrganHighlight>().highlightCounter)
        {
            organ.GetComponent<OrganHighlight>().Unhighlight();
        }
    }

    /// <summary>
    /// Both prefabs appear at the food's current position, and StartEnergy then starts each one's
    /// particles, path and muscle timer.
    /// </summary>
    private void SpawnEnergyParticles()
    {
        GameObject energyL = Instantiate(energyParticleL, transform.position, Quaternion.identity);
        GameObject energyR = Instantiate(energyParticleR, transform.position, Quaternion.identity);
    
        energyL.GetComponent<Energy>().StartEnergy();
        energyR.GetComponent<Energy>().StartEnergy();
    }

    public void StartDigestion()
    {
        StartCoroutine(FollowPath());
        onDigestBegin?.Invoke();
    }


    /// <summary>
    /// Sends with RpcTarget.AllBuffered rather than calling StartDigestion directly, so the sending
    /// client also starts digestion through the same registered handler.
    /// </summary>
    public void StartDigestionNetworked()
    {
        photonView.SendTelegram("StartDigestion", RpcTarget.AllBuffered);
    }
}
