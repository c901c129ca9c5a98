using BrabeMex.Fluids;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace Program.Tests.E1LessonsLab
{
    // Job: experiments — pouring fluids into a container; what goes past its capacity is clipped.
    public class FluidTests : EngineRun
    {
        static Fluid NewFluid(string name) =>
            ((Fluid)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(Fluid))).Set("internalName", name);

        [Fact]
        public void FluidsMixUpToCapacityAndTheOverflowIsClipped()
        {
            // The manager's fluids, set as the scene holds them before Awake.
            var fluids = new GameObject("Fluids");
            fluids.SetActive(false);
            fluids.AddComponent<ParticleSystem>();
            fluids.AddComponent<FluidManager>()
                .Set("fluids", new[] { NewFluid("water"), NewFluid("acid") })
                .Set("fluidGrouping", new FluidManager.FluidGrouping[0])
                .Set("fluidFiltrationSet", new FluidManager.FluidFiltration[0]);
            fluids.SetActive(true);
            var go = new GameObject("Beaker");
            go.AddComponent<PhotonView>();
            var beaker = go.AddComponent<FluidContainer>().Set("maxMl", 100f);
            EngineLoop.Run(2);

            beaker.AddFluid("water{}", 60);
            beaker.AddFluid("acid", 60);
            beaker.AddFluid("acid", 10);

            Assert.Equal(100f, beaker.FluidMl());
            Assert.Equal(60f, beaker.Fluids["water"]);
            Assert.Equal(40f, beaker.Fluids["acid"]);
            Assert.True(beaker.IsFull());
        }
    }
}
