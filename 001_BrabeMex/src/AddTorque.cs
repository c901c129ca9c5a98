/*
 * Gives the rigidbody a single torque at start: the chosen direction maps to a world axis, is
 * scaled by rotationForce, and is applied once in the default force mode, so any later spin
 * depends only on physics.
 */
using UnityEngine;


public enum TorqueDirection { Right, Up, Down,Left };
public class AddTorque : MonoBehaviour
{
    [SerializeField] TorqueDirection torqueDirection;
    [SerializeField] float rotationForce;
    Vector3 torqueVector;
    Rigidbody rb;

    void Start()
    {
        rb = GetComponent<Rigidbody>();
        if(torqueDirection == TorqueDirection.Up){torqueVector = Vector3.up;}
        else if(torqueDirection == TorqueDirection.Down){torqueVector = Vector3.down;}
        else if(torqueDirection == TorqueDirection.Left){torqueVector = Vector3.left;}
        else if(torqueDirection == TorqueDirection.Right){torqueVector = Vector3.right;}
        //apply the force
        rb.AddTorque(torqueVector * rotationForce);
    }
}
