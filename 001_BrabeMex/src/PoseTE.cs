/*
 * Each frame, this scores how closely this object matches TargetTransform. The dot of the two
 * normalized positions is passed through Remap(-1, 1, 0, .5f), and the absolute quaternion dot of
 * the rotations is added to it. CompleteTask is called on every frame that the sum exceeds
 * trueThreshold.
 */
using UnityEngine;
using Unity.XR.CoreUtils;
using static SolreTix.MathExtensions;

public class PoseTE : TaskEvaluator
{
	Transform TargetTransform;
	[Range(0.0f, 1f)]
    public float trueThreshold = 0.8f;

    private float positionVal;
    private float orientationVal;
    private float poseVal;

	void Update()
	{
		EvaluateTask();
	}

    public override void EvaluateTask()
    {
        positionVal = Vector3.Dot(TargetTransform.position.normalized, this.transform.position.normalized).Remap(-1, 1, 0, .5f);
        orientationVal = Mathf.Abs(Quaternion.Dot(TargetTransform.rotation, this.transform.rotation));

        poseVal = positionVal + orientationVal;
        
        if (poseVal > trueThreshold)
        {
            CompleteTask();
        }
    }
}
