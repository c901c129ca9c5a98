/*
 * Writes a float Animator parameter, on demand through SetFloatValue or, in random mode, every
 * frame as a value eased toward a random target that is re-picked every few seconds.
 */
using NaughtyAttributes;
using UnityEngine;

public class SetAnimatorFloat : MonoBehaviour
{
	[SerializeField] GameObject gameObjectToSearchForAnimator;
	Animator animator;
	public string parameterName;

	public bool setRandomValueOnUpdate;
	[ShowIf("setRandomValueOnUpdate")]
	public float minValue = 0;
	[ShowIf("setRandomValueOnUpdate")]
	public float maxValue = 1;
	float lerpSpeed = 1;
	float valueToSet;
	float toValue;
	float lastRandomTime;




	void Start()
	{
		if (gameObjectToSearchForAnimator == null) gameObjectToSearchForAnimator = gameObject;
        animator = gameObjectToSearchForAnimator.GetComponentInChildren<Animator>();

    }

    public void SetFloatValue(float value)
	{
		if (animator != null) animator.SetFloat(parameterName, value);
	}

	private void Update()
	{
		if (setRandomValueOnUpdate)
		{
			// The 2–4 s threshold is drawn again each frame, so the gap between new targets
			// varies.
			if (Time.time - lastRandomTime >= Random.Range(2f, 4f))
			{
				toValue = Random.Range(minValue, maxValue);
				lastRandomTime = Time.time;
			}
			// With lerpSpeed 1 at 60 fps, each frame closes about 1/60 of the remaining gap.
			valueToSet = Mathf.Lerp(valueToSet, toValue, lerpSpeed * Time.deltaTime);
			SetFloatValue(valueToSet);
		}
	}

	
}
