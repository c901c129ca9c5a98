/*
 * Builds a FluidManager and FluidContainers directly and checks the volumes, colours, recipe
 * results, pH readings and timed reactions that follow. Manager and Container create their
 * GameObjects inactive, so fields set by name are in place before Awake; each test then activates
 * the objects and steps the loop before adding fluid. Fluid goes in through AddFluid, starting
 * fluids or pouring, and the asserts read the container's Fluids dictionary and FluidMl total. The
 * last tests check a pH override read under a comma-decimal culture and the material a synced
 * copper coil tints.
 */
using System.Collections.Generic;
using System.Globalization;
using BrabeMex.Experiments;
using BrabeMex.Fluids;
using BrabeMex.Misc.Tags;
using BrabeMex.Startup;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Program.Tests.E1LessonsLab
{
    // Job: experiments — pouring fluids from one container into another, mixing and reacting.
    public class FluidTests : EngineRun
    {
        /// <summary>
        /// The Fluid is created without running a constructor, so only the name and colour set here
        /// hold values; these colours produce the mixed colour checked in the pour test.
        /// </summary>
        static Fluid NewFluid(string name, Color color = default) =>
            ((Fluid)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(Fluid)))
                .Set("internalName", name).Set("genericMaterialColor", color);

        // The manager's fluids and recipes, set as the scene holds them before Awake.
        static FluidManager Manager(params FluidManager.FluidRecipe[] recipes)
        {
            var fluids = new GameObject("Fluids");
            fluids.SetActive(false);
            fluids.AddComponent<ParticleSystem>();
            // The fluid list holds every name the tests add, react into or read back; grouping and
            // filtration get empty arrays rather than being left unset.
            var manager = fluids.AddComponent<FluidManager>()
                .Set("fluids", new[] { NewFluid("water", Color.blue), NewFluid("acid", Color.red), NewFluid("base"), NewFluid("salt water"), NewFluid("water1ml"), NewFluid("calcium_hydroxide") })
                .Set("fluidGrouping", new FluidManager.FluidGrouping[0])
                .Set("fluidFiltrationSet", new FluidManager.FluidFiltration[0])
                .Set("genericFluidMaterial", new Material((Shader)null));
            // Recipes are set while the object is still inactive, so activation sees them together
            // with the fluids.
            manager.fluidRecipes = recipes;
            fluids.SetActive(true);
            return manager;
        }

        static FluidContainer Container(string name, float maxMl, params FluidContainer.FluidAndMl[] start)
        {
            var go = new GameObject(name);
            // The container is left inactive so callers can add pour parts, rates or renderers
            // before Awake; every test activates it itself.
            go.SetActive(false);
            go.AddComponent<PhotonView>();
            var container = go.AddComponent<FluidContainer>().Set("maxMl", maxMl);
            container.startingFluids.AddRange(start);
            return container;
        }

        [Fact]
        public void FluidsMixUpToCapacityAndTheOverflowIsClipped()
        {
            Manager();
            var beaker = Container("Beaker", 100f);
            beaker.gameObject.SetActive(true);
            EngineLoop.Run(2);

            // The empty braces are dropped from the key, so this fills Fluids["water"]. Of the
            // next 60 ml of acid only 100 − 60 = 40 fits, and the last 10 ml meets a full beaker
            // and is clipped.
            beaker.AddFluid("water{}", 60);
            beaker.AddFluid("acid", 60);
            beaker.AddFluid("acid", 10);

            Assert.Equal(100f, beaker.FluidMl());
            Assert.Equal(60f, beaker.Fluids["water"]);
            Assert.Equal(40f, beaker.Fluids["acid"]);
            Assert.True(beaker.IsFull());
        }

        [Fact]
        public void PouringMovesEachFluidEvenlyAtTheTargetsRateAndRoundsOffWhenThePourEnds()
        {
            Manager();
            var flask = Container("Flask", 100f, new FluidContainer.FluidAndMl { fluidName = "water", fluidMl = 40 }, new FluidContainer.FluidAndMl { fluidName = "acid", fluidMl = 20 });
            flask.canPour = true;
            var spout = new GameObject("Spout");
            spout.transform.SetParent(flask.transform);
            spout.AddComponent<ParticleSystem>();
            flask.pourableGo = spout.AddComponent<PourableFluid>().Set("pourLocation", new GameObject("Lip").transform);
            var level = new GameObject("Level").AddComponent<MeshRenderer>();
            level.sharedMaterial = new Material((Shader)null);
            flask.Set("indicatorRenderer", level);
            // pourStep is set on the receiving beaker: 30 ml reaches it over the sixty steps
            // below.
            var beaker = Container("Beaker", 100f).Set("pourStep", 30f);
            var beakerLevel = new GameObject("Beaker level").AddComponent<MeshRenderer>();
            beakerLevel.sharedMaterial = new Material((Shader)null);
            beaker.Set("indicatorRenderer", beakerLevel);
            flask.gameObject.SetActive(true);
            beaker.gameObject.SetActive(true);
            EngineLoop.Run(2);

            // What the spout's cast finds while the flask is tipped over the beaker.
            flask.PourList(new HashSet<FluidContainer> { beaker });
            EngineLoop.Run(60);
            // The flask holds twice as much water as acid, yet the 30 ml arrives split evenly, 15
            // and 15, leaving the flask 40 − 15 = 25 water and 20 − 15 = 5 acid.
            Assert.Equal(15f, beaker.Fluids["water"], 2);
            Assert.Equal(15f, beaker.Fluids["acid"], 2);
            Assert.Equal(30f, flask.FluidMl(), 2);
            // While pouring, the amounts match only to two decimals; ending the pour rounds them,
            // so the dictionaries below compare exactly.
            flask.PourList(new HashSet<FluidContainer>());

            Assert.Equal(new Dictionary<string, float> { ["water"] = 15f, ["acid"] = 15f }, beaker.Fluids);
            Assert.Equal(new Dictionary<string, float> { ["water"] = 25f, ["acid"] = 5f }, flask.Fluids);
            // Equal parts of blue water and red acid average to (0.5, 0, 0.5).
            Assert.Equal(new Color(0.5f, 0f, 0.5f, 1f), beakerLevel.sharedMaterial.color);
        }

        [Fact]
        public void ARecipeReactsInItsAmountsAsOftenAsTheyAreThereAndLeavesTheRest()
        {
            var reactions = new List<string>();
            var neutralise = new FluidManager.FluidRecipe { fluidA = "acid", mLFluidA = 10, fluidB = "base", mLFluidB = 10, output = "salt water", onRecipe = new UnityEvent<FluidManager.FluidRecipe>() };
            neutralise.onRecipe.AddListener(r => reactions.Add(r.output));
            Manager(neutralise);
            var beaker = Container("Beaker", 100f);
            beaker.gameObject.SetActive(true);
            EngineLoop.Run(2);

            // With 25 ml of acid but only 5 ml of base, the recipe lacks its 10 ml of base and
            // nothing fires.
            beaker.AddFluid("acid", 25);
            beaker.AddFluid("base", 5);
            Assert.Empty(reactions);
            // Base rises to 25 ml, so both inputs now hold two full 10 ml portions. The recipe
            // fires twice, each time turning 20 ml into salt water; 5 ml of each input is left
            // over, and the total stays at 50 ml.
            beaker.AddFluid("base", 20);

            Assert.Equal(new[] { "salt water", "salt water" }, reactions);
            Assert.Equal(new Dictionary<string, float> { ["acid"] = 5f, ["base"] = 5f, ["salt water"] = 40f }, beaker.Fluids);
            Assert.Equal(50f, beaker.FluidMl());
        }

        [Fact]
        public void TwoRecipesThatShareAnInputReactOnlyAsFarAsItLasts()
        {
            var reactions = new List<string>();
            var neutralise = new FluidManager.FluidRecipe { fluidA = "acid", mLFluidA = 10, fluidB = "base", mLFluidB = 10, output = "salt water", onRecipe = new UnityEvent<FluidManager.FluidRecipe>() };
            var dilute = new FluidManager.FluidRecipe { fluidA = "acid", mLFluidA = 10, fluidB = "water", mLFluidB = 10, output = "water1ml", onRecipe = new UnityEvent<FluidManager.FluidRecipe>() };
            neutralise.onRecipe.AddListener(r => reactions.Add(r.output));
            dilute.onRecipe.AddListener(r => reactions.Add(r.output));
            Manager(neutralise, dilute);
            var beaker = Container("Beaker", 100f);
            beaker.gameObject.SetActive(true);
            EngineLoop.Run(2);

            beaker.AddFluid("base", 10);
            beaker.AddFluid("water", 10);
            // Both recipes need acid, and only 10 ml arrives; neutralise, listed first, uses all
            // of it, so dilute never fires and the water stays at 10 ml.
            beaker.AddFluid("acid", 10);

            Assert.Equal(new[] { "salt water" }, reactions);
            Assert.Equal(new Dictionary<string, float> { ["water"] = 10f, ["salt water"] = 20f }, beaker.Fluids);
        }
    
        [Fact]
        public void APipetteColoursThePhPaperByItsReagentsPhOnceAndTheReadingIsLogged()
        {
            Scene.Room();
            new GameObject("Account").AddComponent<VXRAccount>();
            // The action log list is read once, by reference, so entries added later show up in
            // it.
            var log = (List<string>)new GameObject("Lab report").AddComponent<LabReport>().Get("actionLog");
            var manager = Manager();
            manager.genericFluid = NewFluid("none");
            // Only acid and base are given a pH; water has none.
            manager.GetFluid("acid").Set("usePH", true).Set("ph", 3.5f);
            manager.GetFluid("base").Set("usePH", true).Set("ph", 12f);
            GameObject Pipette(params string[] tags)
            {
                var go = new GameObject("Pipette");
                go.SetActive(false);
                go.AddComponent<Tags>().Set("tags", tags);
                go.SetActive(true);
                return go;
            }
            var strip = new GameObject("pH strip");
            strip.AddComponent<PhotonView>().ViewID = 13;
            var colour = new GameObject("Colour").AddComponent<MeshRenderer>();
            colour.sharedMaterial = new Material((Shader)null);
            var gradient = new Gradient { colorKeys = new[] { new GradientColorKey(Color.red, 0f), new GradientColorKey(Color.blue, 1f) } };
            var paper = strip.AddComponent<PhPaper>().Set("phGradient", gradient).Set("colorRenderer", colour);
            EngineLoop.Run(1);

            // Three pipettes touch the paper, yet only one reading, pH 3.5, is logged, and the
            // later base pipette leaves both the colour and the log as they were.
            paper.Activate(Pipette("acid"));
            paper.Activate(Pipette("pippet", "water", "acid"));
            EngineLoop.Run(1);
            paper.Activate(Pipette("pippet", "base"));
            EngineLoop.Run(1);

            // The gradient runs from red at 0 to blue at 1; pH 3.5 on a 0–14 scale is 0.25, which
            // gives (0.75, 0, 0.25).
            Assert.Equal(new Color(0.75f, 0f, 0.25f, 1f), colour.sharedMaterial.color);
            Assert.Single(log, l => l.Contains("Determined pH to be 3.5"));
            Assert.DoesNotContain(log, l => l.Contains("pH to be 12"));
        }
    
        [Fact]
        public void CalciumInWaterTurnsThreeMillilitresOfWaterIntoCalciumHydroxideOverTenSecondsAndDissolves()
        {
            Manager();
            var beaker = Container("Beaker", 100f, new FluidContainer.FluidAndMl { fluidName = "water1ml", fluidMl = 50 });
            beaker.gameObject.SetActive(true);
            var calcium = new GameObject("Calcium");
            calcium.SetActive(false);
            // The reaction is wired to the beaker while inactive; it starts only when the calcium
            // object is activated below.
            var reaction = calcium.AddComponent<CalciumInWater>().Set("bubbles", calcium.AddComponent<ParticleSystem>()).Set("fluid", beaker);
            int dissolved = 0;
            reaction.onDissolved.AddListener(() => dissolved++);
            EngineLoop.Run(1);

            calcium.SetActive(true);
            // At 300 steps the reaction is halfway: the lump is at half size and half of the 3 ml,
            // 1.5 ml, has become calcium hydroxide. By 610 steps it has finished, fired
            // onDissolved exactly once and used 3 ml of water, leaving 50 − 3 = 47.
            EngineLoop.Run(300);
            Assert.Equal(0.5f, calcium.transform.localScale.x, 1);
            Assert.Equal(1.5f, beaker.Fluids["calcium_hydroxide"], 1);
            EngineLoop.Run(310);

            Assert.Equal(1, dissolved);
            Assert.Equal(Vector3.zero, calcium.transform.localScale);
            Assert.Equal(new Dictionary<string, float> { ["water1ml"] = 47f, ["calcium_hydroxide"] = 3f }, beaker.Fluids);
        }

        [Fact]
        public void AFluidsOverrideValueReadsTheSameUnderACommaDecimalCulture()
        {
            var manager = Manager();
            var culture = CultureInfo.CurrentCulture;
            // Under de-DE the decimal separator is a comma, yet the override still reads 2.5; the
            // finally block restores the previous culture for the tests that follow.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                manager.GetFluid("acid{ph:2.5}").TryGetPh(out var ph);
                Assert.Equal(2.5f, ph);
            }
            finally { CultureInfo.CurrentCulture = culture; }
        }

        [Fact]
        public void ASyncedCoilTintRecoloursTheRenderersOwnMaterialInsteadOfMakingANewOneEachTick()
        {
            var coil = new GameObject("Coil").AddComponent<SkinnedMeshRenderer>();
            coil.sharedMaterial = new Material((Shader)null);
            var sync = coil.gameObject.AddComponent<CopperCoilSync>().Set("blendShape", coil).Set("mainRenderer", coil);
            // Reading material here returns the renderer's own instance, and later ticks must keep
            // reusing it.
            var tint = coil.material;
            foreach (var colour in new[] { Color.red, Color.white })
                sync.OnPhotonSerializeView(new PhotonStream(false, new object[] { 50f, (Vector3)(Vector4)colour }), default);

            // The same instance now holds the last colour, white.
            Assert.Same(tint, coil.material);
            Assert.Equal(Color.white, tint.color);
        }
}
}
