/*
 * While worn, this HUD rewrites the problem text on robots riding a conveyor belt, replacing each
 * variable with its solution value in a coloured tag, and each reveal costs one charge. Activation
 * fades the canvas in and then the tint out, subscribes to the belt's enter and exit events, and
 * reveals the robots already on the belt. Deactivation unsubscribes, puts back the text saved at
 * reveal time and clears the reveal ledger. When the last charge is spent, the HUD depletes for
 * good: it stops listening, plays a sound, and fades the canvas out after a delay, leaving
 * revealed text on the robots. RefreshUI keeps the battery bars and their colour blend in step
 * with the remaining charges.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using NaughtyAttributes;

public class AlgebraGlassesHUD : MonoBehaviour
{
    [Header("Refs")]
    [SerializeField] private ConveyorBeltPhysics conveyorBelt;

    [Header("Battery")]
    [SerializeField] private Image batteryImage;
    [SerializeField] private Image[] batteryBars;

    /// <summary>
    /// Starting charge count, copied into chargesRemaining in Awake. It is also the divisor for the
    /// battery colour fraction in RefreshUI.
    /// </summary>
    [SerializeField, Min(1)] private int maxCharges = 4;

    [SerializeField] private Image tint;

    [SerializeField, Min(0.01f)] private float canvasFadeInDuration = 0.25f;
    [SerializeField, Min(0.01f)] private float tintFadeOutDuration = 0.35f;

    [Header("Depletion")]
    [SerializeField, Min(0f)] private float depletedHideDelay = 5f;
    [SerializeField, Min(0.01f)] private float depletedFadeOutDuration = 0.35f;

    [SerializeField] private CanvasGroup canvasGroup;

    [Header("Audio")]
    [SerializeField] private AudioSource activateAudio;
    [SerializeField] private AudioSource depletedAudio;
    [SerializeField] private AudioSource revealAudio;

    private Coroutine depletedRoutine;
    private Coroutine hudFadeRoutine;

    /// <summary>
    /// Keyed by robot plus its ProblemToken. A robot whose problem changes gets a new token and can
    /// be revealed, and charged, again within the same wear. The same pair is never charged twice.
    /// </summary>
    private readonly HashSet<(AlgebraRobot robot, int token)> revealedThisWear = new HashSet<(AlgebraRobot, int)>();
    /// <summary>
    /// Holds the text each robot showed before its reveal, so RestoreAll can put it back. It is
    /// emptied on activation and after a restore.
    /// </summary>
    private readonly Dictionary<AlgebraRobot, string> originalProblemText = new Dictionary<AlgebraRobot, string>(8);

    private int chargesRemaining;
    private bool isActive;
    private bool isDepleted;

    /// <summary>
    /// Authored tint alpha, captured in Awake. The reset returns the tint to it and the fade-out
    /// starts from it.
    /// </summary>
    private float cachedTintAlpha = 1f;

    private void Awake()
    {
        // Charges are set only here and only ever decremented afterwards, so depletion lasts for
        // the component's lifetime.
        chargesRemaining = maxCharges;

        if (tint != null) cachedTintAlpha = tint.color.a;

        // Start state is an invisible canvas with the tint at its authored alpha.
        ResetHudVisualsImmediate();
        RefreshUI();
    }

    private void OnDisable()
    {
        Unhook();
        StopAllHudRoutines();
    }

    private void ResetHudVisualsImmediate()
    {
        if (canvasGroup != null) canvasGroup.alpha = 0f;

        if (tint != null)
        {
            var c = tint.color;
            c.a = cachedTintAlpha;
            tint.color = c;
        }
    }

    [Button]
    public void ActivateHUD()
    {
        // A depleted HUD can never be worn again. A second activation while already active is
        // ignored, so the ledger is not wiped mid-wear.
        if (isDepleted) return;
        if (isActive) return;

        isActive = true;

        // New wear session = new ledger
        revealedThisWear.Clear();
        originalProblemText.Clear();

        if (depletedRoutine != null)
        {
            StopCoroutine(depletedRoutine);
            depletedRoutine = null;
        }

        ResetHudVisualsImmediate();

        if (activateAudio != null) activateAudio.Play();

        if (hudFadeRoutine != null) StopCoroutine(hudFadeRoutine);
        // Any running fade is replaced, so repeated activations don't stack fades on the same
        // canvas.
        hudFadeRoutine = StartCoroutine(HudVisualRoutine());

        // Subscribing before the sweep means robots that enter later are handled by
        // HandleRobotEnteredBelt, and the sweep covers robots already present.
        Hook();

        if (conveyorBelt != null)
        {
            // Fills the reused buffer. The loop stops as soon as charges run out: with 2 charges
            // and 3 robots, two are revealed and the third keeps its text.
            conveyorBelt.GetRobotsOnBeltNonAlloc(robotBuffer);
            for (int i = 0; i < robotBuffer.Count && chargesRemaining > 0; i++)
                RevealRobot(robotBuffer[i]);
        }

        RefreshUI();

        // Spending the last charge during activation depletes at once. The fade-in is stopped and
        // the delayed hide routine takes over.
        if (chargesRemaining <= 0)
            DepletePermanently();
    }

    [Button]
    public void DeactivateHUD()
    {
        if (!isActive) return;

        isActive = false;
        Unhook();

        // Stopping the fades before the reset makes the canvas vanish instantly, even if it was
        // halfway through fading in.
        StopAllHudRoutines();
        ResetHudVisualsImmediate();

        if (!isDepleted)
            RestoreAll();

        // key detail: clearing here is what re-enables "first time robot enters belt" next equip.
        revealedThisWear.Clear();

        RefreshUI();
    }

    /// <summary>
    /// Runs in order: canvas alpha from 0 to 1, then tint alpha from its cached value to 0. The
    /// handle is cleared at the end so other code can tell the fade has finished.
    /// </summary>
    private IEnumerator HudVisualRoutine()
    {
        if (canvasGroup != null)
            yield return FadeCanvasGroup(canvasGroup, 0f, 1f, canvasFadeInDuration);

        if (tint != null)
            yield return FadeImageAlpha(tint, cachedTintAlpha, 0f, tintFadeOutDuration);

        hudFadeRoutine = null;
    }

    private void DepletePermanently()
    {
        // Guards against running twice, because both the activation sweep and the belt handler can
        // reach this.
        if (isDepleted) return;

        isDepleted = true;
        isActive = false;

        // Unhooking stops further belt entries from revealing or restoring anything.
        Unhook();

        if (hudFadeRoutine != null)
        {
            StopCoroutine(hudFadeRoutine);
            hudFadeRoutine = null;
        }

        // The old colour lerp is stopped here; RefreshUI below starts a new one that, because
        // isDepleted is now set, blends everything to the empty colour.
        if (batteryColorRoutine != null)
        {
            StopCoroutine(batteryColorRoutine);
            batteryColorRoutine = null;
        }

        if (depletedAudio != null)
            depletedAudio.Play();

        if (depletedRoutine != null) StopCoroutine(depletedRoutine);
        depletedRoutine = StartCoroutine(DepletedHideRoutine());

        RefreshUI();
    }

    private IEnumerator DepletedHideRoutine()
    {
        // Waits the delay, then fades from whatever alpha the interrupted fade-in had reached down
        // to 0.
        if (depletedHideDelay > 0f)
            yield return new WaitForSeconds(depletedHideDelay);

        if (canvasGroup != null)
            yield return FadeCanvasGroup(canvasGroup, canvasGroup.alpha, 0f, depletedFadeOutDuration);

        depletedRoutine = null;
    }

    /// <summary>
    /// Linear fade driven by Time.deltaTime, with alpha snapped to the end value after the loop. At
    /// 60 fps a 0.25 s fade takes about 15 frames.
    /// </summary>
    private static IEnumerator FadeCanvasGroup(CanvasGroup cg, float from, float to, float duration)
    {
        if (cg == null) yield break;

        cg.alpha = from;
        float t = 0f;
        while (t < duration)
        {
            t += Time.deltaTime;
            cg.alpha = Mathf.Lerp(from, to, Mathf.Clamp01(t / duration));
            yield return null;
        }
        cg.alpha = to;
    }

    /// <summary>
    /// Changes only the alpha channel. The colour is read each frame, so RGB changes made elsewhere
    /// during the fade are kept.
    /// </summary>
    private static IEnumerator FadeImageAlpha(Image img, float from, float to, float duration)
    {
        if (img == null) yield break;

        var c = img.color;
        c.a = from;
        img.color = c;

        float t = 0f;
        while (t < duration)
        {
            t += Time.deltaTime;
            c = img.color;
            c.a = Mathf.Lerp(from, to, Mathf.Clamp01(t / duration));
            img.color = c;
            yield return null;
        }

        c = img.color;
        c.a = to;
        img.color = c;
    }

    private void StopAllHudRoutines()
    {
        if (hudFadeRoutine != null) { StopCoroutine(hudFadeRoutine); hudFadeRoutine = null; }
        if (batteryColorRoutine != null) { StopCoroutine(batteryColorRoutine); batteryColorRoutine = null; }
        if (depletedRoutine != null) { StopCoroutine(depletedRoutine); depletedRoutine = null; }
    }

    /// <summary>
    /// Removing each handler before adding it keeps repeated Hook calls from subscribing the same
    /// handler twice.
    /// </summary>
    private void Hook()
    {
        if (conveyorBelt == null) return;

        conveyorBelt.OnRobotEnteredBelt -= HandleRobotEnteredBelt;
        conveyorBelt.OnRobotEnteredBelt += HandleRobotEnteredBelt;

        conveyorBelt.OnRobotExitedBelt -= HandleRobotExitedBelt;
        conveyorBelt.OnRobotExitedBelt += HandleRobotExitedBelt;
    }

    private void Unhook()
    {
        if (conveyorBelt == null) return;

        conveyorBelt.OnRobotEnteredBelt -= HandleRobotEnteredBelt;
        conveyorBelt.OnRobotExitedBelt -= HandleRobotExitedBelt;
    }

    /// <summary>
    /// Charges are checked both before and after the reveal, so the reveal that spends the last
    /// charge triggers depletion in the same call.
    /// </summary>
    private void HandleRobotEnteredBelt(AlgebraRobot robot)
    {
        if (!isActive || isDepleted) return;
        if (chargesRemaining <= 0) { DepletePermanently(); return; }

        if (RevealRobot(robot))
            RefreshUI();

        if (chargesRemaining <= 0)
            DepletePermanently();
    }

    private void HandleRobotExitedBelt(AlgebraRobot robot)
    {
        // Optional: forget this robot while NOT wearing HUD (less memory / cleaner restore)
        if (!isActive && !isDepleted && robot != null)
            originalProblemText.Remove(robot);
    }

    /// <summary>
    /// Returns true only when a charge was spent. It returns false with no side effects for a null
    /// robot, no charges, no display, or a (robot, token) pair already revealed this wear.
    /// </summary>
    private bool RevealRobot(AlgebraRobot robot)
    {
        if (robot == null) return false;
        if (chargesRemaining <= 0) return false;

        var display = robot.problemDisplay;
        if (display == null) return false;

        int token = robot.ProblemToken;

        if (revealedThisWear.Contains((robot, token)))
            return false;

        // store original ON REVEAL so it never gets overwritten by the solved text
        originalProblemText[robot] = display.CurrentText;

        // show solved version
        string solvedText = BuildRevealedProblemText(display.CurrentText, robot.Problem);
        // The saved original is the text before this replacement, so a later restore shows the
        // unsolved problem.
        display.SetProblem(solvedText);
        robot.RevealAnswerRevealedIndicator(true);
        revealAudio.Play();
        // Logs the original problem text, not the solved text, to the lab report with a timestamp.
        LabReport.Instance.AddWithTimeStamp("Revealed answer to the following equation using cyber glasses: " + robot.Problem.ProblemText);
        revealedThisWear.Add((robot, token));
        // The charge is spent only after the display, indicator, audio, log and ledger updates
        // have run.
        chargesRemaining--;

        return true;
    }

    /// <summary>
    /// Restores saved text through the display found with GetComponentInChildren, including
    /// inactive children. Destroyed robots, which compare equal to null in Unity, are skipped. The
    /// map is emptied afterwards.
    /// </summary>
    private void RestoreAll()
    {
        foreach (var kvp in originalProblemText)
        {
            var robot = kvp.Key;
            if (robot == null) continue;

            var display = robot.GetComponentInChildren<RobotProblemDisplay>(true);
            if (display == null) continue;

            display.SetProblem(kvp.Value);
        }

        originalProblemText.Clear();
    }

    private Coroutine batteryColorRoutine;
    [SerializeField] private Color batteryFullColor = new Color(0.2f, 1f, 0.3f, 1f);
    [SerializeField] private Color batteryEmptyColor = new Color(1f, 0.25f, 0.25f, 1f);
    [SerializeField, Min(0.01f)] private float batteryColorLerpDuration = 0.2f;

    /// <summary>
    /// Bar i stays visible while i &lt; chargesRemaining: with 4 bars and 2 charges, bars 0 and 1
    /// show. Every bar and the battery image hide once depleted.
    /// </summary>
    private void RefreshUI()
    {
        if (batteryBars != null)
        {
            for (int i = 0; i < batteryBars.Length; i++)
            {
                if (batteryBars[i] == null) continue;
                batteryBars[i].enabled = !isDepleted && i < chargesRemaining;
            }
        }

        if (batteryImage != null)
            batteryImage.enabled = !isDepleted;

        // Fraction of charges left: 2 of 4 gives 0.5, a colour halfway between empty and full.
        // Each call restarts the colour lerp toward the new target.
        float t01 = maxCharges <= 0 ? 0f : Mathf.Clamp01((float)chargesRemaining / maxCharges);
        Color target = Color.Lerp(batteryEmptyColor, batteryFullColor, t01);

        if (batteryColorRoutine != null) StopCoroutine(batteryColorRoutine);
        batteryColorRoutine = StartCoroutine(LerpBatteryColors(target, batteryColorLerpDuration));
    }

    /// <summary>
    /// Start colours are captured once, so an interrupted lerp continues from the current colours
    /// instead of jumping. The battery image and every bar blend toward one shared target.
    /// </summary>
    private IEnumerator LerpBatteryColors(Color target, float duration)
    {
        if (isDepleted) target = batteryEmptyColor;

        Color startBattery = batteryImage != null ? batteryImage.color : Color.white;

        Color[] startBars = null;
        if (batteryBars != null)
        {
            startBars = new Color[batteryBars.Length];
            for (int i = 0; i < batteryBars.Length; i++)
                startBars[i] = batteryBars[i] != null ? batteryBars[i].color : Color.white;
        }

        float t = 0f;
        while (t < duration)
        {
            t += Time.deltaTime;
            float a = Mathf.Clamp01(t / duration);

            if (batteryImage != null)
                batteryImage.color = Color.Lerp(startBattery, target, a);

            if (batteryBars != null)
            {
                for (int i = 0; i < batteryBars.Length; i++)
                {
                    if (batteryBars[i] == null) continue;
                    batteryBars[i].color = Color.Lerp(startBars[i], target, a);
                }
            }

            yield return null;
        }

        if (batteryImage != null) batteryImage.color = target;

        if (batteryBars != null)
        {
            for (int i = 0; i < batteryBars.Length; i++)
            {
                if (batteryBars[i] == null) continue;
                batteryBars[i].color = target;
            }
        }

        batteryColorRoutine = null;
    }

    /// <summary>
    /// For each variable in VarsUsed, standalone occurrences of its letter become the solution in
    /// parentheses inside a colour tag. For example, "2x+3=9" with x = 3 becomes "2(3)+3=9" with
    /// the "(3)" wrapped in the tag.
    /// </summary>
    private string BuildRevealedProblemText(string baseText, AlgebraProblemGenerator.ProblemContext ctx)
    {
        // Null or empty text, or a problem with no VarsUsed, comes back unchanged.
        if (string.IsNullOrEmpty(baseText)) return baseText;

        string result = baseText;

        // Only replace variables that actually existed in this coefficient set.
        // (Your ctx.VarsUsed should be the non-skipped variables.)
        if (ctx.VarsUsed == null || ctx.VarsUsed.Length == 0) return result;

        for (int i = 0; i < ctx.VarsUsed.Length; i++)
        {
            var v = ctx.VarsUsed[i];

            float val = GetSolutionValue(v, ctx.UniqueSolution);
            string valStr = FormatSolution(val);

            // map Var enum -> char in expression
            char varChar = VarToChar(v);

            // replacement text
            string paren = $"<color=#{solutionColorHex}>({valStr})</color>";

            result = ReplaceVarCharWithParenValue(result, varChar, paren);
        }

        return result;
    }

    /// <summary>
    /// A Var other than X, Y or Z yields 0, and VarToChar maps it to 'x'.
    /// </summary>
    private static float GetSolutionValue(AlgebraProblemGenerator.Var v, AlgebraProblemGenerator.Solution3 sol)
    {
        return v switch
        {
            AlgebraProblemGenerator.Var.X => sol.X,
            AlgebraProblemGenerator.Var.Y => sol.Y,
            AlgebraProblemGenerator.Var.Z => sol.Z,
            _ => 0f
        };
    }

    private static char VarToChar(AlgebraProblemGenerator.Var v)
    {
        return v switch
        {
            AlgebraProblemGenerator.Var.X => 'x',
            AlgebraProblemGenerator.Var.Y => 'y',
            AlgebraProblemGenerator.Var.Z => 'z',
            _ => 'x'
        };
    }

    /// <summary>
    /// Values within 0.0001 of an integer print as that integer, so 2.99995 gives "3". Other values
    /// print with up to three decimals in the current culture, so 1.5 gives "1.5" and 0.33333 gives
    /// "0.333".
    /// </summary>
    private static string FormatSolution(float value)
    {
        float r = Mathf.Round(value);
        if (Mathf.Abs(value - r) < 0.0001f)
            return ((int)r).ToString();

        // allow decimals if ever needed
        return value.ToString("0.###");
    }

    // Replaces a standalone var char (x|y|z) but NOT inside words or inside tags like <color=...>
    private static string ReplaceVarCharWithParenValue(string input, char varCharLower, string valueStr)
    {
        // Both cases of the letter are matched. An occurrence is standalone when neither neighbour
        // is a letter; digits, operators, brackets and the string edges all count as non-letters.
        // So the x in "2x+y" is replaced, but the x in "max" is not.
        if (string.IsNullOrEmpty(input)) return input;

        // handle both 'x' and 'X' (shouldn't need X, but safe)
        varCharLower = char.ToLowerInvariant(varCharLower);
        char varCharUpper = char.ToUpperInvariant(varCharLower);

        // Build a new string using a simple pass with bounds checks.
        // Replaces any single occurrence not surrounded by letters.
        // Does not filter by commas/spaces — so output is "(7)" not ", (7), ".
        var sb = (System.Text.StringBuilder)null;

        // first pass: count (no alloc if none found)
        bool found = false;

        // The first pass only looks for one standalone occurrence. If there is none, the input is
        // returned without allocating a builder.
        for (int i = 0; i < input.Length; i++)
        {
            char c = input[i];
            if (c != varCharLower && c != varCharUpper) continue;

            char prev = i > 0 ? input[i - 1] : '\0';
            char next = i < input.Length - 1 ? input[i + 1] : '\0';

            bool prevIsLetter = prev != '\0' && char.IsLetter(prev);
            bool nextIsLetter = next != '\0' && char.IsLetter(next);

            if (prevIsLetter || nextIsLetter) continue;

            found = true;
            break;
        }

        if (!found)
            return input;

        // Starts a little larger than the input because each replacement is longer than one
        // character; the builder grows as needed.
        sb = new System.Text.StringBuilder(input.Length + 16);

        for (int i = 0; i < input.Length; i++)
        {
            char c = input[i];

            if (c == varCharLower || c == varCharUpper)
            {
                char prev = i > 0 ? input[i - 1] : '\0';
                char next = i < input.Length - 1 ? input[i + 1] : '\0';

                bool prevIsLetter = prev != '\0' && char.IsLetter(prev);
                bool nextIsLetter = next != '\0' && char.IsLetter(next);

                // Each standalone occurrence is replaced by the whole value string, and every
                // other character is copied as is.
                if (!prevIsLetter && !nextIsLetter)
                {
                    sb.Append(valueStr); // uses your per-robot valueStr
                    continue;
                }
            }

            sb.Append(c);
        }

        return sb.ToString();
    }

    /// <summary>
    /// Reused by ActivateHUD so sweeping the belt does not allocate a new list on each activation.
    /// </summary>
    private readonly List<AlgebraRobot> robotBuffer = new List<AlgebraRobot>(16);

    /// <summary>
    /// Hex colour without the '#', which BuildRevealedProblemText adds inside the colour tag.
    /// </summary>
    [SerializeField] private string solutionColorHex = "FFD24A";

    private struct RevealKey
    {
        public AlgebraRobot robot;
        public int token;

        public RevealKey(AlgebraRobot r, int t)
        {
            robot = r;
            token = t;
        }
    }
}
