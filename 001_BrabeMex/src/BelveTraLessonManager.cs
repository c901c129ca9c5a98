/*
 * Switches a scene between six networked lesson activities, each a parent object whose direct
 * children are cached into an array in Start. Every Activate method first calls
 * DisableAllActivities, which turns off the cached children of all six activities and shows the
 * fume-hood placeholder. It then turns on one activity's children and invokes that activity's
 * UnityEvents, and the two fuming activations also hide the placeholder again. ResetActivity
 * rebuilds one activity from its registered Photon prefab, destroys the old children that are not
 * being held, and points the cached array at the new copy's children. Start must run before any
 * Activate or Reset call, because those calls read the arrays it fills and spawn by the names it
 * registers.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using Autohand;

public class BelveTraLessonManager : MonoBehaviour
{
    /// <summary>
    /// When true, Start hides every activity's children right after caching them, so the scene
    /// opens with no activity shown and the placeholder visible.
    /// </summary>
    [SerializeField] private bool disableAllOnStart = false;
    
    [Header("Latent Activities")]
    [SerializeField] private GameObject latentActivity1;
    /// <summary>
    /// Invoked in array order after the matching children are enabled; null entries are skipped by
    /// the null-conditional call.
    /// </summary>
    [SerializeField] private UnityEngine.Events.UnityEvent[] eventsLatent1;
    /// <summary>
    /// Registered under the key "Latent1" and spawned by ResetActivity with index 0.
    /// </summary>
    [SerializeField] private GameObject prefabLatent1;
    /// <summary>
    /// Cached direct children of latentActivity1. ResetActivity overwrites the entries with
    /// children of a new prefab copy, so the length stays at the child count read in Start.
    /// </summary>
    GameObject[] allLatent1Objects;
    [SerializeField] private GameObject latentActivity2;
    [SerializeField] private UnityEngine.Events.UnityEvent[] eventsLatent2;
    [SerializeField] private GameObject prefabLatent2;
    GameObject[] allLatent2Objects;

    [Header("Chemical Activities")]
    [SerializeField] private GameObject chemicalActivity1;
    [SerializeField] private UnityEngine.Events.UnityEvent[] eventsChemical1;
    [SerializeField] private GameObject prefabChemical1;
    private GameObject[] allChemical1Objects;
    [SerializeField] private GameObject chemicalActivity2;
    [SerializeField] private UnityEngine.Events.UnityEvent[] eventsChemical2;
    [SerializeField] private GameObject prefabChemical2;
    private GameObject[] allChemical2Objects;

    [Header("Iodine Activities")]
    [SerializeField] private GameObject fumingActivity1;
    [SerializeField] private UnityEngine.Events.UnityEvent[] eventsFuming1;
    [SerializeField] private GameObject prefabFuming1;
    private GameObject[] allFuming1Objects;
    [SerializeField] private GameObject fumingActivity2;
    [SerializeField] private UnityEngine.Events.UnityEvent[] eventsFuming2;
    [SerializeField] private GameObject prefabFuming2;
    private GameObject[] allFuming2Objects;
    /// <summary>
    /// Shown by DisableAllActivities and hidden only by the two fuming activations, so it is
    /// visible whenever a latent or chemical activity is active.
    /// </summary>
    [SerializeField] private GameObject fumingActivityFumingHoodPlaceholder;

    private void Start()
    {
        // The size is fixed here from the current child count, and only direct children are
        // cached, not deeper descendants.
        allLatent1Objects = new GameObject[latentActivity1.transform.childCount];

        for (int i = 0; i < allLatent1Objects.Length; i++)
        {
            Transform t = latentActivity1.transform.GetChild(i);
            allLatent1Objects[i] = t.gameObject;
        }

        allLatent2Objects = new GameObject[latentActivity2.transform.childCount];

        for (int i = 0; i < allLatent2Objects.Length; i++)
        {
            Transform t = latentActivity2.transform.GetChild(i);
            allLatent2Objects[i] = t.gameObject;
        }

        allChemical1Objects= new GameObject[chemicalActivity1.transform.childCount];

        for (int i = 0; i < allChemical1Objects.Length; i++)
        {
            Transform t = chemicalActivity1.transform.GetChild(i);
            allChemical1Objects[i] = t.gameObject;
        }

        allChemical2Objects= new GameObject[chemicalActivity2.transform.childCount];

        for (int i = 0; i < allChemical2Objects.Length; i++)
        {
            Transform t = chemicalActivity2.transform.GetChild(i);
            allChemical2Objects[i] = t.gameObject;
        }

        allFuming1Objects= new GameObject[fumingActivity1.transform.childCount];

        for (int i = 0; i < allFuming1Objects.Length; i++)
        {
            if(fumingActivity1.transform.GetChild(i))
            {
                Transform t = fumingActivity1.transform.GetChild(i);
                allFuming1Objects[i] = t.gameObject;
            }
            
        }

        allFuming2Objects= new GameObject[fumingActivity2.transform.childCount];

        for (int i = 0; i < allFuming2Objects.Length; i++)
        {
            Transform t = fumingActivity2.transform.GetChild(i);
            allFuming2Objects[i] = t.gameObject;
        }

        if (disableAllOnStart)
        {
            DisableAllActivities();
        }

        // Runs after caching, so all six keys are registered before ResetActivity can spawn by
        // name.
        RegisterPrefabs();
    }

    /// <summary>
    /// Registers each prefab under a string key. ResetActivity spawns with
    /// PhotonNetwork.Instantiate using these same six keys, so the strings must match exactly.
    /// </summary>
    private void RegisterPrefabs()
    {
        PhotonNetwork.PrefabPool.RegisterPrefab("Latent1", prefabLatent1);
        PhotonNetwork.PrefabPool.RegisterPrefab("Latent2", prefabLatent2);
        PhotonNetwork.PrefabPool.RegisterPrefab("Chemical1", prefabChemical1);
        PhotonNetwork.PrefabPool.RegisterPrefab("Chemical2", prefabChemical2);
        PhotonNetwork.PrefabPool.RegisterPrefab("Fuming1", prefabFuming1);
        PhotonNetwork.PrefabPool.RegisterPrefab("Fuming2", prefabFuming2);
    }
    /// <summary>
    /// Shows only the first latent activity. DisableAllActivities runs first so nothing from
    /// another activity stays visible, then every cached child is enabled and eventsLatent1 fire in
    /// order.
    /// </summary>
    public void ActivateDustingAndLifting()
    {
        DisableAllActivities();

        foreach (GameObject g in allLatent1Objects)
        {
            g.SetActive(true);
        }

        foreach (UnityEngine.Events.UnityEvent e in eventsLatent1)
        {
            e?.Invoke();
        }
    }

    /// <summary>
    /// Same sequence as ActivateDustingAndLifting, but for the second latent set and eventsLatent2.
    /// </summary>
    public void ActivateDustingAndLiftingAdvanced()
    {
        DisableAllActivities();

        foreach (GameObject g in allLatent2Objects)
        {
            g.SetActive(true);
        }

        foreach (UnityEngine.Events.UnityEvent e in eventsLatent2)
        {
            e?.Invoke();
        }
    }

    /// <summary>
    /// Same sequence for the first chemical set and eventsChemical1.
    /// </summary>
    public void ActivateNinhydrin()
    {
        DisableAllActivities();

        foreach (GameObject g in allChemical1Objects)
        {
            g.SetActive(true);
        }
        foreach (UnityEngine.Events.UnityEvent e in eventsChemical1)
        {
            e?.Invoke();
        }
    }

    /// <summary>
    /// Same sequence for the second chemical set and eventsChemical2.
    /// </summary>
    public void ActivateDFO()
    {
        DisableAllActivities();

        foreach (GameObject g in allChemical2Objects)
        {
            g.SetActive(true);
        }
        foreach (UnityEngine.Events.UnityEvent e in eventsChemical2)
        {
            e?.Invoke();
        }
    }

    /// <summary>
    /// DisableAllActivities shows the placeholder, and the next line hides it again before the
    /// first fuming set is enabled. This call order keeps the placeholder off while a fuming
    /// activity is active.
    /// </summary>
    public void ActivateCyanoacrylate()
    {
        DisableAllActivities();

        fumingActivityFumingHoodPlaceholder.SetActive(false);

        foreach (GameObject g in allFuming1Objects)
        {
            g.SetActive(true);
        }
        foreach (UnityEngine.Events.UnityEvent e in eventsFuming1)
        {
            e?.Invoke();
        }
    }

    /// <summary>
    /// Same as ActivateCyanoacrylate, but for the second fuming set and eventsFuming2.
    /// </summary>
    public void ActivateIodine()
    {
        DisableAllActivities();

        fumingActivityFumingHoodPlaceholder.SetActive(false);

        foreach (GameObject g in allFuming2Objects)
        {
            g.SetActive(true);
        }
        foreach (UnityEngine.Events.UnityEvent e in eventsFuming2)
        {
            e?.Invoke();
        }
    }

    /// <summary>
    /// Baseline state for every Activate call: shows the placeholder and deactivates every cached
    /// child of all six activities. Only the allFuming1Objects loop tests each entry first, so a
    /// null or destroyed object there is skipped, because Unity's bool conversion treats destroyed
    /// objects as false.
    /// </summary>
    private void DisableAllActivities()
    {
        fumingActivityFumingHoodPlaceholder.SetActive(true);

        foreach (GameObject g in allLatent1Objects)
        {
            g.SetActive(false);
        }
        foreach (GameObject g in allLatent2Objects)
        {
            g.SetActive(false);
        }

        foreach (GameObject g in allChemical1Objects)
        {
            g.SetActive(false);
        }
        foreach (GameObject g in allChemical2Objects)
        {
            g.SetActive(false);
        }

        foreach (GameObject g in allFuming1Objects)
        {
            if (g)
            {
                g.SetActive(false);
            }
        }
        foreach (GameObject g in allFuming2Objects)
        {
            g.SetActive(false);
        }
    }

    /// <summary>
    /// Indices 0 to 5 select latent 1, latent 2, chemical 1, chemical 2, fuming 1 and fuming 2; any
    /// other value does nothing. The fresh copy is spawned before the old children are destroyed.
    /// The cached array is then refilled from the copy's first N children, where N is the original
    /// count, so the prefab needs at least that many direct children.
    /// </summary>
    public void ResetActivity(int activityIndex)
    {
        if(activityIndex == 0)
        {
            // Spawned at the activity parent's world position with identity rotation and group 0,
            // then parented to this manager with unit local scale rather than under the activity
            // parent.
            GameObject temp = PhotonNetwork.Instantiate("Latent1", latentActivity1.transform.position, Quaternion.identity, 0);
            temp.transform.parent = this.transform;
            temp.transform.localScale = Vector3.one;
            foreach (GameObject g in allLatent1Objects)
            {
                var autohand = g.GetComponent<Grabbable>();
                // Objects with no Grabbable, or with one that is not held, are destroyed over the
                // network. A held object survives, but its slot is overwritten below, so the
                // manager no longer tracks it.
                if (!(autohand && autohand.IsHeld()))
                {
                    PhotonNetwork.Destroy(g);
                }
            }

            // Re-points each slot at the child with the same index in the new copy. For example,
            // an original count of 4 reads children 0 to 3 of temp.
            for (int i = 0; i < allLatent1Objects.Length; i++)
            {
                Transform t = temp.transform.GetChild(i);
                allLatent1Objects[i] = t.gameObject;
            }
        }

        else if(activityIndex == 1)
        {
            Debug.LogError("DONE ");
            GameObject temp = PhotonNetwork.Instantiate("Latent2", latentActivity2.transform.position, Quaternion.identity, 0);
            temp.transform.parent = this.transform;
            temp.transform.localScale = Vector3.one;
            foreach (GameObject g in allLatent2Objects)
            {
                var autohand = g.GetComponent<Grabbable>();
                if (!(autohand && autohand.IsHeld()))
                {
                    PhotonNetwork.Destroy(g);
                }
            }

            for (int i = 0; i < allLatent2Objects.Length; i++)
            {
                Transform t = temp.transform.GetChild(i);
                allLatent2Objects[i] = t.gameObject;
            }
        }

        else if(activityIndex == 2)
        {
            // The chemical prefabs get a fixed yaw, +90 degrees here and -90 for index 3, while
            // the latent and fuming prefabs use identity rotation.
            GameObject temp = PhotonNetwork.Instantiate("Chemical1", chemicalActivity1.transform.position, Quaternion.Euler(new Vector3(0, 90f, 0)), 0);
            temp.transform.parent = this.transform;
            temp.transform.localScale = Vector3.one;
            foreach (GameObject g in allChemical1Objects)
            {
                var autohand = g.GetComponent<Grabbable>();
                if (!(autohand && autohand.IsHeld()))
                {
                    PhotonNetwork.Destroy(g);
                }
            }

            for (int i = 0; i < allChemical1Objects.Length; i++)
            {
                Transform t = temp.transform.GetChild(i);
                allChemical1Objects[i] = t.gameObject;
            }
        }

        else if(activityIndex == 3)
        {
            GameObject temp = PhotonNetwork.Instantiate("Chemical2", chemicalActivity2.transform.position, Quaternion.Euler(new Vector3(0, -90f, 0)), 0);
            temp.transform.parent = this.transform;
            temp.transform.localScale = Vector3.one;
            foreach (GameObject g in allChemical2Objects)
            {
                var autohand = g.GetComponent<Grabbable>();
                if (!(autohand && autohand.IsHeld()))
                {
                    PhotonNetwork.Destroy(g);
                }
            }

            for (int i = 0; i < allChemical2Objects.Length; i++)
            {
                Transform t = temp.transform.GetChild(i);
                allChemical2Objects[i] = t.gameObject;
            }
        }

        else if(activityIndex == 4)
        {
            GameObject temp = PhotonNetwork.Instantiate("Fuming1", fumingActivity1.transform.position, Quaternion.identity, 0);
            temp.transform.parent = this.transform;
            temp.transform.localScale = Vector3.one;
            foreach (GameObject g in allFuming1Objects)
            {
                var autohand = g.GetComponent<Grabbable>();
                if (!(autohand && autohand.IsHeld()))
                {
                    PhotonNetwork.Destroy(g);
                }
            }

            for (int i = 0; i < allFuming1Objects.Length; i++)
            {
                Transform t = temp.transform.GetChild(i);
                allFuming1Objects[i] = t.gameObject;
            }
        }

        else if(activityIndex == 5)
        {
            GameObject temp = PhotonNetwork.Instantiate("Fuming2", fumingActivity2.transform.position, Quaternion.identity, 0);
            temp.transform.parent = this.transform;
            temp.transform.localScale = Vector3.one;
            foreach (GameObject g in allFuming2Objects)
            {
                var autohand = g.GetComponent<Grabbable>();
                if (!(autohand && autohand.IsHeld()))
                {
                    PhotonNetwork.Destroy(g);
                }
            }

            for (int i = 0; i < allFuming2Objects.Length; i++)
            {
                Transform t = temp.transform.GetChild(i);
                allFuming2Objects[i] = t.gameObject;
            }
        }
    }

    /// <summary>
    /// Deactivates the given object at once and destroys it after a three-second wait. It has to be
    /// started with StartCoroutine to run past the yield.
    /// </summary>
    IEnumerator DisableActivityCoroutine(GameObject activityParent)
    {
        activityParent.SetActive(false);
        yield return new WaitForSeconds(3f);
        Destroy(activityParent);
    }
}
