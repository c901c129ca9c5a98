using UnityEngine;
using Xunit;

namespace Program.Tests.DInteraction
{
    // Job: a die rolled on the table reports the face that ends up on top (PhysicsDiceRoller).
    public class GamesTests : EngineRun
    {
        static PhysicsDiceRoller Die()
        {
            var die = new GameObject("Die");
            var faces = new PhysicsDiceRoller.Face[6];
            var ups = new[] { Vector3.up, Vector3.down, Vector3.right, Vector3.left, Vector3.forward, Vector3.back };
            var values = new[] { 1, 6, 3, 4, 2, 5 };
            for (int i = 0; i < 6; i++)
            {
                var marker = new GameObject("Face " + values[i]);
                marker.transform.SetParent(die.transform, false);
                marker.transform.localRotation = Quaternion.FromToRotation(Vector3.up, ups[i]);
                faces[i] = new PhysicsDiceRoller.Face { marker = marker.transform, value = values[i] };
            }
            return die.AddComponent<PhysicsDiceRoller>().With("faces", faces);
        }

        [Fact]
        public void TheFaceOnTopIsReportedOnceTheDieHasSettled()
        {
            var die = Die();
            int settled = 0, settledValue = 0;
            die.OnDieSettled.AddListener(v => { settled++; settledValue = v; });

            for (int i = 0; i < 10; i++)
            {
                die.transform.rotation = Quaternion.Euler(i * 37f, i * 53f, 0f);
                EngineLoop.Run(1);
                Assert.Equal(0, die.CurrentResult);
            }

            die.transform.rotation = Quaternion.Euler(0f, 0f, 90f);
            EngineLoop.Run(60);

            Assert.True(die.IsSettled);
            Assert.Equal(3, die.CurrentResult);
            Assert.Equal(1, settled);
            Assert.Equal(3, settledValue);
        }
    }
}
