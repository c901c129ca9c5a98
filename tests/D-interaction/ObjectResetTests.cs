/*
 * Checks that objects left out of place are restored. A SavePoint captures an object's local pose
 * when it is constructed and later puts it back, with a still body and the object active again. A
 * DroppedObjectReset sends its object to its recorded start, or to a set spawn point, once the
 * object touches a collider tagged TeleportGround. Frames run through EngineLoop wherever
 * component start-up has to happen before the object is moved.
 */
using ObjectReset;
using UnityEngine;
using Xunit;

namespace Program.Tests.DInteraction
{
    // Job: dropped objects go back where they started (ObjectReset save points, DroppedObjectReset).
    public class ObjectResetTests : EngineRun
    {
        [Fact]
        public void ASavePointPutsAMovedHiddenObjectBackAtRest()
        {
            var parent = new GameObject("Shelf");
            parent.transform.position = new Vector3(0f, 1f, 0f);
            var box = new GameObject("Box");
            box.transform.SetParent(parent.transform, false);
            box.transform.localPosition = new Vector3(0.5f, 0f, 0f);
            var body = box.AddComponent<Rigidbody>();
            body.isKinematic = true;

            // The save point is taken here, so it holds the local position (0.5, 0, 0) relative to
            // the shelf and an identity rotation; every change after this is a disturbance it must
            // undo.
            var save = new SavePoint(box);
            box.transform.localPosition = new Vector3(3f, -2f, 1f);
            box.transform.localRotation = Quaternion.Euler(0f, 90f, 0f);
            body.linearVelocity = new Vector3(0f, -4f, 0f);
            box.SetActive(false);

            save.ResetToSavePoint();

            Assert.Equal(new Vector3(0.5f, 0f, 0f), box.transform.localPosition);
            Assert.Equal(Quaternion.identity, box.transform.localRotation);
            Assert.Equal(Vector3.zero, body.linearVelocity);
            Assert.True(body.isKinematic);
            Assert.True(box.activeSelf);
        }

        [Fact]
        public void AnObjectThatFallsOnTheTeleportGroundReturnsToItsStartStill()
        {
            var ball = new GameObject("Ball");
            ball.transform.position = new Vector3(1f, 1.2f, 2f);
            var body = ball.AddComponent<Rigidbody>();
            var reset = ball.AddComponent<DroppedObjectReset>();
            reset.makeKinematic = true;
            // One frame lets the component's start-up run while the ball is still at (1, 1.2, 2),
            // and that is the start the ball later returns to.
            EngineLoop.Run(1);

            ball.transform.position = new Vector3(1f, 0f, 2f);
            body.linearVelocity = new Vector3(0f, -3f, 0f);
            var table = new GameObject("Table").AddComponent<BoxCollider>();
            // An untagged collider must not start a reset, so the ball stays at the dropped
            // position.
            ball.SendMessage("OnTriggerEnter", table);
            Assert.Equal(new Vector3(1f, 0f, 2f), ball.transform.position);

            var floor = new GameObject("Floor") { tag = "TeleportGround" }.AddComponent<BoxCollider>();
            ball.SendMessage("OnTriggerEnter", floor);

            Assert.Equal(new Vector3(1f, 1.2f, 2f), ball.transform.position);
            Assert.Equal(Vector3.zero, body.linearVelocity);
            Assert.True(body.isKinematic);
        }

        [Fact]
        public void ADroppedObjectWithASpawnPointGoesThere()
        {
            var spawn = new GameObject("Spawn");
            spawn.transform.SetPositionAndRotation(new Vector3(-2f, 1f, 0f), Quaternion.Euler(0f, 45f, 0f));
            var cup = new GameObject("Cup");
            var body = cup.AddComponent<Rigidbody>();
            cup.AddComponent<DroppedObjectReset>().spawnPoint = spawn.transform;
            EngineLoop.Run(1);

            var floor = new GameObject("Floor") { tag = "TeleportGround" }.AddComponent<BoxCollider>();
            cup.SendMessage("OnTriggerEnter", floor);

            Assert.Equal(spawn.transform.position, cup.transform.position);
            Assert.Equal(spawn.transform.rotation, cup.transform.rotation);
            // makeKinematic is left unset in this test, and the body comes out of the reset still
            // non-kinematic.
            Assert.False(body.isKinematic);
        }
    }
}
