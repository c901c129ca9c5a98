/*
 * Generates small systems of linear equations in up to three unknowns, each with exactly one
 * integer answer inside a per-variable cap. GenerateProblem reads a difficulty profile, picks the
 * unknowns and a target answer first, then builds one equation per unknown from templates so that
 * the target satisfies every equation by construction. Each built set is checked against profile
 * bounds, brute-forced over the whole answer range to prove the answer is unique, and scored for
 * mental load. After 160 failed attempts it returns a fixed single-variable equation instead. All
 * randomness comes from one shared System.Random, and the inspector toggles for caps and negative
 * answers are reread on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NaughtyAttributes;

using UnityEngine;

public class AlgebraProblemGenerator : MonoBehaviour
{
    #region ENUMS
    public enum DifficultyLevel { VeryEasy, Easy, Medium, Hard, Expert }
    public enum Var { X, Y, Z }

    /// <summary>
    /// Equation shapes; PickTemplate offers only those matching the number of unknowns, and
    /// TryBuildTemplate fills in the numbers.
    /// </summary>
    private enum Template
    {
        OneVar_AxPlusK_Equals_C,
        OneVar_BothSides,
        TwoVar_AxPlusBy_Equals_C,
        TwoVar_AxPlusByPlusK_Equals_C,
        ThreeVar_Sum_Equals_C
    }

    /// <summary>
    /// Counts of expression sides that mention each unknown, filled by
    /// ProblemContext.GetVariableUsage.
    /// </summary>
    public struct VariableUsageCount
    {
        public int xTerms, yTerms, zTerms;
        public int TotalTerms => xTerms + yTerms + zTerms;
    }
    #endregion

    #region STRUCTS
    /// <summary>
    /// An assignment of all three unknowns; PickSolution, IsValidSolution and the enumerator keep
    /// unknowns a problem does not use at 0.
    /// </summary>
    [Serializable]
    public struct Solution3
    {
        public int X;
        public int Y;
        public int Z;

        /// <summary>
        /// Any Var other than X or Y falls through to Z.
        /// </summary>
        public int Get(Var v)
            => v switch
            {
                Var.X => X,
                Var.Y => Y,
                _ => Z
            };
    }

    /// <summary>
    /// Both sides of an equation use this shape, so a side can hold unknowns, a constant or both;
    /// an equation holds when LHS.Eval equals RHS.Eval.
    /// </summary>
    [Serializable]
    public struct LinearExpression
    {
        // Unified representation: aX*X + aY*Y + aZ*Z + k
        public int aX, aY, aZ, k;

        /// <summary>
        /// Example: aX = 3, k = 5 with X = 4 gives 17.
        /// </summary>
        public int Eval(in Solution3 s)
            => (aX * s.X) + (aY * s.Y) + (aZ * s.Z) + k;

        /// <summary>
        /// Largest coefficient magnitude, ignoring the constant; ValidateEquation compares it to
        /// the profile cap, and the load score adds points for it.
        /// </summary>
        public int MaxCoeffAbs()
            => Math.Max(Math.Max(Math.Abs(aX), Math.Abs(aY)), Math.Abs(aZ));

        /// <summary>
        /// Counts unknown terms but not the constant, and only for unknowns listed in varsUsed, so
        /// 2X + 7 counts as one term.
        /// </summary>
        public int TermCount(Var[] varsUsed)
        {
            int c = 0;
            foreach (var v in varsUsed)
            {
                int coeff = (v == Var.X) ? aX : (v == Var.Y) ? aY : aZ;
                if (coeff != 0) c++;
            }
            return c;
        }
    }
    #endregion

    #region PROBLEM CONTEXT
    /// <summary>
    /// GenerateProblem fills ProblemText and ClientBrief only after the load check passes;
    /// TryBuildProblem sets the other fields.
    /// </summary>
    [Serializable]
    public struct ProblemContext
    {
        public List<AlgebraEquation> Equations;

        public Var[] VarsUsed;              // which variables exist in this problem
        public Solution3 UniqueSolution;    // guaranteed unique across the set (in generator family)

        public string ProblemText;          // equations only
        public string ClientBrief;          // player-facing words

        /// <summary>
        /// For each unknown, tallies how many sides have a nonzero coefficient for it: 3X + 5 = 2X
        /// + 8 gives xTerms 2 and TotalTerms 2.
        /// </summary>
        public VariableUsageCount GetVariableUsage()
        {
            var o = default(VariableUsageCount);
            for (int i = 0; i < Equations.Count; i++)
            {
                AddExpr(ref o, Equations[i].LHS);
                AddExpr(ref o, Equations[i].RHS);
            }
            return o;
        }

        private static void AddExpr(ref VariableUsageCount c, LinearExpression e)
        {
            if (e.aX != 0) c.xTerms++;
            if (e.aY != 0) c.yTerms++;
            if (e.aZ != 0) c.zTerms++;
        }
    }

    /// <summary>
    /// The builders compute the right side from the target answer, so the target always balances
    /// the equation.
    /// </summary>
    [Serializable]
    public struct AlgebraEquation
    {
        public LinearExpression LHS;
        public LinearExpression RHS;

        // Optional convenience for debugging / copying from inspector
        [NonSerialized] public string EquationText;
    }
    #endregion

    #region INSPECTOR
    /// <summary>
    /// Selects the GetProfile entry used by generation and by IsValidSolution; at runtime, change
    /// it through SetDifficulty so the random source is reset too.
    /// </summary>
    [Header("Difficulty")]
    [SerializeField] private DifficultyLevel difficulty;

    /// <summary>
    /// Per-unknown cap while allowAnswersUpTo10 is off; GetMaxAnswerPerVar may lower it further
    /// through the buildable-total limit.
    /// </summary>
    [SerializeField, Min(1)] private int lockedMaxAnswer = 5;

    [SerializeField, Min(1)] private int unlockedMaxAnswer = 10;

    /// <summary>
    /// Chooses between lockedMaxAnswer and unlockedMaxAnswer on each GetMaxAnswerPerVar call.
    /// </summary>
    [Header("Answer Range Note (Per-Variable)")]
    [SerializeField] private bool allowAnswersUpTo10 = false;

    /// <summary>
    /// When off, every profile requires answers from 1 to the cap; when on, answers may also run
    /// down to minus the cap, but 0 is never allowed.
    /// </summary>
    [Header("Answer Sign Rules")]
    [SerializeField] private bool allowNegativeAnswers = false;

    /// <summary>
    /// Read only by ResetRng, and only when useDeterministicSeed is on.
    /// </summary>
    [SerializeField] private int seed = 12345;

    /// <summary>
    /// With the defaults the buildable total is 5 * 3 = 15, so this limit does not lower the 5 or
    /// 10 caps.
    /// </summary>
    [Header("Buildability Constraints")]
    [SerializeField] private bool limitSolutionToBuildableTotals = true;

    [SerializeField] private int maxPartValue = 5;
    [SerializeField] private int maxPartsPerSlot = 3;

    /// <summary>
    /// Each profile uses the larger of this value and its own floor (30, 45, 70, 80 or 100) as its
    /// constant bound.
    /// </summary>
    [Header("Equation bounds")]
    [SerializeField] private int maxConstantAbs = 80;

    /// <summary>
    /// Read only in ResetRng, so toggling it takes effect at the next Awake or SetDifficulty.
    /// </summary>
    [Header("Randomness")]
    [SerializeField] private bool useDeterministicSeed = false;

    /// <summary>
    /// At Medium and above, biases answers toward multiples of 5 and even numbers; at every level,
    /// draws constants from multiples of 5 in -20..20.
    /// </summary>
    [Header("Generation behavior")]
    [SerializeField] private bool preferMultiplesOf5Or10 = true;

    /// <summary>
    /// Limits how many hits the uniqueness search records before stopping; TryBuildProblem's
    /// exactly-one test can only tell one solution from several when this is at least 2.
    /// </summary>
    [Header("Solution Enumeration")]
    [SerializeField, Min(1)] private int maxStoredSolutions = 100;

    /// <summary>
    /// Inspector copies of the last button-driven generation, written only by
    /// GenerateProblemContextMenu.
    /// </summary>
    [Header("Public output (last generated)")]
    [TextArea(3, 10)]
    [SerializeField] private string lastProblemText;

    [TextArea(3, 10)]
    [SerializeField] private string lastClientBrief;

    [SerializeField] private int lastSolutionX;
    [SerializeField] private int lastSolutionY;
    [SerializeField] private int lastSolutionZ;

    [SerializeField] private int lastEquationCount;
    [SerializeField] private int lastVarCount;

    /// <summary>
    /// Overwritten by every TryBuildProblem call, including failed ones, and by BuildFallback.
    /// </summary>
    [Header("Debug")]
    [SerializeField] private List<Solution3> lastValidSolutions = new();

    /// <summary>
    /// Shared by every picker; Awake or SetDifficulty must create it before any generation call.
    /// </summary>
    private System.Random _rng;
    #endregion

    #region UNITY LIFECYCLE
    private void Awake()
    {
        ResetRng();
    }

    private void ResetRng()
    {
        // A fixed seed replays the same problem sequence after each reset; otherwise a GUID hash
        // seeds a new sequence.
        _rng = useDeterministicSeed ? new System.Random(seed) : new System.Random(Guid.NewGuid().GetHashCode());
    }
    #endregion

    #region PUBLIC API
    /// <summary>
    /// NaughtyAttributes inspector button: generates one problem, mirrors it into the serialized
    /// fields and logs it.
    /// </summary>
    [Button("Generate Problem (Log)")]
    public void GenerateProblemContextMenu()
    {
        var ctx = GenerateProblem();
        lastProblemText = ctx.ProblemText;
        lastClientBrief = ctx.ClientBrief;
        lastSolutionX = ctx.UniqueSolution.X;
        lastSolutionY = ctx.UniqueSolution.Y;
        lastSolutionZ = ctx.UniqueSolution.Z;
        lastEquationCount = ctx.Equations.Count;
        lastVarCount = ctx.VarsUsed?.Length ?? 0;

        Debug.Log(ctx.ClientBrief);
        Debug.Log(ctx.ProblemText);
        Debug.Log($"Unique Solution: X={ctx.UniqueSolution.X}, Y={ctx.UniqueSolution.Y}, Z={ctx.UniqueSolution.Z}");
        Debug.Log($"Vars: {string.Join(",", ctx.VarsUsed.Select(v => v.ToString()))} | Equations: {ctx.Equations.Count}");
    }

    public ProblemContext GenerateProblem()
    {
        // Built fresh on every call, so changes to allowNegativeAnswers or maxConstantAbs apply
        // immediately.
        var profile = GetProfile(difficulty);

        // Choose variable family first (this makes difficulty feel right)
        var varsUsed = PickVars(profile);

        // Target unique solution (the “whole problem established already” piece)
        var targetSolution = PickSolution(profile, varsUsed);

        // Build equations consistent with the target solution
        int eqCount = varsUsed.Length;

        // Build constrained problems (cap check happens here)
        for (int attempt = 0; attempt < 160; attempt++)
        {
            // The unknowns and the target stay fixed across all attempts; only templates and
            // numbers are redrawn. The target lies in the search range and satisfies every
            // equation, so a unique hit is the target itself.
            if (TryBuildProblem(profile, varsUsed, targetSolution, eqCount, out var ctx))
            {
                // A valid set is still discarded when its load falls outside the band: at Medium,
                // 2X + 5 = 15 scores 3, below the minimum of 6.
                int load = EstimateMentalLoad(ctx, profile);
                if (load >= profile.MinMentalLoadScore && load <= profile.MaxMentalLoadScore)
                {
                    ctx.ClientBrief = BuildClientBrief(ctx, profile);
                    ctx.ProblemText = FormatContext(ctx);
                    return ctx;
                }
            }
        }

        // The fallback reuses the same target answer.
        return BuildFallback(profile, targetSolution);
    }

    /// <summary>
    /// Applies the current difficulty's range rules. x is always checked; y and z are checked only
    /// when the context uses Y or Z, and are otherwise replaced by 0 before evaluation.
    /// </summary>
    public bool IsValidSolution(in ProblemContext ctx, int x, int y = 0, int z = 0)
    {
        var prof = GetProfile(difficulty);

        // With a cap of 5, positive-only mode accepts 1..5; otherwise it accepts -5..-1 and 1..5.
        bool InRange(int v)
        {
            if (prof.RequireNonNegativeSolution) return v >= 1 && v <= GetMaxAnswerPerVar(prof);
            // Allow negatives down to -max, but never 0
            return v != 0 && Math.Abs(v) <= GetMaxAnswerPerVar(prof);
        }

        if (!InRange(x)) return false;
        if (ctx.VarsUsed.Contains(Var.Y) && !InRange(y)) return false;
        if (ctx.VarsUsed.Contains(Var.Z) && !InRange(z)) return false;

        var s = new Solution3 { X = x, Y = ctx.VarsUsed.Contains(Var.Y) ? y : 0, Z = ctx.VarsUsed.Contains(Var.Z) ? z : 0 };

        for (int i = 0; i < ctx.Equations.Count; i++)
        {
            var eq = ctx.Equations[i];
            // A single unbalanced equation rejects the guess.
            if (eq.LHS.Eval(s) != eq.RHS.Eval(s)) return false;
        }
        return true;
    }

    /// <summary>
    /// Also recreates the random source, so with a deterministic seed the problem sequence
    /// restarts.
    /// </summary>
    public void SetDifficulty(DifficultyLevel newDifficulty)
    {
        difficulty = newDifficulty;
        ResetRng();
    }

    // Unlock wiring (drag your ChallengeManager → this generator)
    public void SetAllowAnswersUpTo10(bool enabled)
    {
        // GetMaxAnswerPerVar rereads this on the next generation or check, so it also changes how
        // earlier contexts are validated.
        allowAnswersUpTo10 = enabled;
    }

    public void SetAllowNegativeAnswers(bool enabled)
    {
        // Takes effect at the next GetProfile call, which flips RequireNonNegativeSolution for
        // every level.
        allowNegativeAnswers = enabled;
    }
    #endregion

    #region PROFILE (VISIBLE DIFFICULTY TABLE)
    /// <summary>
    /// Plain data that GetProfile builds anew per call and the generation steps only read.
    /// </summary>
    public class AlgebraProfile
    {
        // Learning level
        public DifficultyLevel Level;

        // One vs two vs three variables
        public int MinVars;
        public int MaxVars;

        // One‑var equations can put X on both sides (Very Easy / Easy / Medium / Hard)
        public bool AllowVarsOnBothSides;

        // Terms per side (sum count)
        public int MaxTermsPerSide;

        // Coeff bounds (single number)
        public int MaxCoeffAbs;

        // Constant bounds
        public int MaxConstantAbs;

        // Keep answers clean for a word problem / training
        public bool RequireNonNegativeSolution;

        // Mental math load (instead of Loop)
        public int MinMentalLoadScore;
        /// <summary>
        /// GenerateProblem accepts a set only when its summed EstimateMentalLoad score lies in this
        /// inclusive range.
        /// </summary>
        public int MaxMentalLoadScore;

        // Probability controls (difficulty knobs)
        public float ChanceTwoVars;
        /// <summary>
        /// Cumulative with ChanceTwoVars: in PickVars, a single draw below ChanceThreeVars gives
        /// three unknowns, and a draw below the sum gives two.
        /// </summary>
        public float ChanceThreeVars;
        /// <summary>
        /// PickTemplate adds the both-sides template with this chance and then picks uniformly from
        /// a two-entry pool, so the per-equation chance is half this value.
        /// </summary>
        public float ChanceOneVarBothSides;
    }

    /// <summary>
    /// Only Hard and Expert can yield more than one unknown, because PickVars returns X alone
    /// whenever MaxVars is 1.
    /// </summary>
    private AlgebraProfile GetProfile(DifficultyLevel level)
    {
        switch (level)
        {
            case DifficultyLevel.VeryEasy:
                return new AlgebraProfile
                {
                    Level = level,
                    MinVars = 1,
                    MaxVars = 1,
                    AllowVarsOnBothSides = false,
                    MaxTermsPerSide = 1,
                    MaxCoeffAbs = 4,
                    MaxConstantAbs = Mathf.Max(30, maxConstantAbs),
                    RequireNonNegativeSolution = !allowNegativeAnswers,
                    MinMentalLoadScore = 1,  // ultra small: 1-only variable present + minimal terms
                    MaxMentalLoadScore = 4,
                    ChanceTwoVars = 0.0f,
                    ChanceThreeVars = 0.0f,
                    ChanceOneVarBothSides = 0.0f
                };

            case DifficultyLevel.Easy:
                return new AlgebraProfile
                {
                    Level = level,
                    MinVars = 1,
                    MaxVars = 1,
                    AllowVarsOnBothSides = false,
                    MaxTermsPerSide = 1,
                    MaxCoeffAbs = 6,
                    MaxConstantAbs = Mathf.Max(45, maxConstantAbs),
                    RequireNonNegativeSolution = !allowNegativeAnswers,
                    MinMentalLoadScore = 3,
                    MaxMentalLoadScore = 7,
                    ChanceTwoVars = 0.0f,
                    ChanceThreeVars = 0.0f,
                    ChanceOneVarBothSides = 0.05f
                };

            case DifficultyLevel.Medium:
                return new AlgebraProfile
                {
                    Level = level,
                    MinVars = 1,
                    MaxVars = 1,
                    AllowVarsOnBothSides = true,
                    MaxTermsPerSide = 2,
                    MaxCoeffAbs = 8,
                    MaxConstantAbs = Mathf.Max(70, maxConstantAbs),
                    RequireNonNegativeSolution = !allowNegativeAnswers,
                    MinMentalLoadScore = 6,
                    MaxMentalLoadScore = 11,
                    ChanceTwoVars = 0.0f,
                    ChanceThreeVars = 0.0f,
                    ChanceOneVarBothSides = 0.25f
                };

            case DifficultyLevel.Hard:
                return new AlgebraProfile
                {
                    Level = level,
                    MinVars = 1,
                    MaxVars = 2,
                    AllowVarsOnBothSides = true,
                    MaxTermsPerSide = 2,
                    MaxCoeffAbs = 10,
                    MaxConstantAbs = Mathf.Max(80, maxConstantAbs),
                    RequireNonNegativeSolution = !allowNegativeAnswers,
                    MinMentalLoadScore = 10,
                    MaxMentalLoadScore = 16,
                    ChanceTwoVars = 0.20f,
                    ChanceThreeVars = 0.0f,
                    ChanceOneVarBothSides = 0.40f
                };

            default: // Expert
                return new AlgebraProfile
                {
                    Level = level,
                    MinVars = 2,
                    MaxVars = 3,
                    AllowVarsOnBothSides = true,
                    MaxTermsPerSide = 2,
                    MaxCoeffAbs = 12,
                    MaxConstantAbs = Mathf.Max(100, maxConstantAbs),
                    RequireNonNegativeSolution = !allowNegativeAnswers,
                    MinMentalLoadScore = 14,
                    MaxMentalLoadScore = 22,
                    ChanceTwoVars = 0.85f,
                    ChanceThreeVars = 0.10f,
                    ChanceOneVarBothSides = 0.55f
                };
        }
    }
    #endregion

    #region CORE GENERATION
    /// <summary>
    /// Returns unknowns in X, Y, Z order, which FormatExpr also follows when printing terms.
    /// </summary>
    private Var[] PickVars(AlgebraProfile p)
    {
        // Very Easy / Easy stay 1 var always.
        if (p.MaxVars == 1) return new[] { Var.X };

        // For Medium/Hard/Expert, mix a bit.
        double r = _rng.NextDouble();

        // 3-var failsafe when allowed
        if (p.MaxVars >= 3 && r < p.ChanceThreeVars) return new[] { Var.X, Var.Y, Var.Z };
        // For Expert, r < 0.10 returned above, r from 0.10 up to 0.95 lands here, and the rest
        // falls through to X alone; Hard gets two unknowns when r < 0.20.
        if (r < (p.ChanceTwoVars + p.ChanceThreeVars)) return new[] { Var.X, Var.Y };

        return new[] { Var.X };
    }

    /// <summary>
    /// Draws each used unknown's magnitude independently in 1..cap; unused unknowns stay 0.
    /// </summary>
    private Solution3 PickSolution(AlgebraProfile p, Var[] varsUsed)
    {
        int x = PickAnswerValue(p);
        int y = varsUsed.Contains(Var.Y) ? PickAnswerValue(p) : 0;
        int z = varsUsed.Contains(Var.Z) ? PickAnswerValue(p) : 0;

        if (!p.RequireNonNegativeSolution)
        {
            // Negative answers are allowed. We pick magnitudes first (to stay in the "clean" band),
            // then randomize the sign.
            if (_rng.NextDouble() < 0.20) x *= -1;
            // Each sign flips on its own 20% draw; flipping an unused 0 leaves it 0.
            if (_rng.NextDouble() < 0.20) y *= -1;
            if (_rng.NextDouble() < 0.20) z *= -1;
        }

        return new Solution3 { X = x, Y = y, Z = z };
    }

    /// <summary>
    /// Builds ONE “problem context” consisting of equations that:
    /// 1) all agree on a single, unique (X,Y,Z) assignment
    /// 2) respect the difficulty profile (terms, coeffs, constants, vars-on-both-sides)
    /// </summary>
    private bool TryBuildProblem(
      AlgebraProfile profile,
      Var[] varsUsed,
      Solution3 targetSolution,
      int equationCount,
      out ProblemContext ctx)
    {
        // Starts from default so the out value is defined on every early return.
        ctx = default;
        ctx.VarsUsed = varsUsed;
        ctx.Equations = new List<AlgebraEquation>(capacity: equationCount);

        // Build each equation
        for (int i = 0; i < equationCount; i++)
        {
            bool built = false;
            // Each slot gets up to 120 draws; a try fails when the template needs an unknown that
            // is not in play, or when a side breaks a bound, such as a computed total above
            // MaxConstantAbs.
            for (int tries = 0; tries < 120 && !built; tries++)
            {
                var template = PickTemplate(profile, varsUsed);

                if (TryBuildTemplate(template, profile, varsUsed, targetSolution, out var eq) &&
                    ValidateEquation(eq, profile, varsUsed))
                {
                    ctx.Equations.Add(eq);
                    built = true;
                }
            }

            // One slot that never validates abandons the whole set, and GenerateProblem starts
            // another attempt.
            if (!built) return false;
        }

        // Final: enforce global uniqueness across ALL equations in the context
        var solutions = EnumerateContextSolutions(ctx, profile, maxStoredSolutions);

        // Debug snapshot (useful in Inspector)
        lastValidSolutions = solutions;

        // Zero hits cannot happen, since the target is in range and satisfies every equation.
        // Several hits mean the equations are underdetermined: with cap 5, 2X + 3Y = 13 alone
        // admits (2, 3) and (5, 1), and adding X + Y = 5 keeps only (2, 3).
        if (solutions.Count != 1) return false;

        ctx.UniqueSolution = solutions[0];
        return true;
    }

    /// <summary>
    /// One unknown gives the basic template, sometimes joined by the both-sides one. Two unknowns
    /// give both two-variable templates at equal odds. Three give only the sum template.
    /// </summary>
    private Template PickTemplate(AlgebraProfile p, Var[] varsUsed)
    {
        int v = varsUsed.Length;

        var pool = new List<Template>(8);

        if (v == 1)
        {
            pool.Add(Template.OneVar_AxPlusK_Equals_C);

            // only some one-var + only harder levels get X on both sides
            if (p.AllowVarsOnBothSides && _rng.NextDouble() < p.ChanceOneVarBothSides)
                pool.Add(Template.OneVar_BothSides);
        }
        else if (v == 2)
        {
            pool.Add(Template.TwoVar_AxPlusBy_Equals_C);

            // Optional: allow one extra constant term ONLY (supports difficulty feel)
            pool.Add(Template.TwoVar_AxPlusByPlusK_Equals_C);
        }
        else
        {
            pool.Add(Template.ThreeVar_Sum_Equals_C);
        }

        return pool[_rng.Next(pool.Count)];
    }

    /// <summary>
    /// Tries every nonzero combination in range, keeps those that satisfy all equations and stops
    /// once cap are found. An unused unknown loops once at 0, so X, Y with cap 5 tests 25 pairs in
    /// positive-only mode and 100 with negatives.
    /// </summary>
    private List<Solution3> EnumerateContextSolutions(in ProblemContext ctx, AlgebraProfile prof, int cap)
    {
        // keep search tight; it is intentionally small
        int maxAbs = GetMaxAnswerPerVar(prof);
        int xMin = prof.RequireNonNegativeSolution ? 1 : -maxAbs;
        // Both branches give maxAbs; only the lower bound depends on the sign rule.
        int xMax = prof.RequireNonNegativeSolution ? maxAbs : maxAbs;

        // A null VarsUsed widens the loops to all three unknowns.
        var varsUsed = ctx.VarsUsed ?? new[] { Var.X, Var.Y, Var.Z };

        var found = new List<Solution3>(Mathf.Min(cap, 128));

        for (int x = xMin; x <= xMax; x++)
        {
            // 0 is never an answer under either sign rule.
            if (x == 0) continue;

            int yMin = varsUsed.Contains(Var.Y) ? xMin : 0;
            int yMax = varsUsed.Contains(Var.Y) ? xMax : 0;

            for (int y = yMin; y <= yMax; y++)
            {
                if (varsUsed.Contains(Var.Y) && y == 0) continue;

                int zMin = varsUsed.Contains(Var.Z) ? xMin : 0;
                int zMax = varsUsed.Contains(Var.Z) ? xMax : 0;

                for (int z = zMin; z <= zMax; z++)
                {
                    if (varsUsed.Contains(Var.Z) && z == 0) continue;

                    var s = new Solution3 { X = x, Y = y, Z = z };

                    // Enforce profile magnitude + nonzero rules consistently
                    if (!IsGuessInRange(ctx, s, prof)) continue;

                    // Check ALL equations in the context
                    bool ok = true;
                    for (int i = 0; i < ctx.Equations.Count; i++)
                    {
                        var eq = ctx.Equations[i];
                        if (eq.LHS.Eval(s) != eq.RHS.Eval(s)) { ok = false; break; }
                    }

                    if (!ok) continue;

                    found.Add(s);
                    // The early exit bounds the work; callers only need to tell one solution from
                    // several.
                    if (found.Count >= cap) return found;
                }
            }
        }

        return found;
    }

    /// <summary>
    /// Applies the IsValidSolution range rule to a whole assignment, checking Y and Z only when the
    /// context uses them.
    /// </summary>
    private bool IsGuessInRange(in ProblemContext ctx, in Solution3 guess, AlgebraProfile prof)
    {
        int maxAbs = GetMaxAnswerPerVar(prof);

        bool InRange(int v)
        {
            if (prof.RequireNonNegativeSolution)
                return v >= 1 && v <= maxAbs;

            // Allow negatives down to -max, but not 0
            return v != 0 && Math.Abs(v) <= maxAbs;
        }

        if (!InRange(guess.X)) return false;
        if (ctx.VarsUsed.Contains(Var.Y) && !InRange(guess.Y)) return false;
        if (ctx.VarsUsed.Contains(Var.Z) && !InRange(guess.Z)) return false;
        return true;
    }

    /// <summary>
    /// Each case picks coefficients and at most one free constant, then derives the remaining
    /// constant so the target balances the equation. Returns false only when a needed unknown is
    /// not in play; bounds are left to ValidateEquation.
    /// </summary>
    private bool TryBuildTemplate(
        Template t,
        AlgebraProfile p,
        Var[] varsUsed,
        Solution3 sol,
        out AlgebraEquation eq)
    {
        eq = default;

        switch (t)
        {
            // ------------------------------
            // ONE VAR: aX + k = C
            // ------------------------------
            case Template.OneVar_AxPlusK_Equals_C:
                {
                    // PickCoeff returns only positive values, so Math.Abs leaves them unchanged.
                    int aMag = Math.Abs(PickCoeff(p, allowZero: false));
                    int k = PickConstantSmall(p);

                    var LHS = new LinearExpression { aX = aMag, k = k };

                    int evalLhs = LHS.Eval(sol);
                    // Example: a = 3, k = -5 and X = 4 give 3X - 5 = 7.
                    var RHS = new LinearExpression { k = evalLhs };

                    eq = new AlgebraEquation { LHS = LHS, RHS = RHS };
                    return true;
                }
            // ------------------------------
            // ONE VAR: BOTH SIDES
            // aL*X + kL = aR*X + kR
            // ------------------------------
            case Template.OneVar_BothSides:
                {
                    int aL = Math.Abs(PickCoeff(p, allowZero: false));
                    int aR = Math.Abs(PickCoeff(p, allowZero: false));
                    // Equal coefficients would cancel X. The bump is clamped to MaxCoeffAbs, so if
                    // both draws hit the cap they stay equal, both sides come out identical and
                    // IsTrivial rejects the equation.
                    if (aL == aR) aR = Mathf.Clamp(aR + 1, 1, p.MaxCoeffAbs);

                    int kL = PickConstantSmall(p);

                    var LHS = new LinearExpression { aX = aL, k = kL };
                    var RHS = new LinearExpression { aX = aR, k = 0 };

                    int evalLhs = LHS.Eval(sol);
                    // Makes both sides agree at the target: for 3X + 5 with aR = 2 at X = 3, LHS
                    // is 14 and RHS.k = 14 - 6 = 8, giving 3X + 5 = 2X + 8.
                    int evalRhsK = evalLhs - (aR * sol.X);
                    RHS.k = evalRhsK;

                    eq = new AlgebraEquation { LHS = LHS, RHS = RHS };
                    return true;
                }

            // ------------------------------
            // TWO VAR: aX + bY = C
            // ------------------------------
            case Template.TwoVar_AxPlusBy_Equals_C:
                {
                    // TryBuildProblem counts false as a failed try and draws again.
                    if (!varsUsed.Contains(Var.Y)) return false;

                    int aX = Math.Abs(PickCoeff(p, allowZero: false));
                    int bY = Math.Abs(PickCoeff(p, allowZero: false));
                    // Held to 1..6 whatever the profile cap, so two-variable equations never earn
                    // large-coefficient load points.
                    aX = Mathf.Clamp(aX, 1, 6);
                    bY = Mathf.Clamp(bY, 1, 6);

                    var LHS = new LinearExpression { aX = aX, aY = bY, k = 0 };
                    // Example: X = 2, Y = 3 give 2X + 3Y = 13.
                    int rhs = LHS.Eval(sol);
                    var RHS = new LinearExpression { k = rhs };

                    eq = new AlgebraEquation { LHS = LHS, RHS = RHS };
                    return true;
                }

            // ------------------------------
            // TWO VAR: aX + bY + k = C
            // Slightly longer, but ONLY ONE constant term is allowed.
            // ------------------------------
            case Template.TwoVar_AxPlusByPlusK_Equals_C:
                {
                    if (!varsUsed.Contains(Var.Y)) return false;

                    // Two small strictly-positive coefficients (keeps X+Y+const nice)
                    int aX = Math.Abs(PickCoeff(p, allowZero: false));
                    int bY = Math.Abs(PickCoeff(p, allowZero: false));
                    aX = Mathf.Clamp(aX, 1, 6);
                    bY = Mathf.Clamp(bY, 1, 6);

                    // Unlike the previous template, the left side carries a constant: 2X + Y + 5 =
                    // 12 at X = 2, Y = 3.
                    int k = PickConstantSmall(p);

                    var LHS = new LinearExpression { aX = aX, aY = bY, k = k };
                    int rhs = LHS.Eval(sol);
                    var RHS = new LinearExpression { k = rhs };

                    eq = new AlgebraEquation { LHS = LHS, RHS = RHS };
                    return true;
                }

            // ------------------------------
            // THREE VAR: X + Y + Z (+const) = C
            // Intentionally a “main game” style sum: X + Y + Z.
            // ------------------------------
            case Template.ThreeVar_Sum_Equals_C:
                {
                    if (!varsUsed.Contains(Var.Y) || !varsUsed.Contains(Var.Z)) return false;

                    // Optional small constant term.
                    int a = (_rng.NextDouble() < 0.40) ? PickConstantSmall(p) : 0;
                    // All three coefficients are 1, so equations from this template differ only in
                    // their constant and total.
                    var LHS = new LinearExpression { aX = 1, aY = 1, aZ = 1, k = a };

                    int rhs = LHS.Eval(sol);
                    var RHS = new LinearExpression { k = rhs };

                    eq = new AlgebraEquation { LHS = LHS, RHS = RHS };
                    return true;
                }

            default:
                return false;
        }
    }

    /// <summary>
    /// The computed total is checked as well, so a large answer times a large coefficient forces a
    /// redraw: at Medium with cap 10, 8X + 20 at X = 10 gives 100, above the default bound of
    /// max(70, 80) = 80.
    /// </summary>
    private bool ValidateEquation(in AlgebraEquation eq, AlgebraProfile profile, Var[] varsUsed)
    {
        // Constants bound
        if (Math.Abs(eq.LHS.k) > profile.MaxConstantAbs) return false;
        if (Math.Abs(eq.RHS.k) > profile.MaxConstantAbs) return false;

        // Coeff bound
        if (eq.LHS.MaxCoeffAbs() > profile.MaxCoeffAbs) return false;
        if (eq.RHS.MaxCoeffAbs() > profile.MaxCoeffAbs) return false;

        // Terms per side
        if (eq.LHS.TermCount(varsUsed) > profile.MaxTermsPerSide) return false;
        if (eq.RHS.TermCount(varsUsed) > profile.MaxTermsPerSide) return false;

        // Avoid trivial equations (identical sides, or no variables at all)
        if (IsTrivial(eq)) return false;

        return true;
    }

    /// <summary>
    /// Catches identical sides, which the both-sides template yields when its coefficients stay
    /// equal, and equations with no unknown on either side.
    /// </summary>
    private bool IsTrivial(in AlgebraEquation eq)
    {
        // 0=0 or same-both
        if (eq.LHS.aX == eq.RHS.aX && eq.LHS.aY == eq.RHS.aY && eq.LHS.aZ == eq.RHS.aZ && eq.LHS.k == eq.RHS.k)
            return true;

        // no variables on either side
        if (eq.LHS.aX == 0 && eq.LHS.aY == 0 && eq.LHS.aZ == 0 && eq.RHS.aX == 0 && eq.RHS.aY == 0 && eq.RHS.aZ == 0)
            return true;

        return false;
    }
    #endregion

    #region MENTAL LOAD (NO "LOOP")
    /// <summary>
    /// Sums per-equation scores, so 2X + 3Y = 13 and X + Y = 5 score 6 each, 12 in total, inside
    /// Hard's 10..16.
    /// </summary>
    private int EstimateMentalLoad(in ProblemContext ctx, AlgebraProfile profile)
    {
        int sum = 0;
        for (int i = 0; i < ctx.Equations.Count; i++)
            sum += EstimateMentalLoad(ctx.Equations[i], ctx.VarsUsed, profile);
        return sum;
    }

    /// <summary>
    /// Worked example: 3X + 5 = 2X + 8 scores 2 for one unknown, 2 for one term per side and 3 for
    /// unknowns on both sides, with nothing for size, for a total of 7.
    /// </summary>
    private int EstimateMentalLoad(in AlgebraEquation eq, Var[] varsUsed, AlgebraProfile profile)
    {
        int varsPresent = CountVarsUsedInExprs(eq.LHS, eq.RHS, varsUsed);

        // “Whole problem” scoring:
        // unknowns matter most + muddling terms + bigger numbers = harder
        int score = 0;

        score += varsPresent * 2; // 1 var vs 2 vars vs 3 vars

        int termsLeft = eq.LHS.TermCount(varsUsed);
        int termsRight = eq.RHS.TermCount(varsUsed);
        score += termsLeft + termsRight;

        // both-sides is mentally heavier
        if (termsLeft > 0 && termsRight > 0) score += 3;

        // bigger coefficients / constants
        int maxCoeff = Math.Max(eq.LHS.MaxCoeffAbs(), eq.RHS.MaxCoeffAbs());
        // The thresholds stack: a coefficient of 10 adds 4 and one of 8 adds 2.
        if (maxCoeff >= 7) score += 2;
        if (maxCoeff >= 10) score += 2;

        int maxK = Math.Max(Math.Abs(eq.LHS.k), Math.Abs(eq.RHS.k));
        // Also stacks, and includes the computed total: 80 or more adds 4, and 50 to 79 adds 2.
        if (maxK >= 50) score += 2;
        if (maxK >= 80) score += 2;

        return score;
    }

    /// <summary>
    /// Counts each unknown in varsUsed at most once if it has a nonzero coefficient on either side.
    /// </summary>
    private static int CountVarsUsedInExprs(in LinearExpression lhs, in LinearExpression rhs, Var[] varsUsed)
    {
        int c = 0;

        if (varsUsed.Contains(Var.X)) { if (lhs.aX != 0 || rhs.aX != 0) c++; }
        if (varsUsed.Contains(Var.Y)) { if (lhs.aY != 0 || rhs.aY != 0) c++; }
        if (varsUsed.Contains(Var.Z)) { if (lhs.aZ != 0 || rhs.aZ != 0) c++; }

        return c;
    }
    #endregion

    #region FORMATTING (EQUATIONS ONLY)
    /// <summary>
    /// Joins equations with newlines and adds Eq1:, Eq2: prefixes only when there is more than one
    /// equation.
    /// </summary>
    private string FormatContext(in ProblemContext ctx)
    {
        var sb = new StringBuilder(256);

        for (int i = 0; i < ctx.Equations.Count; i++)
        {
            if (ctx.Equations.Count > 1)
            {
                sb.Append($"Eq{i + 1}: ");
            }

            sb.Append(FormatEquation(ctx.Equations[i], ctx.VarsUsed));

            if (i < ctx.Equations.Count - 1)
                sb.Append('\n');
        }

        return sb.ToString();
    }

    private string FormatEquation(in AlgebraEquation eq, Var[] varsUsed)
    {
        // Example: 3X - 5 = 2X + 10
        string L = FormatExpr(eq.LHS, varsUsed);
        string R = FormatExpr(eq.RHS, varsUsed);
        return $"{L} = {R}";
    }

    /// <summary>
    /// Prints unknowns in varsUsed order, then the constant. A side with no printed term still
    /// prints its constant, so an all-zero side shows as 0; aX = 3, k = -5 gives 3X - 5.
    /// </summary>
    private string FormatExpr(in LinearExpression e, Var[] varsUsed)
    {
        var sb = new StringBuilder();
        bool first = true;

        // Variables
        foreach (var v in varsUsed)
        {
            int coeff = (v == Var.X) ? e.aX : (v == Var.Y) ? e.aY : e.aZ;

            if (coeff == 0) continue;

            AppendSignedTerm(sb, ref first, coeff, v.ToString());
        }

        // Constant (if non-zero OR if everything else was zero, show constant anyway)
        if (e.k != 0 || first == true)
        {
            AppendSignedConstant(sb, ref first, e.k);
        }

        return sb.ToString();
    }

    /// <summary>
    /// A leading term gets only a bare minus, and later terms get a spaced operator; a coefficient
    /// of magnitude 1 is omitted, so -1 prints as -X.
    /// </summary>
    private static void AppendSignedTerm(StringBuilder sb, ref bool first, int coeff, string varName)
    {
        bool neg = coeff < 0;
        int abs = Math.Abs(coeff);

        if (first)
        {
            if (neg) sb.Append("-");
            first = false;
        }
        else
        {
            sb.Append(neg ? " - " : " + ");
        }

        if (abs != 1) sb.Append(abs);
        sb.Append(varName);
    }

    /// <summary>
    /// Uses the same sign layout as AppendSignedTerm; a constant of 0 in first position prints as
    /// 0.
    /// </summary>
    private static void AppendSignedConstant(StringBuilder sb, ref bool first, int constant)
    {
        if (first)
        {
            if (constant < 0) sb.Append("-");
            sb.Append(Math.Abs(constant));
            first = false;
            return;
        }

        if (constant < 0)
        {
            sb.Append(" - ");
            sb.Append(Math.Abs(constant));
        }
        else
        {
            sb.Append(" + ");
            sb.Append(constant);
        }
    }
    #endregion

    #region CLIENT BRIEF (PLAYER-FACING WORDS)
    /// <summary>
    /// The tuning line appears only for one-equation problems, which GenerateProblem produces only
    /// for a single unknown; every brief ends with the cap line.
    /// </summary>
    private string BuildClientBrief(in ProblemContext ctx, AlgebraProfile profile)
    {
        int eqCount = ctx.Equations.Count;
        int vars = ctx.VarsUsed.Length;

        var lines = new List<string>();
        lines.Add("Client brief:");

        if (eqCount == 1)
        {
            if (vars == 1)
            {
                lines.Add("Single-slot tuning: adjust X until it balances.");
            }
            else if (vars == 2)
            {
                lines.Add("Dual-slot tuning: find X and Y that balance fast.");
            }
            else
            {
                lines.Add("Triple-slot tuning: keep it simple—hunt quick combinations.");
            }
        }

        int capMax = GetMaxAnswerPerVar(profile);
        lines.Add($"Answer cap: each variable is 1–{capMax}.");

        return string.Join("\n", lines);
    }
    #endregion

    #region FALLBACK
    /// <summary>
    /// Builds 2X + 10 = total from the target without the bound or load checks, so X = 4 gives 2X +
    /// 10 = 18; only X appears in the equation.
    /// </summary>
    private ProblemContext BuildFallback(AlgebraProfile p, Solution3 sol)
    {
        // Always generate a valid single-variable context that respects the per-variable cap.
        int a = 2;
        int k = 10;
        var LHS = new LinearExpression { aX = a, k = k };
        var RHS = new LinearExpression { k = LHS.Eval(sol) };
        var eq = new AlgebraEquation { LHS = LHS, RHS = RHS };

        var ctx = new ProblemContext
        {
            VarsUsed = new[] { Var.X },
            Equations = new List<AlgebraEquation> { eq },
            UniqueSolution = sol,
            ClientBrief = "Fallback order: basic single-variable balance."
        };
        // Formatted here because this path skips the formatting step in GenerateProblem.
        ctx.ProblemText = FormatContext(ctx);

        // Debug: store the single known solution
        lastValidSolutions = new List<Solution3> { sol };
        return ctx;
    }
    #endregion

    #region HELPERS
    /// <summary>
    /// Picks the locked or unlocked cap, lowers it to the buildable total when limited, then clamps
    /// it to 1..999. The defaults give 5 locked and 10 unlocked, since the buildable total is 15.
    /// </summary>
    private int GetMaxAnswerPerVar(AlgebraProfile p)
    {
        // Generator fields control the caps.
        int cap = allowAnswersUpTo10 ? unlockedMaxAnswer : lockedMaxAnswer;

        if (limitSolutionToBuildableTotals)
        {
            int buildable = maxPartValue * maxPartsPerSlot;
            cap = Math.Min(cap, buildable);
        }

        return Mathf.Clamp(cap, 1, 999);
    }

    private int PickAnswerValue(AlgebraProfile p)
    {
        // Keeps answers bounded per your unlock-based per-variable cap.
        // Typical ranges:
        // default: 1..5
        // unlock: 1..10
        int cap = GetMaxAnswerPerVar(p);
        // Random.Next excludes its upper bound, so this yields 1..cap.
        int v = _rng.Next(1, cap + 1);

        // Optional preference for "nice" answers (keeps things feeling clean)
        if (preferMultiplesOf5Or10 && cap >= 5 && p.Level >= DifficultyLevel.Medium)
        {
            // Slightly bias toward 5 or 10 if they fit
            if (_rng.NextDouble() < 0.35) v = Mathf.Clamp((v / 5) * 5, 1, cap);
            // Each rounding fires on its own draw and rounds down, clamped to at least 1: 7
            // becomes 5, then 4 if both fire, while 3 rounds to 0 and is clamped to 1.
            if (_rng.NextDouble() < 0.20) v = Mathf.Clamp((v / 2) * 2, 1, cap);
            if (v == 0) v = 1;
        }

        return v;
    }

    /// <summary>
    /// Retries up to 20 draws to find a value within the profile cap, returning 1 (or 0 when zero
    /// is allowed) if all fail. Neither list holds 0 or negatives, and with a cap of 6, draws of 8
    /// or 10 are redrawn.
    /// </summary>
    private int PickCoeff(AlgebraProfile p, bool allowZero)
    {
        // Keep coefficients clean and game-consistent.

        int[] prefer = { 1, 2, 3, 4, 5, 6, 8, 10 };
        int[] onlySmall = { 1, 2, 3, 4, 5 };

        int[] pool = (p.MaxCoeffAbs <= 5) ? onlySmall : prefer;

        // Try a few times to respect the max and optional zero.
        for (int attempt = 0; attempt < 20; attempt++)
        {
            int pick = pool[_rng.Next(pool.Length)];
            if (Math.Abs(pick) > p.MaxCoeffAbs) continue;
            if (!allowZero && pick == 0) continue;
            return pick;
        }

        return allowZero ? 0 : 1;
    }

    /// <summary>
    /// With the preference on, returns a multiple of 5 in -20..20, 0 included; the clamp never
    /// narrows it, since every profile bound is at least 30. Otherwise it returns any integer in
    /// -20..20.
    /// </summary>
    private int PickConstantSmall(AlgebraProfile p)
    {
        // Keep constants clean too: bias to multiples of 5/10 but allow some small-scale ones.
        if (preferMultiplesOf5Or10)
        {
            int[] pool = { -20, -15, -10, -5, 0, 5, 10, 15, 20 };
            int pick = pool[_rng.Next(pool.Length)];
            return Mathf.Clamp(pick, -p.MaxConstantAbs, p.MaxConstantAbs);
        }

        // Otherwise, small-ish constant
        return _rng.Next(-20, 21);
    }
    #endregion
}
