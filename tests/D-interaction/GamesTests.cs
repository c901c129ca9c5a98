/*
 * Tests four table games, each built from bare components. Die lays out six face markers for the
 * roller to read. Room starts an offline Photon room with the telegram system. TaggedBody makes a
 * tagged rigid body that is hit through a child collider. The hoop and the chess pieces are built
 * inactive, given fixed view IDs and fields, then activated. The tests wait a frame or two for
 * them to wake before acting.
 */
using BrabeMex.Misc.Tags;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Events;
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
            // Opposite faces sum to 7: up 1 and down 6, right 3 and left 4, forward 2 and back 5.
            var values = new[] { 1, 6, 3, 4, 2, 5 };
            for (int i = 0; i < 6; i++)
            {
                var marker = new GameObject("Face " + values[i]);
                marker.transform.SetParent(die.transform, false);
                // Each marker's local up is turned onto its face's direction, so whichever marker
                // points up names the top face.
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
                // A new rotation every frame keeps the die moving, so no result may be reported
                // yet and CurrentResult stays 0.
                die.transform.rotation = Quaternion.Euler(i * 37f, i * 53f, 0f);
                EngineLoop.Run(1);
                Assert.Equal(0, die.CurrentResult);
            }

            // Euler(0, 0, 90) turns local right (1, 0, 0) onto world up, so the marker for 3 ends
            // on top.
            die.transform.rotation = Quaternion.Euler(0f, 0f, 90f);
            // Sixty unchanged frames let the die settle; the settle event must fire exactly once,
            // carrying 3.
            EngineLoop.Run(60);

            Assert.True(die.IsSettled);
            Assert.Equal(3, die.CurrentResult);
            Assert.Equal(1, settled);
            Assert.Equal(3, settledValue);
        }
        // This player's room, with the telegram system that the networked games send through.
        static void Room()
        {
            // Offline mode lets CreateRoom succeed without a server; up to 10 frames are allowed
            // for InRoom.
            PhotonNetwork.OfflineMode = true;
            PhotonNetwork.CreateRoom("D");
            Assert.True(EngineLoop.RunUntil(() => PhotonNetwork.InRoom, 10));
            var telegrams = new GameObject("TelegramSystem");
            // View ID 701 stays apart from the hoop's 702–704 and the chess set's 710–712.
            telegrams.AddComponent<PhotonView>().ViewID = 701;
            telegrams.AddComponent<TelegramSystem.Telegram>();
        }

        // A body carrying these multi-tags, hit through a collider on a child (as a hand's finger is).
        static Collider TaggedBody(string name, params string[] tags)
        {
            var go = new GameObject(name);
            // Kept inactive while the tags are set, so Tags wakes with them.
            go.SetActive(false);
            go.AddComponent<Rigidbody>();
            go.AddComponent<Tags>().With("tags", tags);
            go.SetActive(true);
            var part = new GameObject(name + " collider");
            part.transform.SetParent(go.transform, false);
            // The collider sits on a child, so its attachedRigidbody is the tagged parent; Ball
            // uses that to put the PhotonView on the body.
            return part.AddComponent<SphereCollider>();
        }

        // Job: whack-a-mole (WhackAMoleHandler): a hand hitting the mole counts, a ball does not.
        [Fact]
        public void AHandHittingTheMoleCountsAndABallDoesNot()
        {
            int whacked = 0;
            var onWhack = new UnityEvent();
            onWhack.AddListener(() => whacked++);
            var mole = new GameObject("Mole").AddComponent<WhackAMoleHandler>().With("OnCollideWithMole", onWhack);

            // The tag is on the body, not on the collider's object, so the handler has to look
            // through to the body; "Ball" must not count and "hand" must.
            mole.SendMessage("OnCollisionEnter", new Collision { collider = TaggedBody("Ball", "Ball") });
            Assert.Equal(0, whacked);
            mole.SendMessage("OnCollisionEnter", new Collision { collider = TaggedBody("Right hand", "hand") });
            Assert.Equal(1, whacked);
        }

        // Job: basketball (BasketballHoop): a ball this player owns going through the rim sets the confetti off for
        // everyone; a ball another player owns is left to its owner to report.
        [Fact]
        public void ABallThroughTheRimSetsOffTheConfettiOnceByItsOwner()
        {
            Room();
            var hoopGo = new GameObject("Hoop");
            hoopGo.SetActive(false);
            hoopGo.AddComponent<PhotonView>().ViewID = 702;
            var rim = new GameObject("Rim").AddComponent<TriggerDelegateObject>();
            var confettiGo = new GameObject("Confetti");
            confettiGo.SetActive(false);
            var confetti = confettiGo.AddComponent<ParticleSystem>();
            var main = confetti.main;
            // With playOnAwake off, isPlaying can only turn true because of the rim.
            main.playOnAwake = false;
            confettiGo.SetActive(true);
            hoopGo.AddComponent<BasketballHoop>().With("trigger", rim).With("confettiParticle", confetti);
            hoopGo.SetActive(true);
            Collider Ball(int viewId, int owner)
            {
                var ball = TaggedBody("Ball", "Ball");
                var view = ball.attachedRigidbody.gameObject.AddComponent<PhotonView>();
                view.ViewID = viewId;
                view.TransferOwnership(owner);
                return ball;
            }
            EngineLoop.Run(1);

            // This ball belongs to actor 2, not the local player, so this player sets nothing off.
            rim.SendMessage("OnTriggerEnter", Ball(703, 2));
            EngineLoop.Run(1);
            Assert.False(confetti.isPlaying);
            // The same rim hit by a ball the local player owns does start the confetti.
            rim.SendMessage("OnTriggerEnter", Ball(704, PhotonNetwork.LocalPlayer.ActorNumber));
            EngineLoop.Run(1);
            Assert.True(confetti.isPlaying);
        }
        // Job: resetting the chess board (ChessResetter): every piece goes back to its start, kinematic as it began,
        // and a hand holding one lets go.
        [Fact]
        public void ResettingTheBoardPutsEveryPieceBackAndFreesTheHand()
        {
            Room();
            GrabbableNetworkController Piece(string name, Vector3 at, int viewId)
            {
                var go = new GameObject(name);
                go.SetActive(false);
                go.transform.position = at;
                go.AddComponent<PhotonView>().ViewID = viewId;
                // Every piece starts kinematic, and the reset must bring that back.
                go.AddComponent<Rigidbody>().isKinematic = true;
                go.AddComponent<Autohand.Grabbable>();
                var piece = go.AddComponent<GrabbableNetworkController>();
                go.SetActive(true);
                return piece;
            }
            var king = Piece("King", new Vector3(0.1f, 1f, 0f), 711);
            var queen = Piece("Queen", new Vector3(0.2f, 1f, 0f), 712);
            var board = new GameObject("Board");
            board.SetActive(false);
            board.AddComponent<PhotonView>().ViewID = 710;
            var resetter = board.AddComponent<ChessResetter>().With("chessPieces", new[] { king, queen });
            board.SetActive(true);
            var hand = new GameObject("Hand").AddComponent<Autohand.Hand>();
            // Two frames let the pieces and the board wake before anything moves, so the start
            // positions are the ones the reset returns to.
            EngineLoop.Run(2);
            hand.TryGrab(queen.GetGrabbable);
            EngineLoop.Run(2);
            // Grabbing made the queen non-kinematic, so restoring the kinematic state shows in the
            // check after the reset.
            Assert.False(queen.GetComponent<Rigidbody>().isKinematic);
            queen.transform.position = new Vector3(1f, 1.5f, 0.5f);
            king.transform.position = new Vector3(-2f, 0f, 3f);

            resetter.ResetGame();
            EngineLoop.Run(2);

            // The reset frees the hand, puts both moved pieces back exactly at their start
            // positions and makes the held one kinematic again.
            Assert.False(hand.IsHolding());
            Assert.Equal(new Vector3(0.1f, 1f, 0f), king.transform.position);
            Assert.Equal(new Vector3(0.2f, 1f, 0f), queen.transform.position);
            Assert.True(queen.GetComponent<Rigidbody>().isKinematic);
        }
    }
}
