/*
 * Completes its task when a collider whose tag equals targetTag enters this object's trigger.
 */
using UnityEngine;
using UnityEngine.Animations;

[RequireComponent(typeof(SphereCollider))]

public class ColliderTE : TaskEvaluator
{
    public string targetTag;

    
    private void OnTriggerEnter(Collider other)
    {

        if (other.gameObject.tag == targetTag)
        {
            EvaluateTask();
        }


    }

    public override void EvaluateTask()
    {
        CompleteTask();
    }
}
