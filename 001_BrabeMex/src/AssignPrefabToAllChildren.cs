#if UNITY_EDITOR
using UnityEngine;
using UnityEditor;


[ExecuteInEditMode]
public class AssignPrefabToAllChildren : MonoBehaviour
{
    public GameObject Prefab;

    private void OnEnable()
    {
        foreach (Transform child in transform)
        {
            Debug.Log("Assign prefab to " + child.name);
            GameObject Obj = Instantiate(Prefab, new Vector3(0, 0, 0), Quaternion.identity);
            Obj.transform.parent = child;
        }
    }

    void Update()
    {

    }
}
#endif
