using System.Linq;
using BRATAREL;
using BrabeMex.AI;
using Photon.Pun;
using Program.Tests.P002;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.B_ai
{
    // A class of AI students, taught in a room on this machine with the students speaking through the stand-in server:
    // a student with a raised hand asks a question when the teacher takes it, the teacher's answer ends the
    // exchange with the student's closing line, and a student called on answers; each line lands in the class transcript.
    public class ClassroomTests : AgentRun
    {
        static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        [Fact]
        public void ARaisedHandTheEndOfTheExchangeAndACallOnEachBringTheStudentsLine()
        {
            PhotonNetwork.OfflineMode = true;
            PhotonNetwork.CreateRoom("Class");
            Assert.True(Until(() => PhotonNetwork.InRoom, 10));
            // The teacher: the local player's rig and conversation user, known by their actor number, in the class conversation.
            User teacher = MakeLocalLabsUser("Teacher");
            AIConversationManager conversation = MakeConversation("Class", Vector3.zero);
            conversation.AddUser(teacher);
            // Students join it only when the teacher takes a hand or calls on them, not by being near.
            conversation.UseInfluenceRadius = false;
            var teacherProperties = new GameObject("Teacher").AddComponent<PlayerTeacherPropertiesManager>();
            Agent carl = MakeAgent("Carl", addBefore: go =>
            {
                go.AddComponent<AgentAttention>();
                Set(go.AddComponent<AgentPhotonRecorderHook>(), "agent", go.GetComponent<Agent>());
            });

            // Carl's desk: his profile, name plate and buttons, and what adds him to the conversation.
            var desk = new GameObject("Carl's desk");
            desk.SetActive(false);
            var student = desk.AddComponent<AIStudentController>();
            student.agent = carl;
            student.studentProfile = ScriptableObject.CreateInstance<AIStudentProfileSO>();
            student.addAgentBehavior = desk.AddComponent<AddAgentToConversation>();
            Set(student.addAgentBehavior, "currentConversation", conversation);
            Set(student.addAgentBehavior, "agent", carl);
            var ui = desk.AddComponent<AIStudentUI>();
            var callOn = Child(desk, "Call on").AddComponent<Button>();
            var lowerHand = Child(desk, "Lower hand").AddComponent<Button>();
            Set(ui, "studentController", student);
            Set(ui, "callOnButton", callOn);
            Set(ui, "lowerHandButton", lowerHand);
            Set(student, "studentUI", ui);
            Set(student, "uiParent", Child(desk, "UI"));
            var namePlate = Child(desk, "Name");
            Child(namePlate, "Text").AddComponent<TextMeshProUGUI>();
            Set(student, "nameObject", namePlate);
            Set(student, "voiceRecorderHook", carl.GetComponent<AgentPhotonRecorderHook>());
            Set(student, "playerTeacherPropertiesManager", teacherProperties);
            Set(student, "conversationManager", conversation);

            // The classroom: its students, and the teacher's microphone heard and transcribed.
            var classroom = new GameObject("Classroom");
            classroom.SetActive(false);
            var students = classroom.AddComponent<AIStudentManager>();
            students.studentControllers = new[] { student };
            var teaching = classroom.AddComponent<TeachingVoiceRecordingManagerContinuous>();
            Set(teaching, "studentManager", students);
            Set(teaching, "playerTeacherPropertiesManager", teacherProperties);
            Set(teaching, "stt", classroom.AddComponent<SpeechToText>());
            var microphone = classroom.AddComponent<TestMicrophone>();
            Set(student, "voiceRecordingManagerContinuous", teaching);
            desk.SetActive(true);
            classroom.SetActive(true);
            teaching.SetMicrophoneHandler(microphone);
            // The room's participant manager gives the teacher the floor on starting to talk (SharedConversationTests).
            teaching.OnRecordingStarted += () => conversation.SetActiveSpeaker(teacher.ConversationParticipant);
            Assert.True(Until(() => conversation.IsInitialized && carl.IsInitialized));

            // Carl raises his hand (as the class's hand-raise loop has him do) and the teacher takes it: Carl asks.
            OnLoop(student.RaiseHand);
            Assert.True(lowerHand.gameObject.activeSelf);
            OnLoop(() => lowerHand.onClick.Invoke());
            Assert.True(Until(() => conversation.Messages.Count == 1 && !conversation.IsBusy));
            Assert.StartsWith("[Carl] Your teacher just said:", conversation.Messages[0].GetFormattedMessage());

            // The teacher answers; the exchange ends with Carl's closing line, then he leaves the conversation.
            microphone.Volume = 0.05f;
            EngineLoop.Run(120);
            microphone.Volume = 0f;
            Assert.True(Until(() => !conversation.Agents.Contains(carl)));
            // The teacher's answer is stored once, followed by Carl's closing line.
            Assert.Equal(3, conversation.Messages.Count);
            Assert.StartsWith("[Mr. Shaw] I heard", conversation.Messages[1].GetFormattedMessage());
            Assert.StartsWith("[Carl] ", conversation.Messages[2].GetFormattedMessage());

            // Called on, Carl answers the teacher.
            int before = conversation.Messages.Count;
            OnLoop(() => callOn.onClick.Invoke());
            Assert.True(Until(() => conversation.Messages.Count == before + 1 && !conversation.IsBusy));
            Assert.StartsWith("[Carl] ", conversation.Messages.Last().GetFormattedMessage());
        }
    }
}
