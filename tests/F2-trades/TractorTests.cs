using System.Collections.Generic;
using System.Linq;
using TMPro;
using ElleNix.PelraTec;
using UnityEngine;
using Xunit;

namespace Program.Tests.F2Trades
{
    // Job: the tractor driving course (its layout and its finish line) and the skills quiz.
    public class TractorTests : EngineRun
    {
        static Transform At(string name, float z)
        {
            var t = new GameObject(name).transform;
            t.position = new Vector3(0f, 0f, z);
            return t;
        }

        [Fact]
        public void SerpentineCourseSpacesItsObstaclesByTheTractorsAxleGap()
        {
            var path = Scene.Make<SerpantinePath>("Serpentine");
            path.m_frontAxleLeft = At("Front left", 10f);
            path.m_frontAxleRight = At("Front right", 10f);
            path.m_rearAxleLeft = At("Rear left", 7f);
            path.m_rearAxleRight = At("Rear right", 7f);
            path.m_bottleneckLeft = At("Bottleneck left", 0f);
            path.m_bottleneckRight = At("Bottleneck right", 0f);
            path.m_StraightawayObstacles = new List<Transform> { At("Cone 1", 0f), At("Cone 2", 0f), At("Cone 3", 0f) };

            path.updatePath();

            Assert.Equal(15.6f, path.m_StraightawayObstacles[0].position.z, 3);
            Assert.Equal(21.2f, path.m_StraightawayObstacles[1].position.z, 3);
            Assert.Equal(26.8f, path.m_StraightawayObstacles[2].position.z, 3);
            Assert.Equal(32.4f, path.bottleneckZ, 3);
            Assert.Equal(32.4f, path.m_bottleneckRight.position.z, 3);
        }

        [Fact]
        public void DriveCountsAsCompleteOnlyWhenTheTractorComesBackAfterLeavingTheStart()
        {
            var finish = Scene.Make<DrivingCompletion>("Start and finish");
            finish.OnComplete = new UnityEngine.Events.UnityEvent();
            int completed = 0;
            finish.OnComplete.AddListener(() => completed++);

            finish.TractorEnterTrigger();
            Assert.Equal(0, completed);
            finish.SetHasLeftTriggerTrue();
            finish.TractorEnterTrigger();
            Assert.Equal(1, completed);
        }
            [Fact]
        public void SkillsQuizStepsThroughItsQuestionsAndReportsHowManyWereRight()
        {
            var report = new GameObject("Lab report").AddComponent<LabReport>();
            var quizObject = Scene.Object("T7 quiz", false);
            var quiz = quizObject.AddComponent<T7Quiz>();
            T7Quiz.Question Ask(string key) => new T7Quiz.Question
            {
                key = key,
                answers = new List<T7Quiz.Answer> { new T7Quiz.Answer { key = key + "_a", isCorrect = true }, new T7Quiz.Answer { key = key + "_b" } }
            };
            quiz.Set("_questionTextField", Scene.Make<TextMeshProUGUI>("Question"))
                .Set("_answerButtons", new List<TextMeshProUGUI> { Scene.Make<TextMeshProUGUI>("A"), Scene.Make<TextMeshProUGUI>("B") })
                .Set("_questions", new List<T7Quiz.Question> { Ask("pto"), Ask("rops") });
            quiz.onComplete = new UnityEngine.Events.UnityEvent();
            int completed = 0;
            quiz.onComplete.AddListener(() => completed++);
            quizObject.SetActive(true);

            quiz.AnswerQuestion(0);
            Assert.Equal(0, completed);
            quiz.AnswerQuestion(1);
            Assert.Equal(1, completed);
            quiz.AnswerQuestion(0);   // past the last question: nothing more is counted
            Assert.Equal(1, completed);

            var log = report.Get<List<string>>("actionLog");
            Assert.Equal(new[] { "Skills Test - Answered question correctly", "Skills Test - Answered question incorrectly", "Skills Test - 1 of 2 questions answered correctly" },
                log.Select(l => l.Split(" [")[0]));
        }
    }
}
