using System.Collections.Generic;
using BrabeMex.Fluids;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Program.Tests.E1LessonsLab
{
    // Job: experiments — pouring fluids from one container into another, mixing and reacting.
    public class FluidTests : EngineRun
    {
        static Fluid NewFluid(string name, Color color = default) =>
            ((Fluid)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(Fluid)))
                .Set("internalName", name).Set("genericMaterialColor", color);

        // The manager's fluids and recipes, set as the scene holds them before Awake.
        static FluidManager Manager(params FluidManager.FluidRecipe[] recipes)
        {
            var fluids = new GameObject("Fluids");
            fluids.SetActive(false);
            fluids.AddComponent<ParticleSystem>();
            var manager = fluids.AddComponent<FluidManager>()
                .Set("fluids", new[] { NewFluid("water", Color.blue), NewFluid("acid", Color.red), NewFluid("base"), NewFluid("salt water") })
                .Set("fluidGrouping", new FluidManager.FluidGrouping[0])
                .Set("fluidFiltrationSet", new FluidManager.FluidFiltration[0])
                .Set("genericFluidMaterial", new Material((Shader)null));
            manager.fluidRecipes = recipes;
            fluids.SetActive(true);
            return manager;
        }

        static FluidContainer Container(string name, float maxMl, params FluidContainer.FluidAndMl[] start)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            go.AddComponent<PhotonView>();
            var container = go.AddComponent<FluidContainer>().Loaded().Set("maxMl", maxMl);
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
            Assert.Equal(15f, beaker.Fluids["water"], 2);
            Assert.Equal(15f, beaker.Fluids["acid"], 2);
            Assert.Equal(30f, flask.FluidMl(), 2);
            flask.PourList(new HashSet<FluidContainer>());

            Assert.Equal(new Dictionary<string, float> { ["water"] = 15f, ["acid"] = 15f }, beaker.Fluids);
            Assert.Equal(new Dictionary<string, float> { ["water"] = 25f, ["acid"] = 5f }, flask.Fluids);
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

            beaker.AddFluid("acid", 25);
            beaker.AddFluid("base", 5);
            Assert.Empty(reactions);
            beaker.AddFluid("base", 20);

            Assert.Equal(new[] { "salt water", "salt water" }, reactions);
            Assert.Equal(new Dictionary<string, float> { ["acid"] = 5f, ["base"] = 5f, ["salt water"] = 40f }, beaker.Fluids);
            Assert.Equal(50f, beaker.FluidMl());
        }
    }
}
