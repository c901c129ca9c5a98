/*
 * Replaces a scene object with a fresh copy of a prefab, either locally or through Photon. Awake
 * records the start pose and, when networked, registers the prefab with Photon's pool. It can also
 * schedule a first reset. Each ResetObject clears the collision trackers, removes the previous
 * copy, spawns a new one and updates originalObject, so consecutive resets chain through the
 * clones.
 */
using Autohand;
using NaughtyAttributes;
using System.Collections;
using System.Text.RegularExpressions;
using UnityEngine;

public class ResetPrefab : MonoBehaviour
{
    [SerializeField] bool isNetworked;

    [SerializeField] bool resetGloves;
    [SerializeField] Renderer LeftHandRenderer;
    [SerializeField] Renderer RightHandRenderer;
    [SerializeField] Material DefaultHandMat;
  
    /// <summary>
    /// This is either the same object as prefab, in which case it acts as a hidden template, or a
    /// separate instance that is destroyed and replaced on each reset.
    /// </summary>
    public GameObject originalObject; // The prefab you want to reset
    private GameObject clonedObject;

    public GameObject prefab;
    public Transform cloneParent;
    public bool cloneOnStart;

    /// <summary>
    /// When false, the start pose comes from startTransform, which the inspector shows only in that
    /// case.
    /// </summary>
    public bool objectExistsAtStart = true;

    [SerializeField, HideIf("objectExistsAtStart")]
    Transform startTransform;
    Vector3 startPos;
    Quaternion startRot;

    void Awake()
    {

        if (isNetworked)
        {
            // The prefab is registered under its sanitized name, the same name ResetObject passes
            // to PhotonNetwork.Instantiate, so the two must stay in step.
            var prefabName = SanitizePrefabName(prefab.name);
            Photon.Pun.PhotonNetwork.PrefabPool.RegisterPrefab(prefabName, prefab);
        }
        
        if (objectExistsAtStart)
        {
            startPos = originalObject.transform.position;
            startRot = originalObject.transform.rotation;
        }
        else
        {
            startPos = startTransform.position;
            startRot = startTransform.rotation;
        }

        if (cloneOnStart)
        {
            StartCoroutine(DoCloneOnStart());
        }


    }

    IEnumerator DoCloneOnStart()
    {
        if (isNetworked)
        {
            // A networked spawn waits until Photon is ready and a master client exists.
            yield return new WaitUntil(() => Photon.Pun.PhotonNetwork.IsConnectedAndReady);
            yield return new WaitUntil(() => Photon.Pun.PhotonNetwork.MasterClient != null);
        }

        ResetObject();
    }

    [Button()]
    public void ResetObject()
    {
        // Unity raises no trigger-exit when an object is destroyed, so the trackers' lists are
        // cleared before the swap. This keeps them from holding entries gathered before it.
        var disablers = FindObjectsByType<CollisionTracker>(FindObjectsSortMode.None);
        foreach (var disabler in disablers)
        {
            disabler.triggerObjects.Clear();
        }

        // Destroy the previous clone if the original object is the prefab itself
        if (originalObject == prefab && clonedObject != null)
        {
            if (isNetworked)
            {
                Photon.Pun.PhotonNetwork.Destroy(clonedObject);
            }
            else
            {
                Destroy(clonedObject);
            }
        }

        if (originalObject != null)
        {
            // The template is reactivated first because Instantiate copies the active state, so a
            // copy of a hidden template would start hidden.
            originalObject.SetActive(true);
        }

        // Instantiate a new clone from the prefab
        if (isNetworked)
        {
            var prefabName = SanitizePrefabName(prefab.name);

            // Networked copies always appear at the start pose captured in Awake.
            clonedObject = Photon.Pun.PhotonNetwork.Instantiate(prefabName, startPos, startRot);
            clonedObject.transform.SetParent(cloneParent);

            if (originalObject != null)
            {

                if (originalObject == prefab)
                {
                    originalObject.SetActive(false);
                }
                else
                {
                  
                    Photon.Pun.PhotonNetwork.Destroy(originalObject);
                }
            }
        }
        else
        {
            // A local copy takes the pose of the object it replaces. The captured start pose is
            // used only when originalObject is null.
            var spawnPos = originalObject != null ? originalObject.transform.position : startPos;
            var spawnRot = originalObject != null ? originalObject.transform.rotation : startRot;
            clonedObject = Instantiate(prefab, spawnPos, spawnRot, cloneParent);
            clonedObject.transform.SetParent(cloneParent);

            if (originalObject != null)
            {
                if (originalObject == prefab)
                {
                    originalObject.SetActive(false);
                }
                else
                {
                    Destroy(originalObject);
                }
            }
        }

        if (resetGloves)
        {
            ResetGloves();
        }

        // After a replacement, originalObject points at the new clone, so the next reset destroys
        // that clone. A template stays referenced, and its clone is tracked only through
        // clonedObject.
        if (originalObject != prefab)
        {
            originalObject = clonedObject;
        }
    }

    public void ResetGloves()
    {
        // Both renderers and DefaultHandMat must be assigned whenever resetGloves is on.
        LeftHandRenderer.material = DefaultHandMat;
        RightHandRenderer.material = DefaultHandMat;
    }

    /// <summary>
    /// Example: "Chair été 01" drops both é characters to give "Chair t 01", and the spaces then
    /// become underscores, giving "Chair_t_01". A null or empty name is returned unchanged.
    /// </summary>
    private string SanitizePrefabName(string prefabName)
    {
        if (string.IsNullOrEmpty(prefabName)) return prefabName;

        // remove non-ASCII chars (drops accents, symbols, emoji, etc.)
        string ascii = Regex.Replace(prefabName, @"[^\x00-\x7F]", "");

        // replace whitespace runs with underscore
        ascii = Regex.Replace(ascii, @"\s+", "_");

        return ascii;
    }
}
