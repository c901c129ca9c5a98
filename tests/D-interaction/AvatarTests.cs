/*
 * Builds an avatar hierarchy with a hand two levels down and two controller objects, then checks
 * UMAUtils. FindChildWithName must search below direct children and return null for an absent
 * name. Setting up a parent constraint twice must leave one active, locked ParentConstraint whose
 * single source is the newest rig part.
 */
using UnityEngine;
using UnityEngine.Animations;
using Xunit;

namespace Program.Tests.DInteraction
{
    // Job: avatar parts follow the tracked rig through constraints (UMAUtils).
    public class AvatarTests : EngineRun
    {
        [Fact]
        public void AnAvatarPartIsTiedToOneRigPartAtATime()
        {
            var avatar = new GameObject("Avatar");
            var spine = new GameObject("Spine");
            spine.transform.SetParent(avatar.transform, false);
            var hand = new GameObject("hand_R");
            hand.transform.SetParent(spine.transform, false);
            var leftController = new GameObject("Left controller");
            var rightController = new GameObject("Right controller");

            var found = UMAUtils.FindChildWithName(avatar, "hand_R");
            UMAUtils.SetupParentConstraint(found, leftController);
            // The second call must replace the left controller as the source, not add beside it.
            UMAUtils.SetupParentConstraint(found, rightController);

            var constraint = hand.GetComponent<ParentConstraint>();
            Assert.Same(hand, found);
            Assert.Null(UMAUtils.FindChildWithName(avatar, "hand_L"));
            Assert.Equal(1, constraint.sourceCount);
            Assert.Same(rightController.transform, constraint.GetSource(0).sourceTransform);
            Assert.True(constraint.constraintActive);
            Assert.True(constraint.locked);
        }
    }
}
