/*
 * Checks the warehouse robots: a box that moves from hand to pallet, then to the cobot's gripper,
 * then to the shelf; an AGVAI cart that pulls over while broken, halts for a person and goes back
 * to work once its breadboard is complete; a cart that waits for a free pooled pallet before
 * taking it to the paletizer; and a forklift whose wheel pose is recorded and restored. Contacts
 * arrive as OnTriggerEnter messages and time passes through EngineLoop frames. Components whose
 * fields must be set before they wake are added to inactive objects and switched on afterwards.
 */
using Autohand;
using UnityEngine.AI;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Program.Tests.F2Trades
{
    // Job: the cobot cell: the student sets a box on the pallet, the cobot's gripper takes it to the shelf;
    // the automated cart that pulls over when broken, halts for a person and resumes once its board is fixed.
    public class WarehouseTests : EngineRun
    {
        [Fact]
        public void BoxSetOnThePalletStartsTheCobotWhichCarriesItToTheShelfAndStops()
        {
            var cobot = Scene.Object("Cobot");
            cobot.AddComponent<Animator>();
            var arm = cobot.AddComponent<Cobot>();

            var pallet = Scene.Make<BoxCollider>("palet");
            var spot = Scene.Object("Box spot");
            // The box spot is a child of the pallet, and the box is expected to land on this
            // spot's world position.
            spot.transform.SetParent(pallet.transform);
            spot.transform.position = new Vector3(1, 0.2f, 0);
            var gripper = Scene.Make<BoxCollider>("GrabBox", cobot.transform);
            var shelf = Scene.Make<BoxCollider>("raf");
            var shelfSpot = Scene.Object("Shelf spot");
            shelfSpot.transform.position = new Vector3(-2, 1.1f, 0.5f);

            var box = Scene.Object("Box");
            box.AddComponent<Rigidbody>();
            var boxCollider = box.AddComponent<BoxCollider>();
            box.AddComponent<Grabbable>();
            // rafPos is the shelf spot where the box ends up.
            var cell = box.AddComponent<CobotBox>().Set("rafPos", shelfSpot.transform);
            cell.onPalet = new UnityEvent();
            cell.onRaf = new UnityEvent();
            // Reaching the pallet starts the cobot and reaching the shelf stops it, both through
            // the box's events.
            cell.onPalet.AddListener(arm.StartAnimation);
            cell.onRaf.AddListener(arm.StopAnimation);
            EngineLoop.Run(1);

            var hand = Scene.Make<Hand>("Hand");
            hand.TryGrab(box.GetComponent<Grabbable>());
            // The box is held and tilted so the pallet contact has a grip and a rotation to undo.
            box.transform.rotation = Quaternion.Euler(0, 40, 10);
            // Reaching the pallet takes the box out of the hand, snaps it to the spot with no
            // rotation and sets the cobot's Start flag.
            box.SendMessage("OnTriggerEnter", pallet);
            Assert.False(box.GetComponent<Grabbable>().IsHeld());
            Assert.Equal(spot.transform.position, box.transform.position);
            Assert.Equal(Quaternion.identity, box.transform.rotation);
            Assert.True(cobot.GetComponent<Animator>().GetBool("Start"));

            // The gripper takes the box as a child and turns off its gravity so it rides along.
            box.SendMessage("OnTriggerEnter", gripper);
            Assert.Same(gripper.transform, box.transform.parent);
            Assert.False(box.GetComponent<Rigidbody>().useGravity);

            // At the shelf the box is unparented, moved to the shelf spot, made kinematic with its
            // collider off, and the cobot stops.
            box.SendMessage("OnTriggerEnter", shelf);
            Assert.Null(box.transform.parent);
            Assert.Equal(shelfSpot.transform.position, box.transform.position);
            Assert.True(box.GetComponent<Rigidbody>().isKinematic);
            Assert.False(boxCollider.enabled);
            Assert.False(cobot.GetComponent<Animator>().GetBool("Start"));
        }
            [Fact]
        public void BrokenCartPullsOverHaltsForAPersonAndGoesBackToWorkOnlyOnceItsBoardIsFixed()
        {
            var cart = Scene.Object("AGV");
            var agent = cart.AddComponent<NavMeshAgent>();
            var brain = Scene.Object("AGV brain", false);
            brain.transform.SetParent(cart.transform);
            var hum = brain.AddComponent<AudioSource>();
            hum.clip = AudioClip.Create("Motor hum", 44100, 1, 44100, false);
            hum.loop = true;
            var agv = brain.AddComponent<AGVAI>();
            var board = Scene.Make<Breadboard>("AGV board");
            var home = new GameObject("Idle spot").transform;
            home.position = new Vector3(-5f, 0, 0);
            agv.Set("stopPos", new Vector3(0, 0, 10f)).Set("AGVBreadboard", board);
            agv.idlePos = home;
            agv.myPaletizers = new IndustrialRobotPaletizer[0];
            // The cart starts in the Broken state with its motor hum looping.
            agv.currentState = AGVAI.AGVState.Broken;
            brain.SetActive(true);
            hum.Play();

            // 200 frames, about 3.3 seconds at 60 frames per second, bring the cart to within 1.01
            // of its stop position, where the hum stops.
            EngineLoop.Run(200);
            Assert.True(Vector3.Distance(cart.transform.position, new Vector3(0, 0, 10f)) <= 1.01f);
            Assert.False(hum.isPlaying);

            // A person halts the agent; ResumeMovement with an incomplete board leaves the cart
            // Broken.
            agv.DetectHuman();
            Assert.True(agent.isStopped);
            agv.ResumeMovement();                       // the board is still broken
            Assert.Equal(AGVAI.AGVState.Broken, agv.currentState);

            agv.DetectHuman();
            agv.DetectHuman();                          // a repeat sighting keeps the state it halted in
            // With the board complete, resuming puts the cart in Idle, moving again, with the hum
            // back two frames later and the idle spot as its destination.
            board.isComplete = true;
            agv.ResumeMovement();
            Assert.Equal(AGVAI.AGVState.Idle, agv.currentState);
            Assert.False(agent.isStopped);
            EngineLoop.Run(2);
            Assert.True(hum.isPlaying);
            Assert.Equal(home.position, agent.destination);
        }

        [Fact]
        public void CartWaitsAtThePalletBoxWhileThePoolIsEmptyThenBringsTheFreedPalletToThePaletizer()
        {
            var cart = Scene.Object("AGV");
            cart.AddComponent<NavMeshAgent>();
            var brain = Scene.Object("AGV brain", false);
            brain.transform.SetParent(cart.transform);
            brain.AddComponent<AudioSource>();
            var agv = brain.AddComponent<AGVAI>();
            var paletizer = Scene.Object("Paletizer", false);
            paletizer.AddComponent<Animator>();
            var station = paletizer.AddComponent<IndustrialRobotPaletizer>();
            // The paletizer uses its own transform, at (10, 0, 0), both to hold its pallet and as
            // the drop-off point.
            station.myPaletPos = station.myDropOffPoint = paletizer.transform;
            paletizer.transform.position = new Vector3(10f, 0, 0);
            var box = Scene.Object("Pallet box");
            box.transform.position = new Vector3(0, 0, 10f);
            var prefab = Scene.Object("Pallet", false);
            prefab.AddComponent<IndustrialPalet>();
            var pool = Scene.Make<RoboticsObjPool>("Pallet pool");
            pool.objectToPool = prefab;
            // A pool of one means the cart can only get a pallet while that single object is
            // inactive.
            pool.amountToPool = 1;
            agv.Set("myPaletBox", box).Set("palletObjPool", pool).Set("playerDetection", Scene.Make<AGVPlayerDetection>("Detection"));
            agv.paletPos = brain.transform;
            agv.idlePos = cart.transform;
            agv.myPaletizers = new[] { station };
            agv.currentState = AGVAI.AGVState.Idle;
            paletizer.SetActive(true);
            // One frame with the cart still inactive lets the pool fill before the cart starts
            // looking for pallets.
            EngineLoop.Run(1);
            var pallet = pool.pooledObjects[0];
            pallet.SetActive(true);                     // the only pallet is still in use elsewhere
            brain.SetActive(true);

            // Five seconds later the cart is still in GetNewPalet because the pool has no inactive
            // pallet.
            EngineLoop.Run(300);
            Assert.Equal(AGVAI.AGVState.GetNewPalet, agv.currentState);
            pallet.SetActive(false);                    // dropped off, back in the pool
            EngineLoop.Run(300);
            // Once freed, the same pallet is brought to the paletizer and the cart returns to
            // Idle.
            Assert.Same(pallet.GetComponent<IndustrialPalet>(), station.myPalet);
            Assert.Equal(AGVAI.AGVState.Idle, agv.currentState);
        }

        [Fact]
        public void ForkliftResetPutsTheWheelsBackInThePoseRecorded()
        {
            var truck = Scene.Object("Forklift", false);
            truck.AddComponent<Animator>();
            truck.AddComponent<Rigidbody>();
            var wheels = new Transform[4];
            for (int i = 0; i < wheels.Length; i++)
            {
                wheels[i] = Scene.Make<WheelCollider>("Wheel " + i, truck.transform).transform;
                // Each wheel gets its own pose: wheel 1 sits at (1, 0.3, 1), turned 10 degrees.
                wheels[i].localPosition = new Vector3(i % 2 == 0 ? -1f : 1f, 0.3f, i < 2 ? 1f : -1f);
                wheels[i].localRotation = Quaternion.Euler(0, 10f * i, 0);
            }
            var board = truck.AddComponent<ForkliftMotherboard>();
            // The three animator-driven values are set before the truck wakes.
            board.Vertical = new AnimatorDrivenFloat();
            board.Horizontal = new AnimatorDrivenFloat();
            board.Tilt = new AnimatorDrivenFloat();
            truck.SetActive(true);
            var chronicler = Scene.Make<ForkliftChronicler>("Chronicler").Set("motherboard", board);
            EngineLoop.Run(1);

            chronicler.Record();
            wheels[1].localPosition = new Vector3(4f, 2f, 0);
            wheels[1].localRotation = Quaternion.Euler(90f, 0, 0);
            // After Record, Reset puts the moved wheel back to its recorded position and rotation.
            chronicler.Reset();
            Assert.Equal(new Vector3(1f, 0.3f, 1f), wheels[1].localPosition);
            Assert.True(Quaternion.Angle(Quaternion.Euler(0, 10f, 0), wheels[1].localRotation) < 0.01f);
        }
    }
}
