/*
 * A serializable rule that pairs a Unity object with required and excluded condition masks, which
 * FlaggedConditionRuleEvaluator reads. Leaving excludedConditions at its default zero value
 * excludes nothing.
 */
using System;
using UnityEngine;

[Serializable]
public class UnityTargetedConditionRule<TCondition> : IFlaggedConditionRule<TCondition>
    where TCondition : Enum
{
    [SerializeField]
    private UnityEngine.Object target;

    [SerializeField]
    private TCondition requiredConditions;

    [SerializeField]
    private TCondition excludedConditions;

    public UnityEngine.Object Target => target;
    public TCondition RequiredConditions => requiredConditions;
    public TCondition ExcludedConditions => excludedConditions;

    public UnityTargetedConditionRule(UnityEngine.Object target, TCondition requiredConditions, TCondition excludedConditions = default)
    {
        this.target = target;
        this.requiredConditions = requiredConditions;
        this.excludedConditions = excludedConditions;
    }
}
