/*
 * Evaluates rules built from enum flag masks against values read once from condition resolvers.
 * Callers register one resolver delegate per condition on the builder. BuildSnapshot calls each
 * resolver once and stores the results in a read-only snapshot. FlaggedConditionRuleEvaluator then
 * splits a rule's excluded and required masks into single flags and checks each against that
 * snapshot.
 */
using System;
using System.Collections.Generic;

public sealed class ConditionStateBuilder<TCondition>
    where TCondition : Enum
{
    private readonly Dictionary<TCondition, Func<bool>> conditionResolvers = new Dictionary<TCondition, Func<bool>>();

    public ConditionStateBuilder<TCondition> Register(TCondition condition, Func<bool> resolver)
    {
        // Registering a condition again replaces its earlier resolver; returning the builder lets
        // calls be chained.
        this.conditionResolvers[condition] = resolver ?? throw new ArgumentNullException(nameof(resolver));
        return this;
    }

    public ConditionStateSnapshot<TCondition> BuildSnapshot()
    {
        var conditionValues = new Dictionary<TCondition, bool>(this.conditionResolvers.Count);

        foreach (KeyValuePair<TCondition, Func<bool>> pair in this.conditionResolvers)
        {
            // Resolvers run only at build time, so the snapshot keeps these values even if the
            // underlying state changes later.
            conditionValues[pair.Key] = pair.Value();
        }

        return new ConditionStateSnapshot<TCondition>(conditionValues);
    }
}

public readonly struct ConditionStateSnapshot<TCondition>
    where TCondition : Enum
{
    private readonly IReadOnlyDictionary<TCondition, bool> conditionValues;

    internal ConditionStateSnapshot(IReadOnlyDictionary<TCondition, bool> conditionValues)
    {
        this.conditionValues = conditionValues ?? throw new ArgumentNullException(nameof(conditionValues));
    }

    /// <summary>
    /// A condition with no registered resolver reads as false.
    /// </summary>
    public bool IsTrue(TCondition condition) => this.conditionValues.TryGetValue(condition, out bool value) && value;
}

public static class FlaggedConditionRuleEvaluator
{
    public static bool Evaluate<TCondition>(
        IFlaggedConditionRule<TCondition> rule,
        ConditionStateSnapshot<TCondition> snapshot)
        where TCondition : Enum
    {
        if (rule == null)
        {
            throw new ArgumentNullException(nameof(rule));
        }

        // Exclusions are checked first, so any true excluded condition fails the rule even when
        // every required one holds: excluded A, required B, with A and B both true, gives false.
        foreach (TCondition excludedCondition in RuleFlagEnumerator<TCondition>.Enumerate(rule.ExcludedConditions))
        {
            if (snapshot.IsTrue(excludedCondition))
            {
                return false;
            }
        }

        foreach (TCondition requiredCondition in RuleFlagEnumerator<TCondition>.Enumerate(rule.RequiredConditions))
        {
            if (!snapshot.IsTrue(requiredCondition))
            {
                return false;
            }
        }

        return true;
    }

    private static class RuleFlagEnumerator<TCondition>
        where TCondition : Enum
    {
        /// <summary>
        /// Read once for each enum type and reused by every Enumerate call.
        /// </summary>
        private static readonly TCondition[] EnumValues = (TCondition[])Enum.GetValues(typeof(TCondition));

        public static IEnumerable<TCondition> Enumerate(TCondition mask)
        {
            ulong maskValue = Convert.ToUInt64(mask);
            // A zero mask yields no flags, so a rule whose required and excluded masks are both
            // zero always passes.
            if (maskValue == 0)
            {
                yield break;
            }

            foreach (TCondition flag in EnumValues)
            {
                ulong flagValue = Convert.ToUInt64(flag);
                if (flagValue == 0)
                {
                    continue;
                }

                // A member is yielded when all of its bits are in the mask: with A=1, B=2 and C=4,
                // mask 5 yields A and C; a combined member AB=3 is yielded only when both of its
                // bits are set.
                if ((maskValue & flagValue) == flagValue)
                {
                    yield return flag;
                }
            }
        }
    }
}
