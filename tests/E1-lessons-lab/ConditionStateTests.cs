/*
 * Checks the flag-based condition system. A provider registers one resolver per flag of a [Flags]
 * enum. The service builds snapshots that read those resolvers at build time, and
 * FlaggedConditionRuleEvaluator tests a rule's required and excluded masks against a snapshot. The
 * second test uses the builder alone to show that a mask equal to a combined enum member is looked
 * up as that member.
 */
using System;
using UnityEngine;
using Xunit;

namespace Program.Tests.E1LessonsLab
{
    // Job: a lesson's objective is met when the conditions its rule requires hold and none it
    // excludes do (ConditionStateService over its resolvers, FlaggedConditionRuleEvaluator).
    public class ConditionStateTests : EngineRun
    {
        [Flags]
        enum Lab { None = 0, GlovesOn = 1, BeakerFilled = 2, Spilled = 4 }

        [Flags]
        enum Kit { None = 0, Gloves = 1, Goggles = 2, Suited = Gloves | Goggles }

        // The scene's side of the service: resolvers read the live objects.
        class Bench : IConditionResolverProvider<Lab>
        {
            public GameObject Gloves, Beaker, Spill;
            /// <summary>
            /// Counts calls to ConfigureConditionResolvers; the first test expects exactly one,
            /// made when the service is created.
            /// </summary>
            public int Configured;
            public void ConfigureConditionResolvers(ConditionStateBuilder<Lab> builder)
            {
                Configured++;
                // Each resolver reads activeSelf when a snapshot is built, not when it is
                // registered.
                builder.Register(Lab.GlovesOn, () => Gloves.activeSelf)
                       .Register(Lab.BeakerFilled, () => Beaker.activeSelf)
                       .Register(Lab.Spilled, () => Spill.activeSelf);
            }
        }

        /// <summary>
        /// Every bench object starts inactive, so all three conditions start false.
        /// </summary>
        static GameObject Off(string name) { var go = new GameObject(name); go.SetActive(false); return go; }

        [Fact]
        public void ObjectiveHoldsWhenRequiredConditionsAreMetAndNoExcludedOne()
        {
            var bench = new Bench { Gloves = Off("Gloves"), Beaker = Off("Beaker"), Spill = Off("Spill") };
            var service = new ConditionStateService<Lab>(bench);
            // The rule requires GlovesOn and BeakerFilled and excludes Spilled. Its target is the
            // beaker object.
            var rule = new UnityTargetedConditionRule<Lab>(bench.Beaker, Lab.GlovesOn | Lab.BeakerFilled, Lab.Spilled);

            Assert.False(FlaggedConditionRuleEvaluator.Evaluate(rule, service.BuildSnapshot()));
            bench.Gloves.SetActive(true);
            // Running a frame changes nothing while BeakerFilled is still false.
            EngineLoop.Run(1);
            Assert.False(FlaggedConditionRuleEvaluator.Evaluate(rule, service.BuildSnapshot()));
            bench.Beaker.SetActive(true);
            var met = service.BuildSnapshot();
            Assert.True(FlaggedConditionRuleEvaluator.Evaluate(rule, met));

            bench.Spill.SetActive(true);
            Assert.False(FlaggedConditionRuleEvaluator.Evaluate(rule, service.BuildSnapshot()));
            // A snapshot keeps the values it was built with; the provider configured only once.
            Assert.True(FlaggedConditionRuleEvaluator.Evaluate(rule, met));
            Assert.Equal(1, bench.Configured);
        }

        [Fact]
        public void ACombinedMemberInTheMaskIsRequiredTooAndNeedsItsOwnResolver()
        {
            var builder = new ConditionStateBuilder<Kit>().Register(Kit.Gloves, () => true).Register(Kit.Goggles, () => true);
            // A mask of Gloves | Goggles is 3, the value of Suited, and it has no excluded part.
            var rule = new UnityTargetedConditionRule<Kit>(null, Kit.Gloves | Kit.Goggles);

            // Both parts resolve true, yet the snapshot has no resolver for Suited, so the
            // combined value reads false and the rule fails.
            Assert.False(builder.BuildSnapshot().IsTrue(Kit.Suited));
            Assert.False(FlaggedConditionRuleEvaluator.Evaluate(rule, builder.BuildSnapshot()));
            builder.Register(Kit.Suited, () => true);
            Assert.True(FlaggedConditionRuleEvaluator.Evaluate(rule, builder.BuildSnapshot()));
            // An empty mask asks nothing and excludes nothing.
            Assert.True(FlaggedConditionRuleEvaluator.Evaluate(new UnityTargetedConditionRule<Kit>(null, Kit.None), new ConditionStateBuilder<Kit>().BuildSnapshot()));
            // Registering a null resolver throws instead of being stored.
            Assert.Throws<ArgumentNullException>(() => builder.Register(Kit.Gloves, null));
        }
    }
}
