/*
 * Each physics step, while the bar height and energyTotal are positive, sets the animator's SPM to
 * the clip's base speed ratio times the bar height divided by one plus the last food's mid- and
 * long-term percentages. Example: height 0.6 with percentages 0.1 and 0.1 gives a multiplier of
 * 0.5.
 */
using UnityEngine;

public class RepScaler : MonoBehaviour
{
    [SerializeField] private AnimationClip animationClip;

    [SerializeField] private Transform bar;
    private EnergyBar energyBar;

    private Animator animator;
    private float originalSpeed;

    public float scaleMultiplier = 1f;

    void Start()
    {
        animator = GetComponent<Animator>();

        if (animationClip != null) originalSpeed = animationClip.length / animator.GetCurrentAnimatorStateInfo(0).length;

        energyBar = bar.GetComponent<EnergyBar>();
    }


    private void FixedUpdate()
    {
        if (animator.isActiveAndEnabled && bar.transform.localScale.y > 0f && energyBar.energyTotal > 0f)
        {
            float combinedEnergy = (energyBar.midTermEnergyPercentage + energyBar.longTermEnergyPercentage) + 1;
            scaleMultiplier = (bar.transform.localScale.y / combinedEnergy);
            float repspeed = originalSpeed * scaleMultiplier;
            animator.SetFloat("SPM", repspeed);
        }
    }
}
