/*
 * Holds a fluid definition set up in the inspector and makes per-instance variants of it.
 * Initialize copies every serialized setting into a new Fluid, then overrides pH, salinity,
 * density, freezing point, boiling point and a custom name from a key/value string. That raw
 * string, wrapped in braces, is appended to the internal name, so variants built from different
 * data get different internal names. Each optional property pairs a flag with a value, and the
 * TryGet methods return the flag while always handing out the value. GetTranslation picks the
 * display text, GetMaterial picks a render material and GetPhase maps a temperature to solid,
 * liquid or gas.
 */
using System;
using System.Globalization;
using NaughtyAttributes;
using UnityEngine;
using WebSocketSharp;

namespace BrabeMex.Fluids
{
    [Serializable]
    public class Fluid
    {
        [Header("Names")]
        [AllowNesting][Label("    Internal Name")][SerializeField] private string internalName;
        [AllowNesting][Label("    Display Name")][SerializeField] private string displayName;
        [AllowNesting][Label("    Display Name Translation Key")][SerializeField] private string translationKey;
        /// <summary>
        /// Set only from a "customHint" entry in the initialization data and never copied from the
        /// template. When it is non-empty it overrides every other display text in GetTranslation.
        /// </summary>
        private string customName;

        [Header("Material")]
        [AllowNesting][Label("    Use Custom")][SerializeField] private bool usesCustomMaterial;
        [AllowNesting][Label("        Material")] [ShowIf("usesCustomMaterial")] [SerializeField] private Material customMaterial;
        [AllowNesting][Label("        Color")][HideIf("usesCustomMaterial")][SerializeField] private Color genericMaterialColor = Color.white;

        [Header("Other Attributes")]
        [AllowNesting][Label("    Set pH")][SerializeField] private bool usePH;
        [AllowNesting][Label("        pH Value")] [ShowIf("usePH")] [SerializeField] private float ph;
        [AllowNesting][Label("    Set Salinity")][SerializeField] private bool useSalinity;
        [AllowNesting][Label("        Salinity")] [ShowIf("useSalinity")] [SerializeField] private float salinity;
        [AllowNesting][Label("        Custom Display")] [ShowIf("useSalinity")] [SerializeField] private string salinityDisplayName;
        [AllowNesting][Label("        Custom Display Translation Key")] [ShowIf("useSalinity")] [SerializeField] private string salinityTranslationKey;
        [AllowNesting][Label("    Set Density")][SerializeField] private bool useDenisty;
        [AllowNesting][Label("        Density")] [ShowIf("useDenisty")] [SerializeField] private float density;
        [AllowNesting][Label("    Can Freeze")][SerializeField] private bool canFreeze;
        [AllowNesting][Label("        Freezing Point")] [ShowIf("canFreeze")] [SerializeField] private float freezingPoint;
        [AllowNesting][Label("    Can Boil")][SerializeField] private bool canBoil;
        [AllowNesting][Label("        Boiling Point")] [ShowIf("canBoil")] [SerializeField] private float boilingPoint;
        
        [Header("Other")]
        [AllowNesting][Label("    Custom Pour Sound")][SerializeField] private AudioClip customSound;

        /// <summary>
        /// The init string wrapped in braces, so "ph:7" is stored as "{ph:7}". It stays null on the
        /// inspector-made template, and GetInternalName then returns internalName alone, since
        /// concatenating null adds nothing.
        /// </summary>
        private readonly string _initializationData;

        [HideInInspector] public int index;

        /// <summary>
        /// Returns a new object and leaves the template unchanged, so one template can produce many
        /// variants.
        /// </summary>
        public Fluid Initialize(string initData) => new Fluid(this, initData);

        private Fluid(Fluid copy, string initData)
        {
            // Splitting on both separators flattens the pairs into one token run, so each key is
            // followed by its value: "ph:7.5,density:1.2" becomes ["ph","7.5","density","1.2"].
            // Tokens are compared untrimmed, so keys must have no surrounding spaces.
            var data = initData.Split(new[] { ',', ':' });

            // All settings are copied before parsing, so any key missing from initData keeps the
            // template's value.
            index = copy.index;
            internalName = copy.internalName;
            displayName = copy.displayName;
            translationKey = copy.translationKey;
            usesCustomMaterial = copy.usesCustomMaterial;
            genericMaterialColor = copy.genericMaterialColor;
            customMaterial = copy.customMaterial;
            usePH = copy.usePH;
            ph = copy.ph;
            useSalinity = copy.useSalinity;
            salinity = copy.salinity;
            salinityDisplayName = copy.salinityDisplayName;
            salinityTranslationKey = copy.salinityTranslationKey;
            useDenisty = copy.useDenisty;
            density = copy.density;
            canFreeze = copy.canFreeze;
            canBoil = copy.canBoil;
            freezingPoint = copy.freezingPoint;
            boilingPoint = copy.boilingPoint;
            customSound = copy.customSound;

            _initializationData = "{" + initData + "}";

            for (int i = 0; i < data.Length; i++)
            {
                // A key that is the last token has no value after it, and reading it fails. A
                // value that can't be parsed leaves the copied value unchanged. Values are read
                // with a '.' decimal point whatever the current culture.
                if (data[i].Equals("ph") && float.TryParse(data[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out float temp_ph))
                    ph = temp_ph;

                if (data[i].Equals("salinity") && float.TryParse(data[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out float temp_salinity))
                    salinity = temp_salinity;

                if (data[i].Equals("density") && float.TryParse(data[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out float temp_density))
                    density = temp_density;

                if (data[i].Equals("freezingPoint") && float.TryParse(data[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out float temp_freezingPoint))
                    freezingPoint = temp_freezingPoint;

                if (data[i].Equals("boilingPoint") && float.TryParse(data[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out float temp_boilingPoint))
                    boilingPoint = temp_boilingPoint;

                // Taken verbatim without parsing, so the name cannot contain ',' or ':', because
                // those split it.
                if (data[i].Equals("customHint"))
                    customName = data[i + 1];
            }
        }

        public VXRLTranslation GetTranslation()
        {
            // Precedence: the custom name first, then the salinity text, then the translation key,
            // then the display name, and last the internal name.
            if (!customName.IsNullOrEmpty()) return VXRLTranslation.AsPlainText(customName);
            if (useSalinity && salinity > 0 && !string.IsNullOrEmpty(salinityTranslationKey))
            {
                // Salinity is shown as a percentage parameter. For example, 0.035 becomes "3.5%",
                // formatted with the current culture.
                return new VXRLTranslation(salinityTranslationKey).WithParameters(new []{(VXRLTranslation) $"{salinity * 100}%"});
            }

            // Without a translation key the plain text falls back to the internal name, including
            // any braced init data, when displayName is empty.
            return string.IsNullOrEmpty(translationKey) ? VXRLTranslation.AsPlainText(displayName.IsNullOrEmpty() ? GetInternalName() : displayName) : new VXRLTranslation(translationKey);
        }

        public string GetInternalName() => internalName + _initializationData;

        public Material GetMaterial()
        {
            // A generic material is requested from the FluidManager instance for the configured
            // colour.
            return usesCustomMaterial ? customMaterial : FluidManager.Instance.GetColoredMaterial(genericMaterialColor);
        }

        /// <summary>
        /// Returns true only when no custom material is used. The colour is written out even when
        /// the result is false.
        /// </summary>
        public bool TryGetMaterialColor(out Color val)
        {
            val = genericMaterialColor;
            return !usesCustomMaterial;
        }

        public bool TryGetPh(out float val)
        {
            val = ph;
            return usePH;
        }

        public bool TryGetSalinity(out float val)
        {
            val = salinity;
            return useSalinity;
        }

        public bool TryGetDensity(out float val)
        {
            val = density;
            return useDenisty;
        }

        public bool TryGetFreezingPoint(out float val)
        {
            val = freezingPoint;
            return canFreeze;
        }

        public bool TryGetBoilingPoint(out float val)
        {
            val = boilingPoint;
            return canBoil;
        }

        public bool TryGetCustomSound(out AudioClip val)
        {
            val = customSound;
            // The clip converts to bool through Unity's object check, so this is false when no
            // clip is assigned.
            return customSound;
        }

        public enum MaterialPhase
        {
            SOLID,
            LIQUID,
            GAS
        }

        /// <summary>
        /// Both bounds are inclusive, and freezing is checked first, so SOLID wins if both
        /// conditions hold. With a freezing point of 0 and a boiling point of 100: -5 gives SOLID,
        /// 50 gives LIQUID, and 100 gives GAS.
        /// </summary>
        public MaterialPhase GetPhase(float temp)
        {
            if (canFreeze && temp <= freezingPoint) return MaterialPhase.SOLID;
            if (canBoil && temp >= boilingPoint) return MaterialPhase.GAS;

            return MaterialPhase.LIQUID;
        }
    }
}
