/*
 * Sets an integer Animator parameter: once at Start if setOnStart is on, on demand through
 * SetIntValue, and in random mode every frame with a value re-rolled roughly every two to four
 * seconds.
 */
using NaughtyAttributes;
using UnityEngine;

public class SetAnimatorInt : MonoBehaviour
{
    [SerializeField] GameObject gameObjectToSearchForAnimator;
    Animator animator;

    public string parameterName;

    public bool setRandomValueOnUpdate;
    [ShowIf("setRandomValueOnUpdate")]
    public int minValue = 0;
    [ShowIf("setRandomValueOnUpdate")]
    public int maxValue = 1;
    [HideIf("setRandomValueOnUpdate")]
    [SerializeField] int valueToSet;

    float lastRandomTime;

    [SerializeField] bool setOnStart;


    void Start()
    {
        if (gameObjectToSearchForAnimator == null) gameObjectToSearchForAnimator = gameObject;
        animator = gameObjectToSearchForAnimator.GetComponentInChildren<Animator>();
        // This call comes after the lookup because SetIntValue does nothing while animator is
        // null.
        if(setOnStart) SetIntValue(valueToSet);
    }

    public void SetIntValue(int value)
    {
        if (animator != null) animator.SetInteger(parameterName, value);
    }

    private void Update()
    {
        if (setRandomValueOnUpdate)
        {
            if (Time.time - lastRandomTime >= Random.Range(2f, 4f))
            {
                // The int overload excludes maxValue, so 0 and 3 give 0, 1 or 2.
                valueToSet = Random.Range(minValue, maxValue);
                lastRandomTime = Time.time;
            }
            SetIntValue(valueToSet);
        }
    }


}
