using UnityEngine;
using Xunit;

namespace Program.Tests.F1HealthSafety
{
    // The bed bath: fill the basin, wet the cloth, soap it, wash every point of the body, then
    // rinse them all with a plain wet cloth; the lesson hears once that all are soaped, then that
    // all are rinsed.
    public class BedBathTests : HealthSafetyRun
    {
        static Collider Touch(string name)
        {
            var c = new GameObject(name).AddComponent<BoxCollider>();
            c.isTrigger = true;
            return c;
        }

        [Fact]
        public void EveryPointIsSoapedThenRinsed()
        {
            var basinGo = Inactive("Basin");
            var basin = basinGo.AddComponent<BathBasinWaterTrigger>();
            var water = new GameObject("Water");
            water.SetActive(false);
            Set(basin, "water", water);
            basinGo.SetActive(true);

            var clothGo = Inactive("WashCloth");
            clothGo.AddComponent<MeshRenderer>();
            var clothCollider = clothGo.AddComponent<BoxCollider>();
            var cloth = clothGo.AddComponent<WashClothTrigger>();
            cloth.wetMaterial = new Material((Shader)null) { name = "Wet" };
            cloth.soapMaterial = new Material((Shader)null) { name = "Soap" };
            cloth.dripping = clothGo.AddComponent<AudioSource>();
            Set(cloth, "bathBasinWaterTrigger", basin);
            clothGo.SetActive(true);

            var points = new GameObject[3];
            var soaps = new CheckSoap[3];
            var clean = new Material((Shader)null) { name = "Clean" };
            var washed = new Material((Shader)null) { name = "Washed" };
            string[] names = { "Eyes", "Left Arm", "Chest" };
            for (int i = 0; i < 3; i++)
            {
                points[i] = Inactive(names[i]);
                points[i].AddComponent<MeshRenderer>();
                soaps[i] = points[i].AddComponent<CheckSoap>();
                soaps[i].cleanMaterial = clean;
                soaps[i].washedMaterial = washed;
                Set(soaps[i], "rubWashCloth", points[i].AddComponent<AudioSource>());
                points[i].SetActive(true);
            }
            int eyeWashes = 0;
            soaps[0].onTriggerEyesWashed += (s, e) => eyeWashes++;

            var go = Inactive("Wash Check");
            var check = go.AddComponent<WashCheck>();
            Set(check, "WashPoints", points);
            int soaped = 0, rinsed = 0;
            check.onTriggerHasSoap += (s, e) => soaped++;
            check.onTriggerHasNoSoap += (s, e) => rinsed++;
            go.SetActive(true);
            EngineLoop.Run(1);

            // Soap before water does nothing; the basin must be full to wet the cloth.
            clothGo.SendMessage("OnTriggerEnter", Touch("Bubbles"));
            clothGo.SendMessage("OnTriggerEnter", Touch("Water Trigger"));
            Assert.False(cloth.isWet || cloth.hasSoap);
            basinGo.SendMessage("OnTriggerEnter", Touch("Running Water"));
            Assert.True(water.activeSelf);
            clothGo.SendMessage("OnTriggerEnter", Touch("Water Trigger"));
            clothGo.SendMessage("OnTriggerEnter", Touch("Bubbles"));
            Assert.True(cloth.hasSoap);

            points[0].SendMessage("OnTriggerEnter", (Collider)clothCollider);
            points[1].SendMessage("OnTriggerEnter", (Collider)clothCollider);
            EngineLoop.Run(2);
            Assert.Equal(0, soaped);
            points[2].SendMessage("OnTriggerEnter", (Collider)clothCollider);
            EngineLoop.Run(3);
            Assert.Equal(1, soaped);
            Assert.Equal(clean, soaps[2].meshRenderer.sharedMaterial);

            // A dip in the water rinses the soap out of the cloth.
            clothGo.SendMessage("OnTriggerEnter", Touch("Water Trigger"));
            Assert.False(cloth.hasSoap);
            points[0].SendMessage("OnTriggerEnter", (Collider)clothCollider);
            points[1].SendMessage("OnTriggerEnter", (Collider)clothCollider);
            EngineLoop.Run(2);
            Assert.Equal(0, rinsed);
            points[2].SendMessage("OnTriggerEnter", (Collider)clothCollider);
            EngineLoop.Run(1);
            Assert.Equal(1, rinsed);
            Assert.Equal(washed, soaps[2].meshRenderer.sharedMaterial);
            Assert.Equal(1, soaped);
            Assert.Equal(2, eyeWashes);
        }
    }
}
