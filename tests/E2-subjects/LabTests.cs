/*
 * Runs the handwashing-culture steps and the double replacement checklist against the lab's own
 * components. Steps builds a StateManager of empty numbered states. The culture test jumps it to
 * state 27 and walks through washing, incubating, guessing and handling the dishes, checking that
 * the state moves on only after correct input. The reactions test counts the module's objectives.
 * Both tests add a Lab Report object before anything else.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

namespace Program.Tests.E2Subjects
{
    // Jobs: the scientific-method lab (handwashing cultures) and the double replacement reactions.
    public class LabTests : EngineRun
    {
        static StateManager Steps(int count)
        {
            var go = new GameObject("Steps");
            // Kept inactive while its lists are filled. Unity runs Awake and OnEnable of a
            // component added to an inactive object only when the object is activated, so the
            // manager starts with complete states.
            go.SetActive(false);
            var steps = go.AddComponent<StateManager>().With("activityName", "");
            // Thirty-one states give indices 0 to 30, of which the test uses 27 to 29. Every
            // activation list is empty, so no state switch toggles scene objects.
            steps.states = Enumerable.Range(0, count).Select(i => new StateManager.State { name = "Step " + i, activateTheseOnlyIfInState = new List<GameObject>() }).ToList();
            steps.activateTheseOnlyIfStateManagerActive = new List<GameObject>();
            steps.activateTheseOnlyIfStateManagerInactive = new List<GameObject>();
            go.SetActive(true);
            return steps;
        }

        /// <summary>
        /// Five hidden bacteria per dish, so after a check the number of active ones is that dish's
        /// growth.
        /// </summary>
        static List<GameObject> Bacteria(string name) =>
            Enumerable.Range(0, 5).Select(i => { var b = new GameObject(name + i); b.SetActive(false); return b; }).ToList();

        static TextMeshProUGUI Option(int n)
        {
            var t = new GameObject("Option " + n).AddComponent<TextMeshProUGUI>();
            t.text = n.ToString();
            return t;
        }

        [Fact]
        public void SoapedHandGrowsFewerBacteriaAndOnlyTheRightCountsMoveOn()
        {
            new GameObject("Lab Report").AddComponent<LabReport>();
            var steps = Steps(31);
            var button = new GameObject("Incubator button");
            var incubator = new GameObject("Incubator").AddComponent<Incubator>()
                .With("screen", new GameObject("Screen").AddComponent<TextMeshPro>())
                .With("doorRB", new GameObject("Door body").AddComponent<Rigidbody>())
                .With("button", button)
                .With("cultureGrabbable", new GameObject("Culture").AddComponent<Autohand.Grabbable>());
            incubator.door = new GameObject("Door").transform;
            var tools = new GameObject("Tools").AddComponent<ScientificMethodToolManager>();
            tools.manager = steps;
            tools.incubator = incubator;
            tools.agar1 = new GameObject("Agar 1").AddComponent<MeshRenderer>().gameObject;
            tools.agar2 = new GameObject("Agar 2").AddComponent<MeshRenderer>().gameObject;
            tools.petriDishCulture = new Material((Shader)null);
            tools.afterSoapText = new GameObject("After soap");
            tools.afterSanitizerText = new GameObject("After sanitizer");
            tools.bacteriaListBefore = Bacteria("Before");
            tools.bacteriaListAfter = Bacteria("After");
            EngineLoop.Run(1);
            steps.ChangeStateTo(27);

            // Sanitizer first and soap second, yet only the after-soap text shows. The later wash
            // decides which result text is shown.
            tools.HandSanitized();
            tools.HandSoaped();
            Assert.True(tools.afterSoapText.activeSelf);
            Assert.False(tools.afterSanitizerText.activeSelf);
            // The check hides the incubator button; it is expected back within 302 steps.
            tools.CheckPetriDishes();
            Assert.False(button.activeSelf);
            var before = tools.bacteriaListBefore.Select(b => b.activeSelf).ToArray();
            var after = tools.bacteriaListAfter.Select(b => b.activeSelf).ToArray();
            int first = before.Count(a => a), second = after.Count(a => a);
            // The unwashed dish grows 4 or 5 of its 5, the washed dish 1 to 3. Every bacterium
            // grown on the washed dish is also grown at the same index on the unwashed dish.
            Assert.InRange(first, 4, 5);
            Assert.InRange(second, 1, 3);
            Assert.All(Enumerable.Range(0, 5), i => Assert.True(!after[i] || before[i]));
            EngineLoop.Run(60 * 5 + 2);
            Assert.True(button.activeSelf);

            // A second check does not grow the dishes again.
            tools.CheckPetriDishes();
            Assert.Equal(second, tools.bacteriaListAfter.Count(b => b.activeSelf));

            // The option texts carry the counts. Guessing second + 1 for the washed dish is wrong,
            // so the state stays at 27; the right pair moves it to 28.
            tools.Guess1(Option(first));
            tools.Guess2(Option(second + 1));
            tools.CalculateBacterialDiversity();
            Assert.Equal(27, steps.GetState);
            tools.Guess2(Option(second));
            tools.CalculateBacterialDiversity();
            Assert.Equal(28, steps.GetState);

            // Both dishes must come out of the warmers, in either order.
            tools.PetriDish1Place();
            tools.PetriDish2Place();
            tools.PetriDish2Remove();
            Assert.Equal(28, steps.GetState);
            tools.PetriDish1Remove();
            Assert.Equal(29, steps.GetState);
        }

        [Fact]
        public void ReactionsCompleteTheModuleOnlyOnceAllFiveAreDone()
        {
            new GameObject("Lab Report").AddComponent<LabReport>();
            var module = new GameObject("Module");
            module.SetActive(false);
            // Objective names are set before activation so they exist when the component starts.
            // Index 4, Reactions, is the one the checks below read.
            module.AddComponent<VXRLModuleCompletion>().objectiveNames = new[] { "Intro", "Safety", "Solubility", "Precipitates", "Reactions" };
            module.SetActive(true);
            var reactions = new GameObject("Reactions").AddComponent<DoubleReplacementCompletion>();

            reactions.CompleteSilver_Phosphate();
            reactions.CompleteAluminum_Phosphate();
            reactions.CompleteCopper_ii_Carbonate();
            // The repeated aluminum phosphate counts once, so only four distinct reactions are
            // done and the objective stays open.
            reactions.CompleteAluminum_Phosphate();
            reactions.CompleteCopper_ii_Phosphate();
            Assert.False(VXRLModuleCompletion.GetObjectives()[4].IsComplete);

            reactions.CompleteAluminum_Carbonate();
            Assert.True(VXRLModuleCompletion.GetObjectives()[4].IsComplete);
            // One of five objectives complete gives 20.
            Assert.Equal(20, module.GetComponent<VXRLModuleCompletion>().AmountComplete());
        }
    }
}
