/*
 * Tests build small Unity scenes in code, run the engine loop for a set number of frames and check
 * the outcome for a leashed dog, a wandering cat, a Gram stain lab and a kennel pick. Each scene
 * is built from objects that start inactive, and its members are filled by name before the object
 * is switched on, so Unity runs the components' Awake and OnEnable only once their references are
 * in place. The dog built by Dog is shared by the leash test and the kennel test. Frame counts
 * passed to EngineLoop set how long behaviours get to act before each assertion.
 */
using System.Collections.Generic;
using System.Linq;
using Autohand;
using Photon.Pun;
using BrabeMex.CYSAVO.VetTech;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.F1HealthSafety
{
    // Vet tech: the dog follows the trainee only while its leash is clipped on and held; the
    // Gram stain lab grades the trainee's reading of each smear; a wandering cat, when its idle
    // time runs out, sometimes sits down instead of walking on.
    public class VetTechTests : HealthSafetyRun
    {
        // A dog as the vet clinic holds it: its walking, collar and muzzle points, and its eyes.
        static Animal Dog(string name)
        {
            // The dog's object stays inactive until the caller switches it on, so each child and
            // member below is filled before the Animal component wakes.
            var go = Inactive(name);
            go.AddComponent<Rigidbody>();
            go.AddComponent<Grabbable>();
            go.AddComponent<NavMeshAgent>();
            go.AddComponent<Animator>();
            var dog = go.AddComponent<Animal>();
            // The movement child is added but not stored; only the collar, snout and eyes children
            // are put into named members.
            Child<AnimalMovement>(go, "Movement");
            // Set fills a member of the component by its name; the collar point is what the leash
            // test later places the leash on.
            Set(dog, "leashPlace", Child<DalmebexPlacePoint>(go, "Collar"));
            Set(dog, "muzzlePlace", Child<DalmebexPlacePoint>(go, "Snout"));
            Set(dog, "visionStart", Child<Transform>(go, "Eyes"));
            return dog;
        }

        [Fact]
        public void TheDogFollowsOnlyWhileTheLeashIsOnAndHeld()
        {
            // The camera is tagged MainCamera and stands at x 6, which is the spot the later
            // position check measures the dog against.
            var player = new GameObject("Player Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            player.transform.position = new Vector3(6, 0, 0);
            var dog = Dog("Dog");
            var go = dog.gameObject;
            var body = dog.GetComponent<Rigidbody>();
            var grab = dog.GetComponent<Grabbable>();
            var agent = dog.GetComponent<NavMeshAgent>();
            // The collar place point is read back through the same by-name access used to fill it.
            var collar = Get<DalmebexPlacePoint>(dog, "leashPlace");
            go.SetActive(true);

            var leashGo = new GameObject("Leash");
            leashGo.AddComponent<Rigidbody>();
            var leash = leashGo.AddComponent<Grabbable>();
            var handleGo = new GameObject("Leash Handle");
            handleGo.AddComponent<Rigidbody>();
            var handle = handleGo.AddComponent<Grabbable>();
            // These two listeners are the only link from the hand to the dog: grabbing the handle
            // calls HoldLeash(true), letting go calls HoldLeash(false).
            handle.onGrab.AddListener((h, g) => dog.HoldLeash(true));
            handle.onRelease.AddListener((h, g) => dog.HoldLeash(false));
            // One frame lets the dog and the grabbables start up before any hand acts on them.
            EngineLoop.Run(1);

            // Held but not on the collar: the dog sits.
            var hand = MakeHand();
            // Only the held half of the rule is met here; the leash itself is not yet on the
            // collar.
            hand.TryGrab(handle);
            EngineLoop.Run(30);
            // After 30 frames the dog has not moved off the origin, so holding alone is not
            // enough.
            Assert.Equal(Vector3.zero, go.transform.position);

            // Placing the leash on the collar point is what sets the dog's leashed flag, checked
            // right below.
            collar.Place(leash);
            Assert.True(dog.leashed);
            EngineLoop.Run(180);
            // With the leash on and held, 180 frames bring the dog to an x between 4.9 and 5.01,
            // about one unit short of the camera at 6.
            Assert.InRange(go.transform.position.x, 4.9f, 5.01f);

            // Letting go takes away the held half; the dog then stops with agent speed 0, its
            // Grabbable turned off and its body kinematic.
            hand.Release();
            Assert.Equal(0f, agent.speed);
            Assert.False(grab.enabled);
            Assert.True(body.isKinematic);
        }

        [Fact]
        public void TheWanderingCatSometimesSitsDown()
        {
            // Room is called before the cat gets its PhotonView.
            Room();
            new GameObject("Player Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            var go = Inactive("Cat");
            go.AddComponent<PhotonView>().ViewID = 970;
            go.AddComponent<Rigidbody>();
            var animator = go.AddComponent<Animator>();
            var cat = go.AddComponent<SimpleAnimalWander>();
            Set(cat, "animator", animator);
            Set(cat, "lookAtIK", go.AddComponent<RootMotion.FinalIK.LookAtIK>());
            Set(cat, "pettingTrigger", Child<TriggerDelegateObject>(go, "Pet Zone"));
            Set(cat, "noiseAudioSource", go.AddComponent<AudioSource>());
            // An empty array, not null, is given for the meow clips.
            Set(cat, "meowClips", new AudioClip[0]);
            Set(cat, "obstacleRayStartTransform", Child<Transform>(go, "Mouth"));
            Set(cat, "groundRayStartTransform", Child<Transform>(go, "Front Foot"));
            // The cat is switched on only after all nine members above are filled.
            go.SetActive(true);

            // RunUntil returns true as soon as the condition holds, within a bound of 60 × 600 =
            // 36000 frames; the test passes once the animator lists a parameter named sitTrigger.
            Assert.True(EngineLoop.RunUntil(() => animator.parameters.Any(p => p.name == "sitTrigger"), 60 * 600));
        }

        /// <summary>
        /// The guess methods take a text element, so each answer is given as a label whose text is
        /// the picked option.
        /// </summary>
        static TextMeshProUGUI Option(string text)
        {
            var option = new GameObject(text).AddComponent<TextMeshProUGUI>();
            option.text = text;
            return option;
        }

        [Fact]
        public void ARightReadingOfTheSmearAdvancesTheLabAndAWrongOneIsMarked()
        {
            // Three steps are added to a state manager that starts on Awake, so switching it on
            // puts it at step 0.
            var statesGo = Inactive("Stain Lab Steps");
            var steps = statesGo.AddComponent<StateManager>();
            for (int i = 0; i < 3; i++)
                steps.states.Add(new StateManager.State { name = "Step " + i, onEnter = new UnityEvent(), onExit = new UnityEvent(), activateTheseOnlyIfInState = new List<GameObject>() });
            steps.beginOnAwake = true;
            statesGo.SetActive(true);
            var go = new GameObject("Gram Stain");
            var lab = go.AddComponent<GramStainManager>();
            lab.manager = steps;
            lab.wrongAnswer = new GameObject("Wrong Answer");
            lab.wrongAnswer.SetActive(false);
            // Each of the ten names is both a child Image and the lab member it fills; the lab
            // colours these images to mark answers.
            foreach (var image in new[] { "GramPositiveColorSelection", "GramPositiveShapeSelection", "GramPositiveArrangementSelection", "GramNegativeColorSelection", "GramNegativeShapeSelection", "GramNegativeArrangementSelection", "PatientColorSelection", "PatientSelectionShapeSelection", "PatientSelectionArrangementSelection", "PatientSelectionClassificationSelection" })
                Set(lab, image, Child<Image>(go, image));

            // On the gram-negative smear the colour and arrangement are picked but no shape.
            lab.SmearSelection("gram-negative");
            lab.ColorGuess(Option("Pink"));
            lab.ArrangementGuess(Option("Single cells"));
            lab.AnalyzeResult();
            // The incomplete reading shows the wrong-answer object and the state manager stays at
            // step 0.
            Assert.True(lab.wrongAnswer.activeSelf);
            Assert.Equal(0, steps.GetState);
            Assert.Equal(Color.green, lab.GramNegativeColorSelection.color);
            // The picked colour is marked green and the missing shape red, so each part is graded
            // on its own.
            Assert.Equal(Color.red, lab.GramNegativeShapeSelection.color);

            // Adding the shape Bacillus to the same picks makes the reading right and moves the
            // steps from 0 to 1.
            lab.ShapeGuess(Option("Bacillus"));
            lab.AnalyzeResult();
            Assert.Equal(1, steps.GetState);
            Assert.Equal(Color.green, lab.GramNegativeColorSelection.color);
            Assert.Equal(Color.green, lab.GramNegativeShapeSelection.color);

            // The patient's smear is also classified; the picks start again from the defaults.
            lab.wrongAnswer.SetActive(false);
            lab.SmearSelection("patient");
            lab.ShapeGuess(Option("Bacillus"));
            lab.ClassificationGuess(Option("Gram-negative"));
            lab.AnalyzeResult();
            // Classifying the patient's bacillus as Gram-negative is marked wrong.
            Assert.True(lab.wrongAnswer.activeSelf);
            lab.ClassificationGuess(Option("Gram-positive"));
            lab.AnalyzeResult();
            // Changing only the classification to Gram-positive is accepted and moves the steps to
            // 2.
            Assert.Equal(2, steps.GetState);
        }

        [Fact]
        public void OfThreeKennelsOnlyTheDogToTreatIsUnlockedWhenPicked()
        {
            var go = Inactive("Vet Tech Lesson");
            var lesson = go.AddComponent<VetTechLessonManager>();
            // Each name list holds one name, so every male dog is labelled Rex and every female
            // dog Bella, as the check in the loop expects.
            lesson.maleDogNames = ScriptableObject.CreateInstance<ListOfNames>();
            lesson.maleDogNames.names.Add("Rex");
            lesson.femaleDogNames = ScriptableObject.CreateInstance<ListOfNames>();
            lesson.femaleDogNames.names.Add("Bella");
            // The highlight manager sits on the lesson object, where the last assertion reads it
            // back.
            Set(lesson, "helpHighlight", go.AddComponent<HighlightManager>());
            lesson.kennels.dogKennels = new List<Kennel>();
            for (int i = 0; i < 3; i++)
            {
                var kennel = Child<Kennel>(go, "Kennel " + i);
                kennel.animal = Dog("Dog " + i);
                kennel.button = Child<Button>(kennel.gameObject, "Select");
                // Each door gets a MeshRenderer so the highlight manager has a renderer to mark
                // for it.
                kennel.door = Child<Rigidbody>(kennel.gameObject, "Door");
                kennel.door.gameObject.AddComponent<MeshRenderer>();
                kennel.tmpName = Child<TextMeshProUGUI>(kennel.gameObject, "Name");
                kennel.tmpSex = Child<TextMeshProUGUI>(kennel.gameObject, "Sex");
                lesson.kennels.dogKennels.Add(kennel);
            }
            int right = 0, wrong = 0;
            lesson.onCorrectKennel.AddListener(() => right++);
            lesson.onIncorrectKennel.AddListener(() => wrong++);
            // The lesson is switched on only after its three kennels and listeners are set.
            go.SetActive(true);
            EngineLoop.Run(1);

            foreach (var kennel in lesson.kennels.dogKennels)
            {
                Assert.True(kennel.animal.gameObject.activeSelf);
                // Before any pick, every dog is shown and every door is kinematic.
                Assert.True(kennel.door.isKinematic);
                Assert.Equal(kennel.animal.info.sex == Sex.Male ? "Rex" : "Bella", kennel.tmpName.text);
                // Each kennel's button is clicked once, in list order.
                kennel.button.onClick.Invoke();
            }
            // Of the three picks exactly one fires the correct event and two fire the incorrect
            // one.
            Assert.Equal((1, 2), (right, wrong));
            // Only one door has stopped being kinematic, and it is the door the next line expects
            // to be the single highlighted renderer.
            var open = Assert.Single(lesson.kennels.dogKennels, k => !k.door.isKinematic);
            Assert.Single(lesson.GetComponent<HighlightManager>().GetHighlightedMeshRenderers, r => r.gameObject == open.door.gameObject);
        }
    }
}
