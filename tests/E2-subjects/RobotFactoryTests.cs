/*
 * Builds a robot-factory scene from bare GameObjects in an offline Photon room and drives it step
 * by step through EngineLoop. It checks three flows: a level's robots are spawned, burned and paid
 * out; a vending machine takes bills and releases stock; thrown pieces stick to a bolt and change
 * its value. Almost every object is made inactive, given its fields through the chained With
 * calls, and only then activated, so its start-up code sees a finished setup.
 */
using System.Collections.Generic;
using System.Linq;
using BrabeMex.Misc.Tags;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Program.Tests.E2Subjects
{
    // Job: the robot factory. A level sends its quota of robots, each with an equation, down the
    // belt; robots burned in the furnace are cashed in, and the level's end pays their worth out as
    // dollar bills and stacks.
    public class RobotFactoryTests : EngineRun
    {
        /// <summary>
        /// Pool and Piece pre-increment this, so the first view ID handed out is 101, then 102.
        /// Being static, it keeps counting across this class's tests within one run, so IDs are not
        /// reused.
        /// </summary>
        static int viewId = 100;

        static void JoinRoom()
        {
            // Offline mode lets CreateRoom succeed without a server; the assert fails the test if
            // InRoom is not true within 10 steps.
            PhotonNetwork.OfflineMode = true;
            PhotonNetwork.CreateRoom("E2");
            Assert.True(EngineLoop.RunUntil(() => PhotonNetwork.InRoom, 10));
            new GameObject("Lab Report").AddComponent<LabReport>();
            var telegrams = new GameObject("TelegramSystem");
            telegrams.AddComponent<PhotonView>();
            telegrams.AddComponent<TelegramSystem.Telegram>();
        }

        /// <summary>
        /// Unity delays Awake and OnEnable of components added to an inactive object until it is
        /// activated, which lets callers set fields first; parenting is skipped when parent is
        /// null.
        /// </summary>
        static GameObject Inactive(string name, Transform parent = null)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            if (parent) go.transform.SetParent(parent);
            return go;
        }

        static T Part<T>(GameObject root, string name) where T : Component => Inactive(name, root.transform).AddComponent<T>();

        /// <summary>
        /// Assembles the robot template with physics, the Robot tag, conveyor riding, three
        /// variable slots, the hover screen and its problem display, and a Dissolvable. Only the
        /// children are switched on; the root is returned still inactive.
        /// </summary>
        static GameObject RobotPrefab()
        {
            var go = Inactive("Robot");
            go.AddComponent<PhotonView>();
            go.AddComponent<Rigidbody>();
            go.AddComponent<BoxCollider>();
            go.AddComponent<Tags>().With("tags", new[] { "Robot" });
            go.AddComponent<ConveyorRider>();
            var agent = go.AddComponent<RobotConveyorAgent>();
            var slots = Part<RobotPlacepointManager>(go, "Slots").Wire();
            // One PlacePointNetworked per variable, stored on the manager under a field built from
            // the letter, e.g. xPlacepoint, each with fresh place and remove events.
            foreach (var v in new[] { "x", "y", "z" })
            {
                var point = Part<PlacePointNetworked>(slots.gameObject, v + " slot");
                point.OnPlaceLocal = new UnityEvent();
                point.OnRemoveLocal = new UnityEvent();
                point.gameObject.SetActive(true);
                slots.With(v + "Placepoint", point);
            }
            slots.gameObject.SetActive(true);
            var robot = go.AddComponent<AlgebraRobot>().Wire();
            robot.hoverScreen = Part<HoverScreenFollower>(go, "Screen");
            robot.problemDisplay = Part<RobotProblemDisplay>(robot.hoverScreen.gameObject, "Display").Wire();
            robot.placepointManager = slots;
            robot.With("selfConveyorLogic", agent).With("dissolvable", Part<Dissolvable>(go, "Dissolvable"));
            // The loop reaches only direct children (Slots, Screen, Dissolvable); Display sits
            // under Screen, which is why it is activated on its own below.
            foreach (Transform child in go.transform) child.gameObject.SetActive(true);
            robot.hoverScreen.gameObject.SetActive(true);
            robot.problemDisplay.gameObject.SetActive(true);
            return go;
        }

        /// <summary>
        /// The tags decide the bill's kind: "Dollar" alone is a single bill, "Dollar" with
        /// "Dollar_Stack" a stack, which the vending test credits as 1 and 5.
        /// </summary>
        static GameObject Dollar(string name, params string[] tags)
        {
            var go = Inactive(name);
            go.AddComponent<PhotonView>();
            go.AddComponent<Rigidbody>();
            go.AddComponent<BoxCollider>();
            go.AddComponent<Tags>().With("tags", tags);
            go.AddComponent<Autohand.Grabbable>();
            go.AddComponent<AlgebraDollar>();
            return go;
        }

        static ObjPool Pool(string name, params GameObject[] prefabs)
        {
            // The pool's object takes the next view ID and is activated only after its prefabs and
            // its limit of 20 objects are set.
            var go = Inactive(name + " pool");
            go.AddComponent<PhotonView>().ViewID = ++viewId;
            var pool = go.AddComponent<ObjPool>().With("objName", name).With("maxObjCount", 20);
            // A single prefab fills objPrefab; two or more switch on usesMultiplePrefabs and fill
            // objPrefabs, as the money pool does with a bill and a stack.
            if (prefabs.Length == 1) pool.With("objPrefab", prefabs[0]);
            else pool.With("usesMultiplePrefabs", true).With("objPrefabs", prefabs);
            go.SetActive(true);
            return pool;
        }

        /// <summary>
        /// One Easy level of two robots worth 6 each is loaded; the robots are burned one at a
        /// time, and the objective, belt, terminal page and payout are checked.
        /// </summary>
        [Fact]
        public void BurnedRobotsOfALevelArePaidOutAtItsEnd()
        {
            JoinRoom();
            var module = Inactive("Module");
            module.AddComponent<VXRLModuleCompletion>().objectiveNames = new[] { "Level 1", "Level 2", "Level 3", "Level 4", "Level 5" };
            module.SetActive(true);

            var generator = new GameObject("Generator").AddComponent<AlgebraProblemGenerator>().With("useDeterministicSeed", true);
            var robotPrefab = RobotPrefab();
            var robots = Pool("Robot", robotPrefab);
            var belt = Inactive("Belt").AddComponent<ConveyorBeltPhysics>().Wire();
            belt.gameObject.SetActive(true);
            var corralGo = Inactive("Corral");
            var corral = corralGo.AddComponent<DisplayCorral>().With("displaySlots", new[] { new GameObject("Parking 1").transform, new GameObject("Parking 2").transform });
            corralGo.SetActive(true);
            var spawnPoint = new GameObject("Spawn point").transform;
            spawnPoint.position = new Vector3(0f, 1f, -4f);
            var spawnerGo = Inactive("Spawner");
            var spawner = spawnerGo.AddComponent<RobotSpawner>().Wire()
                .With("robotPrefab", robotPrefab)
                .With("corral", corral).With("objectPool", robots).With("spawnPoint", spawnPoint)
                .With("conveyorBelt", belt).With("algebraProblemGenerator", generator);
            spawnerGo.SetActive(true);

            var terminalGo = Inactive("Terminal");
            var terminal = terminalGo.AddComponent<RetroTerminalPager>().Wire()
                .With("leftPanelHover", Part<HoverScreenFollower>(terminalGo, "Left panel"))
                .With("rightPanelHover", Part<HoverScreenFollower>(terminalGo, "Right panel"))
                .With("animBus", terminalGo.AddComponent<DisplayAnimBus>())
                .With("skipOrProceedArrows", new GameObject[0])
                .With("pages", Enumerable.Range(0, 5).Select(i => new TerminalPage { translationKey = "page_" + i }).ToList());
            // Index 3 of the five pages is the level-one end page; the terminal is expected to
            // turn to it when the level completes.
            terminal.indexOfLevelOneEndPage = 3;
            terminalGo.SetActive(true);

            // The only level: robotsToSpawnTotal 2 drives the two-robot wait and the completion on
            // the second burn, conveyorBeltSpeed 0.9 the belt check, and dollarWorthOfEachRobot 6
            // the payout.
            var levels = new GameObject("Levels").AddComponent<LevelDatabase>().With("levels", new List<LevelConfig>
            {
                new LevelConfig { mathDifficulty = AlgebraProblemGenerator.DifficultyLevel.Easy, robotsToSpawnTotal = 2, dollarWorthOfEachRobot = 6, spawnInterval = 1f, maxActiveRobots = 3, conveyorBeltSpeed = 0.9f }
            });
            var regulatorGo = Inactive("Level regulator");
            var regulator = regulatorGo.AddComponent<LevelRegulator>()
                .With("db", levels).With("spawner", spawner).With("generator", generator).With("pool", robots)
                .With("conveyorBelt", belt).With("terminal", terminal);
            regulatorGo.SetActive(true);

            var moneyPool = Pool("Money", Dollar("Dollar", "Dollar"), Dollar("Dollar Stack", "Dollar", "Dollar_Stack"));
            var payoutGo = Inactive("Payout");
            var payout = payoutGo.AddComponent<DollarSpawner>().Wire().With("objectPool", moneyPool).With("wallColliders", new Collider[0]);
            payoutGo.SetActive(true);
            var furnaceGo = Inactive("Furnace");
            // The test calls this trigger's OnTriggerEnterEvent itself with a robot's collider,
            // instead of moving the robot into the furnace.
            var burn = new GameObject("Burn trigger").AddComponent<TriggerDelegateObject>();
            furnaceGo.AddComponent<AlgebraFurnace>().Wire()
                .With("levelRegulator", regulator).With("burnTrigger", burn).With("dollarSpawner", payout);
            furnaceGo.SetActive(true);
            EngineLoop.Run(2);

            regulator.LoadFirstLevel();
            Assert.True(belt.isOn);
            Assert.Equal(0.9f, belt.BaseBeltSpeed, 3);
            // Waits up to 300 steps for both robots to be active; the further 120 steps come
            // before each display's text is compared with its robot's problem.
            Assert.True(EngineLoop.RunUntil(() => robots.ActiveCount == 2, 300));
            EngineLoop.Run(120);
            var spawned = Object.FindObjectsByType<AlgebraRobot>(FindObjectsSortMode.None);
            Assert.Equal(2, spawned.Length);
            foreach (var robot in spawned)
            {
                Assert.Equal(robot.Problem.ProblemText, robot.problemDisplay.CurrentText);
                Assert.Contains(" = ", robot.Problem.ProblemText);
            }

            // Burning the first of two robots deactivates it but leaves the objective open.
            burn.OnTriggerEnterEvent(spawned[0].GetComponent<Collider>());
            EngineLoop.Run(1);
            Assert.False(spawned[0].gameObject.activeSelf);
            Assert.False(VXRLModuleCompletion.GetObjectives()[0].IsComplete);

            // The second burn reaches the total of 2: the objective completes, the belt stops and
            // the terminal moves to page 3.
            burn.OnTriggerEnterEvent(spawned[1].GetComponent<Collider>());
            EngineLoop.Run(1);
            Assert.True(VXRLModuleCompletion.GetObjectives()[0].IsComplete);
            Assert.False(belt.isOn);
            Assert.Equal(3, terminal.CurrentPageIndex);

            // 2 robots at $6: two stacks of five and two single bills.
            EngineLoop.Run(60 * 5);
            var paid = Object.FindObjectsByType<AlgebraDollar>(FindObjectsSortMode.None).Where(d => d.gameObject.activeSelf).ToArray();
            // A stack is recognised by a name starting with "Dollar Stack", which a single bill's
            // name does not.
            Assert.Equal(2, paid.Count(d => d.name.StartsWith("Dollar Stack")));
            Assert.Equal(4, paid.Length);
        }
        // The vending machine: bills credit once their animation ends, a selection costing more than
        // the credit is refused, a paid one releases its item, and an emptied slot sells nothing.
        [Fact]
        public void VendingMachineSellsOnlyWhatIsPaidForAndInStock()
        {
            JoinRoom();
            var machineGo = Inactive("Vending machine");
            // Two slots priced 3 and 4; each starts marked empty and is expected to hold a
            // kinematic, ungrabbable item after start-up.
            var slots = new FactoryVendingSlot[2];
            for (int i = 0; i < slots.Length; i++)
            {
                var item = Inactive("Snack " + i);
                item.AddComponent<PhotonView>();
                item.AddComponent<Rigidbody>();
                item.AddComponent<Autohand.Grabbable>();
                slots[i] = Part<FactoryVendingSlot>(machineGo, "Slot " + i).Wire();
                slots[i].itemPrefab = item;
                slots[i].itemSpawnTransform = slots[i].transform;
                slots[i].cost = 3 + i;
                slots[i].isEmpty = true;
                slots[i].translationKey = "snack_" + i;
                slots[i].gameObject.SetActive(true);
            }
            var moneySlot = new GameObject("Money slot").AddComponent<TriggerDelegateObject>();
            var machine = machineGo.AddComponent<FactoryVendingMachine>()
                .With("slots", slots).With("moneyInsertTrigger", moneySlot)
                .With("levelRegulator", Inactive("Level regulator").AddComponent<LevelRegulator>()).Wire();
            machineGo.SetActive(true);
            EngineLoop.Run(3);
            // After three steps slot 0's item is kinematic and its Grabbable allows no hand, so it
            // can't be taken before purchase.
            var snack = slots[0].itemRb;
            Assert.True(snack.isKinematic);
            Assert.Equal(Autohand.HandType.none, snack.GetComponent<Autohand.Grabbable>().handType);

            void Press(params string[] keys) { foreach (var k in keys) machine.HandleButtonPress(k); }
            // Activates a fresh bill and pushes its collider through the money trigger; a taken
            // bill shows as deactivated.
            GameObject Insert(string name, params string[] tags)
            {
                var bill = Dollar(name, tags);
                bill.SetActive(true);
                moneySlot.OnTriggerEnterEvent(bill.GetComponent<Collider>());
                return bill;
            }
            var insufficient = machineGo.transform.Find("insufficientText").gameObject;
            var cost = machineGo.transform.Find("costSelectionText").GetComponent<TMPro.TMP_Text>();

            // Choosing A1 with no credit shows the insufficient text and slot 0's price "$ 3".
            Press("A", "1");
            Assert.True(insufficient.activeSelf);
            Assert.Equal("$ 3", cost.text);

            // The first bill is taken and hidden; a stack pushed in before its 125 steps are over
            // is refused and stays active. Credit reads 0 until then and 1 after; the later stack
            // adds 5, making 6.
            Assert.False(Insert("Bill", "Dollar").activeSelf);
            Assert.True(Insert("Too soon", "Dollar", "Dollar_Stack").activeSelf);
            Assert.Equal(0, machine.amountOfDollarsInserted);
            EngineLoop.Run(125);
            Assert.Equal(1, machine.amountOfDollarsInserted);
            Insert("Stack", "Dollar", "Dollar_Stack");
            EngineLoop.Run(125);
            Assert.Equal(6, machine.amountOfDollarsInserted);

            // With 6 credited the item costing 3 is bought: credit falls to 3, and 60 steps later
            // the snack is dynamic, grabbable by both hands, and its slot is empty.
            Press("B", "A", "1");
            Assert.Equal(3, machine.amountOfDollarsInserted);
            EngineLoop.Run(60);
            Assert.False(snack.isKinematic);
            Assert.Equal(Autohand.HandType.both, snack.GetComponent<Autohand.Grabbable>().handType);
            Assert.True(slots[0].isEmpty);

            // Buying from the emptied slot charges nothing, and a lone "2" neither charges nor
            // frees slot 1's item.
            Press("B", "A", "1");
            EngineLoop.Run(60);
            Assert.Equal(3, machine.amountOfDollarsInserted);
            Press("2");
            Assert.Equal(3, machine.amountOfDollarsInserted);
            Assert.True(slots[1].itemRb.isKinematic);
        }

        /// <summary>
        /// Sticky pieces are the thrown ones, and ActivateSticky is called only after activation;
        /// the non-sticky target gets a FactoryPieceStickable bound to its Rigidbody and a fresh
        /// OnStick event.
        /// </summary>
        static AlgebraPiece Piece(string name, AlgebraPieceType type, int capability, bool sticky)
        {
            var go = Inactive(name);
            go.AddComponent<PhotonView>().ViewID = ++viewId;
            go.AddComponent<Rigidbody>();
            go.AddComponent<BoxCollider>();
            go.AddComponent<Autohand.Grabbable>();
            var piece = go.AddComponent<AlgebraPiece>().With("baseCapability", capability).With("negativeMaterial", new Material((Shader)null));
            piece.pieceType = type;
            if (sticky) go.AddComponent<FactoryPieceSticky>();
            else go.AddComponent<FactoryPieceStickable>().With("body", go.GetComponent<Rigidbody>()).Wire().OnStick = new UnityEvent();
            go.SetActive(true);
            if (sticky) piece.ActivateSticky();
            return piece;
        }

        // Combining pieces: a live piece thrown hard enough at another sticks to it and adds its
        // value; two non-negative pieces at most, while a negative piece flips the sign.
        [Fact]
        public void ThrownPiecesCombineUpToTwoAndANegativeFlipsTheSign()
        {
            var hands = Inactive("Local player");
            Autohand.Hand NewHand(string name) => new GameObject(name).AddComponent<Autohand.Hand>();
            var player = hands.AddComponent<LocalPlayerManager>()
                .With("watchParent", new GameObject("Watch").transform)
                .With("watchSelectionIndicator", new GameObject("Watch indicator").transform)
                .With("teleportSource", Inactive("Teleport source").AddComponent<VXRLTeleportSource>());
            player.RightHand = new VXRLHand(NewHand("Right"));
            player.LeftHand = new VXRLHand(NewHand("Left"));
            hands.SetActive(true);

            // The bolt is the target with capability 1; counting OnStick calls shows which throws
            // actually stuck.
            var bolt = Piece("Bolt", AlgebraPieceType.Bolt, 1, false);
            int sticks = 0;
            bolt.stickable.OnStick.AddListener(() => sticks++);
            // Sends a made-up Collision to the thrown piece, with the bolt as the other collider,
            // the speed along z as relative velocity and one contact at the bolt's position.
            void Throw(AlgebraPiece piece, float speed) => piece.gameObject.SendMessage("OnCollisionEnter", new Collision
            {
                collider = bolt.GetComponent<Collider>(),
                relativeVelocity = new Vector3(0f, 0f, speed),
                contacts = new[] { new ContactPoint { point = bolt.transform.position, normal = Vector3.forward } }
            });

            var gear = Piece("Gear", AlgebraPieceType.Gear, 2, true);
            // At 0.5 nothing sticks and the bolt keeps 1; at 3 the gear's 2 is added, 1 + 2 = 3,
            // and the gear becomes a kinematic child of the bolt.
            Throw(gear, 0.5f);
            Assert.Equal(1, bolt.Capability);
            Throw(gear, 3f);
            Assert.Equal(3, bolt.Capability);
            Assert.Same(bolt.transform, gear.transform.parent);
            Assert.True(gear.GetComponent<Rigidbody>().isKinematic);
            Assert.Equal("algebra_factory_upgrade_drive_stud", bolt.LatestTranslationKey);
            EngineLoop.Run(2);
            Assert.Null(gear.GetComponent<FactoryPieceSticky>());

            // A third non-negative piece is turned away: the hammer's 4 is not added and the bolt
            // stays at 3.
            Throw(Piece("Hammer", AlgebraPieceType.Hammer, 4, true), 3f);
            Assert.Equal(3, bolt.Capability);

            // The negative piece still sticks and turns 3 into -3; OnStick fired only for the gear
            // and this piece, hence 2.
            Throw(Piece("Minus", AlgebraPieceType.Negative, 0, true), 3f);
            Assert.Equal(-3, bolt.Capability);
            Assert.True(bolt.LatestPieceInverted);
            Assert.Equal(2, sticks);
        }
    }
}
