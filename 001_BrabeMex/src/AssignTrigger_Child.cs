#if UNITY_EDITOR
using UnityEngine;
using System.Collections;
using UnityEditor;
using System.Collections.Generic;

[ExecuteInEditMode]
public class AssignTrigger_Child : MonoBehaviour
{
    public Mesh Mesh;
    public Material Mat;
    private MeshFilter MeshFilter_This;
    private MeshRenderer MeshRenderer_This;


    void OnEnable()
    {
        StartCoroutine(AssignRoutine());
    }

    IEnumerator AssignRoutine()
    {
        yield return new WaitForSeconds(0.5f);

        Debug.Log("Assign Mesh to match " + transform.parent.name);

        Mesh = transform.parent.GetComponent<MeshFilter>().sharedMesh;

        MeshFilter_This = GetComponent<MeshFilter>();
        MeshFilter_This.mesh = Mesh;

        MeshRenderer_This = GetComponent<MeshRenderer>();
        MeshRenderer_This.material = Mat; // assign mat


        transform.localScale = Scale;
        transform.localRotation = RotationOffset;
        transform.localPosition = PositionOffset;

        gameObject.name = transform.parent.name + " TriggerAnswer";

        yield return null;
    }

    public Vector3 Scale = new Vector3(0.99f, 0.99f, 0.99f);
    public Quaternion RotationOffset = Quaternion.identity;
    public Vector3 PositionOffset = Vector3.zero;

    void Update()
    {

    }
}
#endif
