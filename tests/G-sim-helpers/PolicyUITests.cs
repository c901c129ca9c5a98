/*
 * Tests three set-up panels: the inventory policy panel, which steps an item's reorder point and
 * quantity within per-item bounds and writes them to a distribution centre; the carrier panel,
 * which sets the service of one route; and the stats manager, which sets integrated transport days
 * on a terms asset. Each test builds its components by hand, wires the panel's fields, calls the
 * panel's methods in the order the UI would, and then checks the target object.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.GSimHelpers
{
    // The centre's inventory policy panel: the dropdown picks the item, the buttons step its reorder
    // point and quantity within their bounds, and the panel writes the policy to the centre.
    public class PolicyUITests : EngineRun
    {
        [Fact]
        public void ThePanelStepsTheReorderPointWithinItsBoundsAndWritesThePickedItemsPolicy()
        {
            var dc = new GameObject("Mingo DC").AddComponent<DistributionCenter>();
            dc.chocoRetailReorderPoint = 10000;
            dc.chocoRetailReorderQuantity = 30000;
            dc.vanillaRetailReorderPoint = 8000;
            var panel = new GameObject("Policy").AddComponent<InventoryPolicyUI>();
            panel.dc = dc;
            panel.typeDropdown = new GameObject("Item").AddComponent<Dropdown>();
            foreach (string item in new[] { "Chocolate retail", "Vanilla retail", "Chocolate scoop", "Vanilla scoop" })
                panel.typeDropdown.options.Add(new Dropdown.OptionData(item));
            // The quantity and reorder point arrays have one slot per dropdown option, in the same
            // order as the options.
            panel.quantity = new int[4];
            panel.rop = new int[4];
            panel.units = new[] { "cases", "cases", "tubs", "tubs" };
            // The chained assignments make each pair of fields point at one shared array, so
            // quantity and reorder point use the same steps and bounds.
            panel.quantityIncrementAmount = panel.ropIncrementAmount = new[] { 1000, 1000, 500, 500 };
            panel.quantityMin = panel.ropMin = new[] { 0, 0, 0, 0 };
            panel.quantityMax = panel.ropMax = new[] { 40000, 40000, 20000, 20000 };
            panel.quantityAdd = new GameObject("Quantity +").AddComponent<Button>();
            panel.quantitySubtract = new GameObject("Quantity -").AddComponent<Button>();
            panel.ropAdd = new GameObject("ROP +").AddComponent<Button>();
            panel.ropSubtract = new GameObject("ROP -").AddComponent<Button>();
            panel.quantityText = new GameObject("Quantity").AddComponent<TextMeshProUGUI>();
            panel.ropText = new GameObject("ROP").AddComponent<TextMeshProUGUI>();
            panel.quantityUnitText = new GameObject("Quantity Unit").AddComponent<Text>();
            panel.ropUnitText = new GameObject("ROP Unit").AddComponent<Text>();

            // Call this only after every field is wired. It shows the first item's reorder point,
            // 10000, which it reads from the centre.
            panel.InitializeOnSetup();
            Assert.Equal(10000.ToString("N0"), panel.ropText.text);
            Assert.Equal("cases", panel.ropUnitText.text);

            // The + button's steps: one past the 40000 most is refused, and the button then goes grey.
            for (int i = 0; i < 12; i++)
                panel.AddQuantity();
            // The quantity starts at the centre's 30000. Ten steps of 1000 reach the 40000
            // maximum, and the last two presses are refused.
            Assert.Equal(40000, panel.quantity[0]);
            Assert.False(panel.quantityAdd.interactable);
            panel.SubtractRop();
            // The stepped values stay on the panel until UpdateStats writes them: the reorder
            // point goes 10000 − 1000 = 9000, and the quantity is the clamped 40000.
            panel.UpdateStats();
            Assert.Equal(9000, dc.chocoRetailReorderPoint);
            Assert.Equal(40000, dc.chocoRetailReorderQuantity);

            // Picking vanilla shows its policy; only the picked item is written.
            panel.typeDropdown.value = 1;
            // ChangeType reads dropdown value 1 and loads vanilla's 8000 into the panel.
            panel.ChangeType();
            Assert.Equal(8000.ToString("N0"), panel.ropText.text);
            panel.AddRop();
            panel.UpdateStats();
            // Vanilla goes 8000 + 1000 = 9000. Chocolate's 9000 is left as written earlier,
            // because only the picked item is updated.
            Assert.Equal(9000, dc.vanillaRetailReorderPoint);
            Assert.Equal(9000, dc.chocoRetailReorderPoint);
        }

        [Fact]
        public void TheCarrierPanelSetsTheRoutesServiceToThePickedModeAndQuality()
        {
            var carrier = new GameObject("Carrier").AddComponent<CarrierData>();
            // The tick runs the carrier's start-up, which gives portToPlant its default good-rail
            // service.
            EngineLoop.Tick();
            Assert.Same(carrier.goodRail, carrier.portToPlant);
            var panel = new GameObject("Port to Plant").AddComponent<RMTransportationSetup>();
            panel.carrier = carrier;
            panel.domesticRoute = DomesticRoute.portToPlant;
            panel.typeDropdown = new GameObject("Mode").AddComponent<Dropdown>();
            panel.qualityDropdown = new GameObject("Quality").AddComponent<Dropdown>();
            foreach (Dropdown dropdown in new[] { panel.typeDropdown, panel.qualityDropdown })
                for (int i = 0; i < 3; i++)
                    dropdown.options.Add(new Dropdown.OptionData(i.ToString()));

            panel.typeDropdown.value = 1;   // truck
            panel.qualityDropdown.value = 2; // poor
            // ChangeService combines the picked mode and quality only for the panel's own route,
            // so the next two checks see the other routes keep their defaults.
            panel.ChangeService();

            Assert.NotNull(carrier.portToPlant);
            Assert.Same(carrier.poorTruck, carrier.portToPlant);
            Assert.Same(carrier.goodTruck, carrier.supplierToPlant);
            Assert.Same(carrier.goodRail, carrier.supplierToPort);
        }

        [Fact]
        public void TheStatsPanelGivesThePickedIntegratedTermsTheSevenDayTransport()
        {
            var ui = new GameObject("Stats UI").AddComponent<StatsUIManager>();
            ui.transportSelectDropdown = new GameObject("Terms").AddComponent<Dropdown>();
            ui.transportTermsDropdown = new GameObject("Terms List").AddComponent<Dropdown>();
            ui.transportTermsOwnershipStatus = new GameObject("Status").AddComponent<Text>();
            ui.transportTermsAquireButton = new GameObject("Acquire").AddComponent<Button>();
            var terms = ScriptableObject.CreateInstance<TransportTerms>();
            var stats = new GameObject("Stats").AddComponent<StatsDataManager>();
            foreach (var (field, value) in new (string, object)[] { ("uiManager", ui), ("transportTermsAlpha", terms) })
                typeof(StatsDataManager).GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(stats, value);

            // The order matters: the terms are selected first, then integrated mode 1, then 7
            // days. After that, the asset's integratedTransportDays should be SevenDay.
            stats.SelectTransportTerms();
            stats.SelectTransportationMode(1); // integrated
            stats.SetIntegratedTransportDays(7);

            Assert.Equal(TransportDays.SevenDay, terms.integratedTransportDays);
        }
    }
}
