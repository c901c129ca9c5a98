/*
 * Fills a physics HUD each frame from DarkMatterActivity. Dark energy is the clamped universe
 * scale and gravity is its complement. These are shown as a translated level label, a percentage,
 * a scaled cosmological constant and an expansion velocity. Each value is colored by phase
 * thresholds. The universe's fate drives a translated status line that pulses unless the fate is
 * stable. Translation runs only when the chosen key changes, while the numeric texts are rewritten
 * every frame.
 */
using UnityEngine;
using TMPro;

public class UniverseHUD : MonoBehaviour
{
	[Header("Dependencies")]
	[SerializeField] private DarkMatterActivity darkMatterActivity;

	[Header("HUD Text References")]
	[SerializeField] private TMP_Text darkEnergyText;
	[SerializeField] private TMP_Text gravityText;
	[SerializeField] private TMP_Text lambdaText;
	[SerializeField] private TMP_Text expansionVelocityText;
	[SerializeField] private TMP_Text universeStateText;

	[Header("Color Settings")]
	[SerializeField] private Color phase1Color = new Color32(0x72, 0xFF, 0x00, 0xFF); // Bright green
	[SerializeField] private Color phase2Color = new Color32(0xFF, 0xB1, 0x00, 0xFF); // Amber
	[SerializeField] private Color phase3Color = new Color32(0xFF, 0x00, 0x14, 0xFF); // Red

	[Header("Cosmological Constant Settings")]
	[SerializeField] private double maxLambda; // in 1/m^2

	[Header("Phase Thresholds")]
	private const float DARK_ENERGY_PHASE2_THRESHOLD = 0.570f;
	private const float DARK_ENERGY_PHASE3_THRESHOLD = 0.814f;
	private const float GRAVITY_PHASE2_THRESHOLD = 0.600f;
	private const float GRAVITY_PHASE3_THRESHOLD = 0.200f;

	/// <summary>
	/// Compared with the new key each frame, so translation runs only on a change.
	/// </summary>
	private string latestDarkEnergyKey = "";

	[Header("Panel Labels")]
	[SerializeField] private TMP_Text[] scanningLabels = new TMP_Text[4];
	private const int MAX_DOTS = 8;
	private const float DOTS_PER_SECOND = 2f;

	private float pulseTimer;

	private string latestCosmicFateKey = "";

	void Update()
	{
		if (darkMatterActivity == null) return;

		// The clamp to 0..1 keeps gravity in 0..1 too; scale 0.7 gives gravity 0.3, shown as
		// 30.0%.
		float darkEnergy = Mathf.Clamp01(darkMatterActivity.GetUniverseScale());
		float gravity = 1.0f - darkEnergy;
		float expansionVelocity = darkMatterActivity.GetExpansionVelocity();

		// Update texts
		string prevDarkEnergyKey = latestDarkEnergyKey;
		latestDarkEnergyKey = GetDarkEnergyKey(darkEnergy);

		if (prevDarkEnergyKey != latestDarkEnergyKey)
			VXRLTranslationHandler.TranslateImmediate(darkEnergyText, new VXRLTranslation(latestDarkEnergyKey).WithUppercase());

		gravityText.text = $"{(100f * gravity):F1}%";
		lambdaText.text = $"Λ = {FormatScientific(darkEnergy * maxLambda)} 1/m²";
		expansionVelocityText.text = $"v = {expansionVelocity:F3}";

		// Update color states
		darkEnergyText.color = GetPhaseColor(darkEnergy, DARK_ENERGY_PHASE2_THRESHOLD, DARK_ENERGY_PHASE3_THRESHOLD);
		// Gravity falls as dark energy rises, so invert makes it red below 0.2 and amber below
		// 0.6; gravity 0.35 is amber.
		gravityText.color = GetPhaseColor(gravity, GRAVITY_PHASE2_THRESHOLD, GRAVITY_PHASE3_THRESHOLD, invert: true);
		expansionVelocityText.color = darkEnergyText.color; // matching behavior

		// Update dot scanning
		AnimateScanningLabels();

		// Update Cosmic Fate
		string prevFateKey = latestCosmicFateKey;
		UpdateCosmicFate();

		if (prevFateKey != latestCosmicFateKey)
			VXRLTranslationHandler.TranslateImmediate(universeStateText, latestCosmicFateKey);
	}

	private void UpdateCosmicFate()
	{
		CosmicFate fate = darkMatterActivity.GetCosmicFate();
		bool isStable = fate == CosmicFate.Stable;

		// A fate outside these four cases leaves the previous key in place.
		switch (fate)
		{
			case CosmicFate.Stable: latestCosmicFateKey = "particle_physics_dark_energy_stable"; break;
			case CosmicFate.BigCrunch: latestCosmicFateKey = "particle_physics_dark_energy_big_crunch"; break;
			case CosmicFate.HeatDeath: latestCosmicFateKey = "particle_physics_dark_energy_heat_death"; break;
			case CosmicFate.BigRip: latestCosmicFateKey = "particle_physics_dark_energy_big_rip"; break;
		}

		if (isStable)
		{
			universeStateText.color = phase1Color;
		}
		else
		{
			// The timer advances only while the fate is not stable and is never reset. PingPong
			// over 1.0 at 2 units per second fades the text out and back in once per second.
			pulseTimer += Time.deltaTime * DOTS_PER_SECOND;
			float alpha = Mathf.PingPong(pulseTimer, 1.0f);
			Color color = phase3Color;
			color.a = alpha;
			universeStateText.color = color;
		}
	}

	private string GetDarkEnergyKey(float darkEnergy)
	{
		// The comparisons are strictly greater than, so exactly 0.814 is medium and exactly 0.570
		// is low.
		if (darkEnergy > DARK_ENERGY_PHASE3_THRESHOLD) return "common_high";
		if (darkEnergy > DARK_ENERGY_PHASE2_THRESHOLD) return "common_medium";
		return "common_low";
	}

	private string FormatScientific(double value)
	{
		// Zero needs its own case because Log10(0) is negative infinity.
		if (value == 0) return "0";
		// For 0.00345, Log10 is about −2.46, so the floor gives exponent −3, mantissa 3.45 and the
		// output 3.45e-3. A negative value keeps its sign in the mantissa.
		int exponent = (int)System.Math.Floor(System.Math.Log10(System.Math.Abs(value)));
		double mantissa = value / System.Math.Pow(10, exponent);
		return $"{mantissa:F2}e{exponent}";
	}

	/// <summary>
	/// Without invert, values above threshold3 get phase 3 and values above threshold2 get phase 2.
	/// With invert, both tests become below, so threshold3 must be the more extreme bound in either
	/// direction.
	/// </summary>
	private Color GetPhaseColor(float value, float threshold2, float threshold3, bool invert = false)
	{
		if (invert)
		{
			if (value < threshold3) return phase3Color;
			if (value < threshold2) return phase2Color;
		}
		else
		{
			if (value > threshold3) return phase3Color;
			if (value > threshold2) return phase2Color;
		}
		return phase1Color;
	}

	// Animates the 0–8 dot "...." string used on panel labels
	private void AnimateScanningLabels()
	{
		// At Time.time 5.3, the floor of 10.6 is 10 and 10 % 9 gives 1 dot. The cycle has nine
		// steps at two per second, so it repeats every 4.5 seconds.
		int dotCount = Mathf.FloorToInt(Time.time * DOTS_PER_SECOND) % (MAX_DOTS + 1);
		string dotString = new string('.', dotCount);

		for (int i = 0; i < scanningLabels.Length; i++)
		{
			// Null slots in the array are skipped.
			if (scanningLabels[i] != null)
				scanningLabels[i].text = dotString;
		}
	}
}
