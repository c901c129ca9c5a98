#if UNITY_EDITOR
using UnityEngine;
using UnityEditor;


[ExecuteInEditMode]
public class AssignGOName_Trigger : MonoBehaviour
{
    public OnTriggerEnterDoEvent Object;


    void Reset()
    {
        Object = GetComponent<OnTriggerEnterDoEvent>();
        Object.optional_objectNameToEnterContains = gameObject.name;
        gameObject.name = gameObject.name + "_Trigger";
    }

    void Update()
    {

    }
}
#endif
