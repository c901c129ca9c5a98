/*
 * Checks two avatar helpers by building small scene graphs in code and asserting on the result.
 * The first is a child search through nested transforms, together with a parent constraint that
 * ties one avatar bone to a controller. The second is a hair pose table that one component writes
 * to a JSON file under the persistent data path and a second component reads back and applies.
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
            // The hand sits two levels below the avatar root, so finding it shows that the search
            // goes past direct children.
            spine.transform.SetParent(avatar.transform, false);
            var hand = new GameObject("hand_R");
            hand.transform.SetParent(spine.transform, false);
            var leftController = new GameObject("Left controller");
            var rightController = new GameObject("Right controller");

            var found = UMAUtils.FindChildWithName(avatar, "hand_R");
            UMAUtils.SetupParentConstraint(found, leftController);
            // Constraining the same bone a second time must replace the first source, not add to
            // it. The asserts below expect one source, the right controller, with the constraint
            // active and locked.
            UMAUtils.SetupParentConstraint(found, rightController);

            var constraint = hand.GetComponent<ParentConstraint>();
            Assert.Same(hand, found);
            Assert.Null(UMAUtils.FindChildWithName(avatar, "hand_L"));
            Assert.Equal(1, constraint.sourceCount);
            Assert.Same(rightController.transform, constraint.GetSource(0).sourceTransform);
            Assert.True(constraint.constraintActive);
            Assert.True(constraint.locked);
        }

        // Job: the hair's pose per hairstyle and race (HairPositionCorrection): a table saved to a file loads back.
        [Fact]
        public void HairOffsetsSavedToAFileLoadBack()
        {
            var hair = new GameObject("Hair").transform;
            hair.localPosition = new Vector3(-0.04f, 0.01f, 0f);
            hair.localScale = new Vector3(1.2f, 1f, 1f);
            string file = System.IO.Path.Combine(Application.persistentDataPath, "hair.json");
            var saver = new GameObject("Saver").AddComponent<HairPositionCorrection>()
                .With("hair", hair).With("newHairstyle", "BunHair").With("newRaceName", "AspenHalfBodyFemale").With("fileName", file);
            saver.AddToJSON();

            var loader = new GameObject("Loader").AddComponent<HairPositionCorrection>().With("fileName", file);
            loader.LoadFromJSON();
            // Position and scale are zeroed after loading, so the asserts can only pass if the
            // values came from the file.
            hair.localPosition = Vector3.zero;
            hair.localScale = Vector3.one;
            // SetTransform is a coroutine, so it is started on the loader and given a frame to
            // apply the stored pose.
            loader.StartCoroutine(loader.SetTransform("BunHair", "AspenHalfBodyFemale", hair));
            EngineLoop.Run(1);

            Assert.Equal(new Vector3(-0.04f, 0.01f, 0f), hair.localPosition);
            Assert.Equal(new Vector3(1.2f, 1f, 1f), hair.localScale);
        }
    }
}
