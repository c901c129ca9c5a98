/*
 * Drives the nutrition game through the engine loop. Start builds a cadaver with its manager,
 * timer, energy bar, mouth and rep counter inside an offline Photon room. The nested Game object
 * then feeds food into the mouth and lifts a weight into the rep counter by sending OnTriggerEnter
 * messages, stepping a frame after each. The round tests wait for the timer to stop and then read
 * the completed trial or the clipboard entries. Two more tests work on an energy bar by itself and
 * on a joining player's copy of the host's snack bar.
 */
using System.Linq;
using BrabeMex.Misc.Tags;
using Photon.Pun;
using TMPro;
using UnityEngine;
using Xunit;

namespace Program.Tests.E2Subjects
{
    // Jobs: the nutrition game (feeding the cadaver starts a timed round of lifts; the round's food
    // and reps become a trial) and the cadaver's clipboard stages (each round's entry against the
    // rep target).
    public class NutritionTests : EngineRun
    {
        /// <summary>
        /// Shared counter for PhotonView ids. Each networked object takes ++viewId, so ids start at
        /// 61. Because the field is static, the ids keep rising across every test in this class
        /// instead of restarting.
        /// </summary>
        static int viewId = 60;

        static T Make<T>(string name) where T : Component => new GameObject(name).AddComponent<T>();

        /// <summary>
        /// Leaves the object inactive so that callers can add more components before its first
        /// activation. Callers must call SetActive(true) themselves. The object gets exactly one
        /// tag and a BoxCollider, which is the collider the trigger messages below pass along.
        /// </summary>
        static GameObject Tagged(string name, string tag)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            go.AddComponent<PhotonView>().ViewID = ++viewId;
            go.AddComponent<Tags>().With("tags", new[] { tag });
            go.AddComponent<BoxCollider>();
            return go;
        }

        /// <summary>
        /// Holds references to one cadaver setup built by Start, so that a test can feed, lift and
        /// then read state from the same objects.
        /// </summary>
        class Game
        {
            public NutritionGameManager manager;
            public CadaverMouth mouth;
            public MultiplierTimer timer;
            public RepCounter reps;
            public Trials trials;
            public TextMeshProUGUI repsText;
            public Animator animator;
            public GameObject weight;

            /// <summary>
            /// Builds a food item tagged "food" that carries a FoodSource with the given short-term
            /// energy, plus the parts a Digestable is wired with. The item is activated before it
            /// reaches the mouth.
            /// </summary>
            public FoodSource Feed(string name, float energy)
            {
                var go = Tagged(name, "food");
                go.AddComponent<Autohand.Grabbable>();
                var food = go.AddComponent<FoodSource>();
                food.shortTermEnergyValue = energy;
                go.AddComponent<Digestable>()
                    .With("path", new System.Collections.Generic.List<Transform>())
                    .With("mesh", go.AddComponent<MeshRenderer>())
                    .With("foodParticleSystem", Make<ParticleSystem>(name + " particles"));
                go.SetActive(true);
                // One frame lets the new food's components run their start-up before the mouth's
                // trigger sees it. The frame after the trigger lets the mouth's handling run
                // before the caller asserts.
                EngineLoop.Run(1);
                mouth.gameObject.SendMessage("OnTriggerEnter", go.GetComponent<Collider>());
                EngineLoop.Run(1);
                return food;
            }

            /// <summary>
            /// Each rep is one OnTriggerEnter of the weight's collider on the rep counter, followed
            /// by one frame. Lift(3) therefore delivers three separate entries rather than one
            /// burst.
            /// </summary>
            public void Lift(int times)
            {
                for (int i = 0; i < times; i++)
                {
                    reps.gameObject.SendMessage("OnTriggerEnter", weight.GetComponent<Collider>());
                    EngineLoop.Run(1);
                }
            }
        }

        /// <summary>
        /// The order of steps matters. The room must be joined before any networked object is
        /// activated, and the cadaver stays inactive until every reference is wired, so its
        /// components start with all fields already set.
        /// </summary>
        static Game Start(int repTarget)
        {
            // Offline mode lets CreateRoom finish locally. RunUntil gives it up to 10 frames to
            // report InRoom, and the test fails if it never does.
            PhotonNetwork.OfflineMode = true;
            PhotonNetwork.CreateRoom("E2");
            Assert.True(EngineLoop.RunUntil(() => PhotonNetwork.InRoom, 10));
            new GameObject("Lab Report").AddComponent<LabReport>();
            var telegrams = new GameObject("TelegramSystem");
            telegrams.AddComponent<PhotonView>();
            telegrams.AddComponent<TelegramSystem.Telegram>();

            var g = new Game();
            var cadaver = new GameObject("Cadaver");
            cadaver.SetActive(false);
            g.animator = cadaver.AddComponent<Animator>();
            cadaver.AddComponent<CadaverRoot>()
                .With("weightColliders", new[] { Make<BoxCollider>("Weight collider") })
                .With("liftSound", Make<AudioSource>("Lift sound"));
            var scaler = cadaver.AddComponent<RepScaler>();
            var bar = new GameObject("Energy bar");
            bar.AddComponent<PhotonView>().ViewID = ++viewId;
            // The energy bar and the rep scaler point at each other: the bar holds the scaler, and
            // the scaler gets the bar's transform on the next line.
            var energy = bar.AddComponent<EnergyBar>().With("repScaler", scaler);
            scaler.With("bar", bar.transform);
            g.mouth = Tagged("Mouth", "mouth").AddComponent<CadaverMouth>();
            g.mouth.gameObject.AddComponent<AudioSource>();
            g.mouth.gameObject.SetActive(true);
            var timerGo = new GameObject("Timer");
            timerGo.AddComponent<PhotonView>().ViewID = ++viewId;
            g.timer = timerGo.AddComponent<MultiplierTimer>().With("timerText", Make<TextMeshProUGUI>("Timer text"));
            // A two-second round keeps each test short. The later RunUntil calls allow 200 frames,
            // well over the 120 that two seconds take at 60 frames a second.
            g.timer.TimeRemaining = 2f;
            g.reps = Tagged("Rep counter", "counter").AddComponent<RepCounter>();
            g.reps.gameObject.SetActive(true);
            g.weight = Tagged("Weight", "weight");
            g.weight.SetActive(true);
            g.trials = Make<Trials>("Trials");
            g.repsText = Make<TextMeshProUGUI>("Reps");
            g.manager = cadaver.AddComponent<NutritionGameManager>()
                .With("multiplierTimer", g.timer).With("energyBar", energy).With("totalRepsText", g.repsText)
                .With("mouth", g.mouth).With("trialsSystem", g.trials).With("repCounter", g.reps);
            g.manager.repTarget = repTarget;
            cadaver.SetActive(true);
            // Two frames let the freshly activated cadaver components run their start-up before
            // the first feed.
            EngineLoop.Run(2);
            return g;
        }

        [Fact]
        public void FeedingStartsATimedRoundWhoseFoodAndRepsBecomeATrial()
        {
            var g = Start(20);
            var apple = g.Feed("Apple", 0.25f);

            // A single feed starts the timer, opens attempt 1, sets the animator's "eat" flag and
            // disables the eaten food's collider.
            Assert.True(g.timer.TimerIsRunning);
            Assert.Equal(1, g.manager.currentExperimentAttemptIndex);
            Assert.True(g.animator.GetBool("eat"));
            Assert.False(apple.GetComponent<Collider>().enabled);

            // Eating again mid-round keeps the running timer.
            g.Feed("Bread", 0.5f);
            Assert.Equal(1, g.manager.currentExperimentAttemptIndex);

            g.Lift(3);
            // The reps text shows the running count for the round, here "3" after three lifts.
            Assert.Equal("3", g.repsText.text);
            // Waits for the two-second timer to stop. The extra frame afterwards gives the
            // end-of-round handling time to record the trial before it is read.
            Assert.True(EngineLoop.RunUntil(() => !g.timer.TimerIsRunning, 200));
            EngineLoop.Run(1);

            var trial = Assert.Single(g.trials.completedTrials);
            // Both meals land in one trial, in the order they were eaten, and their energies are
            // summed: 0.25 + 0.5 = 0.75.
            Assert.Equal(new[] { "Apple", "Bread" }, trial.foodsEaten.ConvertAll(f => f.name));
            Assert.Equal(0.75f, trial.energyEaten, 4);
            Assert.Equal(3, trial.reps);
            // Once the round ends, the animator is disabled and the rep counter's object is
            // deactivated.
            Assert.False(g.animator.enabled);
            Assert.False(g.reps.gameObject.activeSelf);
        }

        [Fact]
        public void EachRoundFillsItsOwnClipboardEntryAndTicksItOnlyAtTheRepTarget()
        {
            // A target of 2 lets round one miss it with a single rep and round two meet it with
            // exactly two.
            var g = Start(2);
            var entries = new ClipboardEntry[2];
            var texts = new UnityEngine.UI.Text[2];
            var checks = new GameObject[2];
            var board = new GameObject("Clipboard");
            board.SetActive(false);
            var clipboard = board.AddComponent<CadaverClipboard>();
            // Each entry gets its own text and a checkmark object that starts inactive. The
            // entries start inactive too, and the board stays inactive until entries and manager
            // are set.
            for (int i = 0; i < 2; i++)
            {
                texts[i] = Make<UnityEngine.UI.Text>("Entry text " + i);
                checks[i] = new GameObject("Check " + i);
                checks[i].SetActive(false);
                var entryGo = new GameObject("Entry " + i);
                entryGo.AddComponent<RectTransform>();
                entries[i] = entryGo.AddComponent<ClipboardEntry>()
                    .With("clipboard", clipboard).With("text", texts[i])
                    .With("checkmark", checks[i].AddComponent<UnityEngine.UI.Image>());
                entryGo.SetActive(false);
            }
            clipboard.With("entries", entries).gameManager = g.manager;
            board.SetActive(true);
            EngineLoop.Run(1);

            g.Feed("Apple", 0.1f);
            g.Lift(1);
            Assert.True(EngineLoop.RunUntil(() => !g.timer.TimerIsRunning, 200));
            // ActivateClipboard is called after each round ends. Entry 0 then shows round one's 1
            // rep against the target of 2 and leaves its checkmark off.
            clipboard.ActivateClipboard();
            Assert.True(entries[0].gameObject.activeSelf);
            Assert.Equal("Reps Completed: 1. Rep Target: 2", texts[0].text);
            Assert.False(checks[0].activeSelf);

            g.Feed("Pasta", 0.3f);
            // Starting round two with a feed resets the displayed reps to "0" before any lift.
            Assert.Equal("0", g.repsText.text);
            g.Lift(2);
            Assert.True(EngineLoop.RunUntil(() => !g.timer.TimerIsRunning, 200));
            clipboard.ActivateClipboard();
            // Round two fills entry 1 and leaves entry 0 untouched. Only entry 1 is ticked,
            // because 2 reps reach the target of 2.
            Assert.Equal("Reps Completed: 2. Rep Target: 2", texts[1].text);
            Assert.True(checks[1].activeSelf);
            Assert.False(checks[0].activeSelf);
        }

        [Fact]
        public void TwoMealsWorthMoreThanAFullBarFillItToTheTopAndThenItDrains()
        {
            // Uses a bar by itself, where a y scale of 0 is empty and 1 is full. Two meals of 0.6
            // each total 1.2, which is more than a full bar.
            var bar = Make<EnergyBar>("Energy bar");
            bar.transform.localScale = new Vector3(1, 0, 1);
            var food = Make<FoodSource>("Pasta");
            food.shortTermEnergyValue = 0.6f;
            EngineLoop.Run(1);

            bar.OnIngestion(food);
            // Sixty frames pass between the meals, so the second meal adds to a bar that is
            // already filling.
            EngineLoop.Run(60);
            bar.OnIngestion(food);
            // Each RunUntil allows up to an hour of frames at 60 per second: first for the bar to
            // reach the top, then for it to drain to 0.
            Assert.True(EngineLoop.RunUntil(() => bar.transform.localScale.y >= 1f, 60 * 60));
            Assert.True(EngineLoop.RunUntil(() => bar.transform.localScale.y <= 0f, 60 * 60));

            // A later meal fills and drains in its own 12 seconds each, not stretched by the
            // finished cycle's, so it is gone within half a minute.
            EngineLoop.Run(60);
            bar.OnIngestion(food);
            // Thirty seconds, or 1800 frames, covers a 12-second fill plus a 12-second drain (24
            // seconds) with time to spare.
            EngineLoop.Run(60 * 30);
            Assert.Equal(0f, bar.transform.localScale.y);
        }

        // A player joining mid-game gets the host's snack bar: the food bank's slots and the food
        // in the centre, looked up by food type (an empty slot stays as it is).
        [Fact]
        public void JoiningPlayerGetsTheHostsSnackBar()
        {
            // The host and the joiner snack bars share this manager, whose five foods serve as the
            // lookup list.
            var g = Start(20);
            var foods = new[] { "Avocado", "Cookie", "Fish", "Ham", "Bread" }.Select(n =>
            {
                // The object names carry a trailing space. The slot texts checked later keep it
                // ("Fish ", "Avocado "), while the expected food name is "Cookie" without it.
                var food = Make<FoodSource>(n + " ");
                // The food type is parsed from the name without the space, so each of these names
                // must be a FoodType constant, or Enum.Parse throws.
                food.foodType = (FoodType)System.Enum.Parse(typeof(FoodType), n);
                food.foodSprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
                return food;
            }).ToArray();
            g.manager.foodSourcesInGame = foods;
            // Every snack bar gets three slots, each with an image, a food and a text, plus a
            // centre image and a food name label.
            SnackBarUIManager Bar(string name)
            {
                var bar = Make<SnackBarUIManager>(name);
                bar.gameManager = g.manager;
                bar.foodBankImages = Enumerable.Range(0, 3).Select(i => Make<UnityEngine.UI.Image>(name + " image " + i)).ToArray();
                bar.foodSourcesInFoodBank = new FoodSource[3];
                bar.foodItemSlotText = Enumerable.Range(0, 3).Select(i => Make<TextMeshProUGUI>(name + " text " + i)).ToArray();
                bar.centerImage = Make<UnityEngine.UI.Image>(name + " centre");
                bar.foodName = Make<TextMeshProUGUI>(name + " food name");
                return bar;
            }
            var host = Bar("Host snack bar");
            // On the host, slots 0 and 1 hold Fish and Avocado and slot 2 stays empty. The centre
            // shows Cookie's sprite.
            host.foodSourcesInFoodBank[0] = foods[2];
            host.foodSourcesInFoodBank[1] = foods[0];
            host.centerImage.sprite = foods[1].foodSprite;
            var joiner = Bar("Joiner snack bar");
            // The joiner's slot 2 is set to "Ham" beforehand, to show that an empty host slot
            // leaves the joiner's slot as it was.
            joiner.foodItemSlotText[2].text = "Ham";
            // The lookup holds the joiner's bar and the manager, and the join scene holds the
            // host's bar and the lookup.
            var lookup = Make<AnatomyBufferLookup>("Lookup").With("snackBarUIManager", joiner).With("gameManager", g.manager);
            var go = new GameObject("Join scene");
            go.SetActive(false);
            go.AddComponent<PhotonView>().ViewID = ++viewId;
            var join = go.AddComponent<AnatomyNetworkJoinScene>().With("snackBarUIManager", host).With("bufferLookup", lookup);
            go.SetActive(true);
            EngineLoop.Run(1);

            // The join callback is called directly with the local player as the newcomer. One
            // frame then passes before the joiner's bar is checked.
            join.OnPlayerEnteredRoom(PhotonNetwork.LocalPlayer);
            EngineLoop.Run(1);

            Assert.Equal(new[] { foods[2], foods[0], null }, joiner.foodSourcesInFoodBank);
            Assert.Same(foods[2].foodSprite, joiner.foodBankImages[0].sprite);
            Assert.Equal(new[] { "Fish ", "Avocado ", "Ham" }, joiner.foodItemSlotText.Select(t => t.text));
            Assert.Same(foods[1].foodSprite, joiner.centerImage.sprite);
            Assert.Equal("Cookie", joiner.foodName.text);
        }
    }
}
