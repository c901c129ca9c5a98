// Stands in for UMA's DynamicCharacterAvatar (UMA.CharacterSystem): the avatar's race, DNA, wardrobe and colours, read
// from and written to the packed recipe JSON; a build raises CharacterCreated (first) or CharacterUpdated on the next
// frame. Nothing is rendered here.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace UMA.CharacterSystem
{
    public class DynamicCharacterAvatar : MonoBehaviour
    {
        public enum LoadOptions { useDefaults }

        [System.Serializable]
        public class RaceData
        {
            public string raceName;
        }

        // The race is known (data set) once a race has been given.
        [System.Serializable]
        public class RaceSetter
        {
            public string name;
            public RaceData racedata;
            public RaceData data => racedata;
        }

        public RaceSetter activeRace = new RaceSetter();
        public bool hide;
        public bool rebuildSkeleton;
        public UMADataEvent CharacterCreated = new UMADataEvent();
        public UMADataEvent CharacterUpdated = new UMADataEvent();

        readonly Dictionary<string, float> dna = new Dictionary<string, float>();
        readonly Dictionary<string, string> wardrobe = new Dictionary<string, string>();
        readonly Dictionary<string, Color32> colors = new Dictionary<string, Color32>();
        readonly List<string> wardrobeCollections = new List<string>();
        bool built, buildPending;
        UMAData data;

        public UMAData umaData
        {
            get
            {
                if (data == null) data = GetComponent<UMAData>() ?? gameObject.AddComponent<UMAData>();
                return data;
            }
        }

        /// <summary>
        /// forceDNA is not used: the race changes only by name, the DNA table is kept and a build
        /// is queued for the next Update. UMA can reset the DNA to the new race's defaults.
        /// </summary>
        public void ChangeRace(string racename, bool forceDNA = false)
        {
            SetRace(racename);
            BuildCharacter();
        }

        void SetRace(string racename)
        {
            activeRace.name = racename;
            activeRace.racedata = new RaceData { raceName = racename };
        }

        public void SetSlot(string slotName, string recipeName) => wardrobe[slotName] = recipeName;

        public void ClearSlot(string slotName) => wardrobe.Remove(slotName);

        public void ClearSlots() => wardrobe.Clear();

        public string GetWardrobeItemName(string slotName) => wardrobe.TryGetValue(slotName, out var recipe) ? recipe : "";

        public UMATextRecipe GetWardrobeItem(string slotName)
        {
            if (!wardrobe.TryGetValue(slotName, out var name)) return null;
            // Each call makes a new recipe carrying only the slot's recipe name, while UMA returns
            // the wardrobe recipe asset from its library.
            var recipe = ScriptableObject.CreateInstance<UMAWardrobeRecipe>();
            recipe.name = name;
            return recipe;
        }

        /// <summary>
        /// Only the name is recorded here, and no slot changes. UMA applies the collection's
        /// wardrobe recipes to the avatar.
        /// </summary>
        public void LoadWardrobeCollection(string collectionName)
        {
            if (!wardrobeCollections.Contains(collectionName)) wardrobeCollections.Add(collectionName);
        }

        public void UnloadWardrobeCollection(string collectionName) => wardrobeCollections.Remove(collectionName);

        public void SetColor(string sharedColorName, Color color) => colors[sharedColorName] = color;

        /// <summary>
        /// Only DNA names read by LoadFromRecipeString are listed, not all of the race's DNA as in
        /// UMA, and each setter writes back into this table.
        /// </summary>
        public Dictionary<string, DnaSetter> GetDNA(UMAData.UMARecipe recipe = null) =>
            dna.ToDictionary(kv => kv.Key, kv => new DnaSetter(kv.Key, kv.Value, (name, value) => dna[name] = value));

        public void ToggleHide(bool hide) => this.hide = hide;

        public void BuildCharacter(bool RestoreDNA = true) => buildPending = true;

        public void ForceUpdate(bool DnaDirty = false, bool TextureDirty = false, bool MeshDirty = false) => buildPending = true;

        void Update()
        {
            if (!buildPending) return;
            buildPending = false;
            umaData.umaRoot = gameObject;
            if (built) CharacterUpdated?.Invoke(umaData);
            else
            {
                built = true;
                CharacterCreated?.Invoke(umaData);
            }
        }

        public void LoadFromRecipeString(string recipeString, bool restoreDNA = true) =>
            LoadFromRecipeString(recipeString, LoadOptions.useDefaults, restoreDNA);

        public void LoadFromRecipeString(string recipeString, LoadOptions options, bool restoreDNA = true)
        {
            var recipe = JObject.Parse(recipeString);
            if (recipe["race"] != null) SetRace((string)recipe["race"]);
            dna.Clear();
            foreach (var d in recipe["dna"] ?? new JArray())
            {
                var packed = d["packedDna"]?.Type == JTokenType.String ? JObject.Parse((string)d["packedDna"]) : d["packedDna"] as JObject;
                foreach (var s in packed?["bDnaSettings"] ?? new JArray())
                    dna[(string)s["name"]] = (float)s["value"] / 255f;
            }
            wardrobe.Clear();
            foreach (var w in recipe["wardrobeSet"] ?? new JArray())
                wardrobe[(string)w["slot"]] = (string)w["recipe"];
            colors.Clear();
            foreach (var c in recipe["characterColors"] ?? new JArray())
            {
                var v = c["colors"]?.Select(x => (byte)(int)x).ToArray() ?? new byte[0];
                if (v.Length >= 4) colors[(string)c["name"]] = new Color32(v[0], v[1], v[2], v[3]);
            }
            BuildCharacter();
        }

        public string GetCurrentRecipe(bool backwardsCompatible = true)
        {
            var packedDna = new JObject
            {
                ["bDnaAssetName"] = activeRace.name + " DnaAsset",
                ["bDnaSettings"] = new JArray(dna.Select(kv => new JObject { ["name"] = kv.Key, ["value"] = Mathf.RoundToInt(kv.Value * 255f) })),
            };
            var recipe = new JObject
            {
                ["packedRecipeType"] = "DynamicCharacterAvatar",
                ["name"] = name,
                ["race"] = activeRace.name,
                ["dna"] = new JArray(new JObject { ["dnaType"] = "DynamicUMADna", ["packedDna"] = packedDna.ToString(Newtonsoft.Json.Formatting.None) }),
                ["characterColors"] = new JArray(colors.Select(kv => new JObject
                {
                    ["name"] = kv.Key,
                    ["colors"] = new JArray(kv.Value.r, kv.Value.g, kv.Value.b, kv.Value.a, 0, 0, 0, 0, 255, 255, 255, 255, 0, 0, 0, 0, 255, 255, 255, 255, 0, 0, 0, 0),
                })),
                ["wardrobeSet"] = new JArray(wardrobe.Select(kv => new JObject { ["slot"] = kv.Key, ["recipe"] = kv.Value })),
            };
            return recipe.ToString(Newtonsoft.Json.Formatting.None);
        }
    }
}
