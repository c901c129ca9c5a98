/*
 * Tests AlgebraProblemGenerator, created with useDeterministicSeed on and a difficulty set. Each
 * generated problem must balance every equation at its UniqueSolution and keep every used variable
 * between 1 and the cap. IsValidSolution must reject values that are out of range even when they
 * balance. SetAllowAnswersUpTo10 and SetAllowNegativeAnswers are called on the generator before
 * the problems are generated or checked.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using Level = AlgebraProblemGenerator.DifficultyLevel;
using Var = AlgebraProblemGenerator.Var;

namespace Program.Tests.E2Subjects
{
    // Job: equations for the balance scales. The generator makes a problem whose one solution
    // balances every equation and stays within the answer cap.
    public class AlgebraTests : EngineRun
    {
        static AlgebraProblemGenerator Generator(Level level)
        {
            var generator = new GameObject("Generator").AddComponent<AlgebraProblemGenerator>().With("useDeterministicSeed", true);
            generator.SetDifficulty(level);
            return generator;
        }

        [Fact]
        public void GeneratedProblemBalancesAtItsSolution()
        {
            var generator = Generator(Level.Medium);
            var problem = generator.GenerateProblem();

            // At Medium, the test expects only X to be used.
            var x = problem.UniqueSolution.X;
            Assert.Equal(new[] { Var.X }, problem.VarsUsed);
            Assert.All(problem.Equations, eq => Assert.Equal(eq.LHS.Eval(problem.UniqueSolution), eq.RHS.Eval(problem.UniqueSolution)));
            Assert.True(generator.IsValidSolution(problem, x));
            // The test tries x − 1 as a wrong answer, or 2 when x is 1. This keeps the value at 1
            // or more, so it is rejected for not balancing rather than for the range.
            Assert.False(generator.IsValidSolution(problem, x == 1 ? 2 : x - 1));
            Assert.Contains("X", problem.ProblemText);
            Assert.Contains(" = ", problem.ProblemText);
            Assert.Contains("Answer cap: each variable is 1–5.", problem.ClientBrief);
        }

        [Theory]
        [InlineData(Level.VeryEasy, false, 5)]
        [InlineData(Level.Expert, false, 5)]
        [InlineData(Level.Hard, true, 10)]
        public void AnswersStayPositiveAndWithinTheCap(Level level, bool upTo10, int cap)
        {
            var generator = Generator(level);
            generator.SetAllowAnswersUpTo10(upTo10);

            // Each level makes 30 problems. Every used variable must lie in 1..cap, there must be
            // one equation per variable, and the full solution, passed as X, Y and Z, must
            // validate.
            for (int i = 0; i < 30; i++)
            {
                var problem = generator.GenerateProblem();
                foreach (var v in problem.VarsUsed)
                    Assert.InRange(problem.UniqueSolution.Get(v), 1, cap);
                Assert.Equal(problem.VarsUsed.Length, problem.Equations.Count);
                Assert.True(generator.IsValidSolution(problem, problem.UniqueSolution.X, problem.UniqueSolution.Y, problem.UniqueSolution.Z));
            }
        }

        [Fact]
        public void AnswerOutsideTheCapIsNotASolutionEvenIfItBalances()
        {
            var generator = Generator(Level.VeryEasy);
            var problem = generator.GenerateProblem();
            // x + 0 = x: every value balances, so only the range decides.
            problem.Equations[0] = new AlgebraProblemGenerator.AlgebraEquation
            {
                LHS = new AlgebraProblemGenerator.LinearExpression { aX = 1 },
                RHS = new AlgebraProblemGenerator.LinearExpression { aX = 1 }
            };

            // At VeryEasy the cap is 5: 5 passes and 6 fails. 0 and -2 fail while negative answers
            // are off.
            Assert.True(generator.IsValidSolution(problem, 5));
            Assert.False(generator.IsValidSolution(problem, 6));
            Assert.False(generator.IsValidSolution(problem, 0));
            Assert.False(generator.IsValidSolution(problem, -2));

            generator.SetAllowNegativeAnswers(true);
            // Once negatives are allowed, -2 passes, but 0 is still rejected.
            Assert.True(generator.IsValidSolution(problem, -2));
            Assert.False(generator.IsValidSolution(problem, 0));
        }
    }
}
