using System.Collections.Generic;
using Autohand;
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
    // Gram stain lab grades the trainee's reading of each smear.
    public class VetTechTests : HealthSafetyRun
    {
        [Fact]
        public void TheDogFollowsOnlyWhileTheLeashIsOnAndHeld()
        {
            var player = new GameObject("Player Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            player.transform.position = new Vector3(6, 0, 0);
            var go = Inactive("Dog");
            var body = go.AddComponent<Rigidbody>();
            var grab = go.AddComponent<Grabbable>();
            var agent = go.AddComponent<NavMeshAgent>();
            go.AddComponent<Animator>();
            var dog = go.AddComponent<Animal>();
            Child<AnimalMovement>(go, "Movement");
            var collar = Child<DalmebexPlacePoint>(go, "Collar");
            Set(dog, "leashPlace", collar);
            Set(dog, "muzzlePlace", Child<DalmebexPlacePoint>(go, "Snout"));
            Set(dog, "visionStart", Child<Transform>(go, "Eyes"));
            go.SetActive(true);

            var leashGo = new GameObject("Leash");
            leashGo.AddComponent<Rigidbody>();
            var leash = leashGo.AddComponent<Grabbable>();
            var handleGo = new GameObject("Leash Handle");
            handleGo.AddComponent<Rigidbody>();
            var handle = handleGo.AddComponent<Grabbable>();
            handle.onGrab.AddListener((h, g) => dog.HoldLeash(true));
            handle.onRelease.AddListener((h, g) => dog.HoldLeash(false));
            EngineLoop.Run(1);

            // Held but not on the collar: the dog sits.
            var hand = MakeHand();
            hand.TryGrab(handle);
            EngineLoop.Run(30);
            Assert.Equal(Vector3.zero, go.transform.position);

            collar.Place(leash);
            Assert.True(dog.leashed);
            EngineLoop.Run(180);
            Assert.InRange(go.transform.position.x, 4.9f, 5.01f);

            hand.Release();
            Assert.Equal(0f, agent.speed);
            Assert.False(grab.enabled);
            Assert.True(body.isKinematic);
        }

        static TextMeshProUGUI Option(string text)
        {
            var option = new GameObject(text).AddComponent<TextMeshProUGUI>();
            option.text = text;
            return option;
        }

        [Fact]
        public void ARightReadingOfTheSmearAdvancesTheLabAndAWrongOneIsMarked()
        {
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
            foreach (var image in new[] { "GramPositiveColorSelection", "GramPositiveShapeSelection", "GramPositiveArrangementSelection", "GramNegativeColorSelection", "GramNegativeShapeSelection", "GramNegativeArrangementSelection", "PatientColorSelection", "PatientSelectionShapeSelection", "PatientSelectionArrangementSelection", "PatientSelectionClassificationSelection" })
                Set(lab, image, Child<Image>(go, image));

            lab.SmearSelection("gram-negative");
            lab.ColorGuess(Option("Pink"));
            lab.ArrangementGuess(Option("Single cells"));
            lab.AnalyzeResult();
            Assert.True(lab.wrongAnswer.activeSelf);
            Assert.Equal(0, steps.GetState);
            Assert.Equal(Color.green, lab.GramNegativeColorSelection.color);
            Assert.Equal(Color.red, lab.GramNegativeShapeSelection.color);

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
            Assert.True(lab.wrongAnswer.activeSelf);
            lab.ClassificationGuess(Option("Gram-positive"));
            lab.AnalyzeResult();
            Assert.Equal(2, steps.GetState);
        }
    }
}
