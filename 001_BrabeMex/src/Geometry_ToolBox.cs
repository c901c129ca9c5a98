/*
 * Spawns a networked copy of a prefab and moves the text typed into the toolbox onto the spawned
 * object's label, then clears the input. Awake registers the prefab under a key string, and
 * CreatePrefab instantiates using that same string, so the two must stay identical.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;

public class Geometry_ToolBox : MonoBehaviour
{
    [SerializeField] private Text ToolBoxText;
    [SerializeField] private GameObject prefabToInstantiate;
    [SerializeField] private Transform instantiateParent;

    private void Awake()
    {
        PhotonNetwork.PrefabPool.RegisterPrefab("Spawnable: " + prefabToInstantiate.name, prefabToInstantiate);
    }

    public void CreatePrefab()
    {
        if (prefabToInstantiate != null)
        {
            // The object spawns at the world origin and is moved to the local origin of
            // instantiateParent only when a parent is set.
            GameObject gameObjectPrefab = PhotonNetwork.Instantiate("Spawnable: " + prefabToInstantiate.name, Vector3.zero, Quaternion.identity);

            if (instantiateParent != null)
            {
                gameObjectPrefab.transform.SetParent(instantiateParent);
                gameObjectPrefab.transform.localPosition = new Vector3(0, 0, 0);
            }

            // Assumes the label sits on the first child of the spawned object's first child.
            TextMeshPro gameObjectPrefabTextMesh = gameObjectPrefab.transform.GetChild(0).transform.GetChild(0).GetComponent<TextMeshPro>();

            if (gameObjectPrefabTextMesh != null)
            {
                gameObjectPrefabTextMesh.text = ToolBoxText.text;
                ToolBoxText.text = "";
            }
            else
            {
                Debug.LogError("The instantiated object does not have a TextMesh component!");
            }
        }
    }
}
