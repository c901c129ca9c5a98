/*
 * Runs a networked multiple-choice quiz that every client in a Photon room keeps in step, and
 * registers each running quiz in a static registry under a quiz id. Public and static methods act
 * on the local copy first, then send the same action to the other clients as a named telegram; the
 * handlers registered in LazyRegister replay it there. The master client picks the id once it is
 * in a room, and every client registers under that id through ReadyRPC, which also applies any
 * state sent to late joiners. StartRPC builds one QuestionState per question. SubmitRPC and
 * AdvanceRPC then update attempts, scores and completion, and raise the static events that the
 * rest of the game listens to.
 */
using System;
using System.Linq;
using System.Collections;
using TelegramSystem;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using NaughtyAttributes;
using UnityEngine;
using WebSocketSharp;
using Random = UnityEngine.Random;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace BrabeMex.QuizSystem
{
	public sealed class QuizManager
		: VXRLCallbacksPun,
			ILazyTelegram
	{
		/// <summary>
		/// Registry shared by every instance, keyed by quiz id; the static helpers below take an id
		/// and return early or give a fallback (null, -1, false) when the id has no entry.
		/// </summary>
		private static readonly LoopDictionary<string, QuizManager> Quizzes
			= new LoopDictionary<string, QuizManager>();

		[SerializeField]
		public Quiz currentQuiz;

		[SerializeField]
		public bool randomizeQuestions;

		[SerializeField]
		public bool randomizeAnswers;

		public string quizId;

		private bool SyncAll()
		{
			return sync;
		}

		/// <summary>
		/// NaughtyAttributes hides this field in the inspector while sync is true, because full
		/// sync already sends the quiz along with the rest of the state.
		/// </summary>
		[HideIf(nameof(SyncAll))]
		public bool syncQuiz;

		/// <summary>
		/// Each category has its own bit, so logSettings can enable any mix of them, for example
		/// QUIZ | SCORE = 9.
		/// </summary>
		[Flags]
		private enum QuizLogType
		{
			QUIZ     = 1 << 0,
			QUESTION = 1 << 1,
			ANSWER   = 1 << 2,
			SCORE    = 1 << 3,
		}
		[SerializeField] private QuizLogType logSettings;
		/// <summary>
		/// Set while the start coroutine runs, so that a second start arriving meanwhile is dropped
		/// instead of starting a second coroutine.
		/// </summary>
		private         bool                 _waiting;
		/// <summary>
		/// One entry per question of the started quiz, in the same order as currentQuiz.questions;
		/// it stays null until a start or full state arrives, and the index-based properties below
		/// depend on it.
		/// </summary>
		private         QuestionState[]      _questionStates;
		private         FilteredLogger<QuizLogType> _quizLogger;

		/// <summary>
		/// When true, every state-changing action is replicated to the other clients and late
		/// joiners get the full state; syncQuiz alone replicates only the chosen quiz and whether
		/// it has started.
		/// </summary>
		public bool sync { get; set; }
		public bool HasStarted { get; private set; }
		public bool IsComplete { get; private set; }
		public bool IsInProgress { get; private set; }
		/// <summary>
		/// Sums LastScore over all question states, so a question that was never answered correctly
		/// adds 0.
		/// </summary>
		public int Score => _questionStates.Select(s => s.LastScore).Sum();
		public int CurrentQuestionIndex { get; private set; }
		public int CurrentQuestionAttempts => _questionStates[CurrentQuestionIndex].AttemptCount;
		public int CurrentScore => _questionStates[CurrentQuestionIndex].LastScore;
		public int CurrentMaxScore => _questionStates[CurrentQuestionIndex].Question.questionScore;
		/// <summary>
		/// For example, a question allowing 3 attempts with 1 used gives 2.
		/// </summary>
		public int CurrentAttemptsRemaining => _questionStates[CurrentQuestionIndex].Question.attempts - CurrentQuestionAttempts;
		public int LastQuestionIndex { get; private set; } = -1;
		/// <summary>
		/// Returns null until a submit has set LastQuestionIndex, or when there are no states, or
		/// when the index is past the state array; otherwise it reads from the quiz's question
		/// list, not from the state array.
		/// </summary>
		public Quiz.MultiChoiceQuestion LastMultiChoiceQuestion => LastQuestionIndex < 0
		                                                           || _questionStates == null
		                                                           || LastQuestionIndex >= _questionStates.Length
		                                                           || _questionStates.Length == 0
			                                                           ? null
			                                                           : CurrentQuizSynced.questions[LastQuestionIndex];

		public int[] LastAnswers { get; private set; }
		public Quiz.MultiChoiceQuestion CurrentQuestion => _questionStates[CurrentQuestionIndex].Question;
		public int SubmitCount { get; private set; }
		public static IEnumerable<string> ActiveQuizIds => Quizzes.Keys;
		public static IEnumerable<QuizManager> ActiveQuizzes => Quizzes.Values;

		public static QuizManager GetInstance(string instanceId)
		{
			return Quizzes.TryGetValue(instanceId, out var quizManager)
				? quizManager
				: null;
		}

		/// <summary>
		/// Answers are kept in a set, so adding the same index twice stores it once; with overwrite
		/// the earlier selection is dropped first. Unknown ids are ignored.
		/// </summary>
		public static void CacheAnswers(string instanceId, int[] answers, bool overwrite = false)
		{
			if (!Quizzes.TryGetValue(instanceId, out var quizManager)) return;
			var quizManagerAnswerCache = quizManager._answerCache;
			if (overwrite)
			{
				quizManagerAnswerCache.Clear();
			}

			foreach (var answer in answers)
			{
				quizManagerAnswerCache.Add(answer);
			}
		}

		public static void ClearCache(string instanceId)
		{
			// Passes an empty array with overwrite set, which only clears the set.
			CacheAnswers(instanceId, Array.Empty<int>(), true);
		}

		public int[] GetCachedAnswers(string instanceId)
		{
			// The instanceId argument chooses which registered quiz to read, not this instance; an
			// unknown id gives null, and HashSet does not guarantee any order of the returned
			// indices.
			return Quizzes.TryGetValue(instanceId, out var quizManager)
				? quizManager._answerCache.ToArray()
				: null;
		}

		/// <summary>
		///     Used to share quiz data between clients.
		/// </summary>
		public Quiz CurrentQuizSynced
		{
			get => currentQuiz;
			// The new quiz is ignored once the quiz has started, when it is null or missing, or
			// when it is already the current quiz, so no redundant telegram goes out.
			set
			{
				if (HasStarted) return;
				if (!value                 ) return;
				if (value == currentQuiz)      return;
				SetQuizRPC(value);
				if (syncQuiz || sync)
				{
					base.photonView.SendTelegram("set_quiz", RpcTarget.Others, value);
				}
			}
		}

		private void SetQuizRPC(Quiz quiz)
		{
			currentQuiz = quiz;
			QuizSetEvent?.Invoke(this);
			Logger.Log($"Quiz with id \"{quizId}\" set manually to file {CurrentQuizSynced?.name ?? "None"}", QuizLogType.QUIZ, LogType.Log, null);
		}

		/// <summary>
		/// Each name here matches the string given to a SendTelegram call in this class, so a
		/// remote client runs the same handler that the sender ran locally. Without a PhotonView
		/// nothing is registered.
		/// </summary>
		public void LazyRegister()
		{
			if (!base.photonView) return;
			Telegram.Register("ready",        base.photonView, new Action<string, bool, bool, Hashtable>(ReadyRPC));
			Telegram.Register("start",        base.photonView, new Action<Quiz>(StartRPC));
			Telegram.Register("submit",       base.photonView, new Action<Player, int, int[]>(SubmitRPC));
			Telegram.Register("advance",      base.photonView, new Action<Player>(AdvanceRPC));
			Telegram.Register("redo",         base.photonView, new Action(RedoRPC));
			Telegram.Register("set_question", base.photonView, new Action<int>(SetQuestionRPC));
			Telegram.Register("set_quiz",     base.photonView, new Action<Quiz>(SetQuizRPC));
		}

		/// <summary>
		/// Clears every static event subscriber and the shared registry, so listeners and ids from
		/// the module being left do not reach the next one; the logger is rebuilt lazily on its
		/// next use.
		/// </summary>
		public override void OnModuleExited()
		{
			base.OnModuleExited();
			QuizManagerReadyEvent = null;
			QuizSetEvent          = null;
			QuizStartEvent        = null;
			NewQuestionEvent      = null;
			AnswerSubmitEvent     = null;
			AttemptsExceededEvent = null;
			CorrectAnswerEvent    = null;
			LastAttemptCorrectEvent = null;
			IncorrectAnswerEvent  = null;
			QuizCompleteEvent     = null;
			QuizResetEvent        = null;
			RedoQuestionEvent     = null;
			QuizLateStartEvent    = null;
			Quizzes.Clear();
			_quizLogger = null;
        }

		private FilteredLogger<QuizLogType> Logger
		{
			get
			{
				// Built on first use, so logSettings applies as the filter from the first message
				// on.
				if (_quizLogger != null) return _quizLogger;
				_quizLogger = new FilteredLogger<QuizLogType>($"Quiz Manager \"{base.gameObject.name}\"", this);
				_quizLogger.SetFilter(logSettings);
				return _quizLogger;
			}
		}

		public static event Action<QuizManager> QuizManagerReadyEvent;
		public static event Action<QuizManager> QuizSetEvent;
		public static event Action<QuizManager> QuizStartEvent;
		public static event Action<QuizManager> QuizLateStartEvent;
		public static event Action<QuizManager> NewQuestionEvent;
		public static event Action<QuizManager> RedoQuestionEvent;
		public static event Action<QuizManager> AnswerSubmitEvent;
		public static event Action<QuizManager> LastAttemptCorrectEvent;
		public static event Action<QuizManager> AttemptsExceededEvent;
		public static event Action<QuizManager> CorrectAnswerEvent;
		public static event Action<QuizManager> IncorrectAnswerEvent;
		public static event Action<QuizManager> QuizCompleteEvent;
		public static event Action<QuizManager> QuizResetEvent;

		private void Start()
		{
			StartCoroutine(GetReady());
		}

		/// <summary>
		/// Only the master client chooses the id and announces it. Other clients wait for the
		/// master's "ready" telegram, sent either from here or from OnPlayerEnteredRoom when they
		/// join later.
		/// </summary>
		private IEnumerator GetReady()
		{
			Logger.Log("Waiting for room...", QuizLogType.QUIZ, LogType.Log, null);

			while (!PhotonNetwork.InRoom)
			{
				yield return null;
			}

			if (!PhotonNetwork.IsMasterClient)
			{
				Logger.Log("Quiz manager is not master client, waiting for master to set up quiz", QuizLogType.QUIZ, LogType.Log, null);
				yield break;
			}

			if (HasStarted)
			{
				Logger.Log("Quiz manager is already started, skipping ready", QuizLogType.QUIZ, LogType.Log, null);
				yield break;
			}

			// An empty id gets a random one that avoids ids already in the registry; a preset id
			// that is already registered raises an exception instead.
			quizId = quizId.IsNullOrEmpty() ? QuizId.GetRandomId(Quizzes.Keys.ToHashSet()) : quizId;
			if (Quizzes.ContainsKey(quizId))
			{
				throw new InvalidOperationException($"A quiz with id \"{quizId}\" already exists!");
			}

			Logger.Log($"Preparing quiz with id \"{quizId}\"...", QuizLogType.QUIZ, LogType.Log, null);

			// Registers locally first, then sends the same id and sync flags to every other client
			// with an empty state, because at this point nothing has started.
			ReadyRPC(quizId, sync, syncQuiz, new Hashtable());
			base.photonView.SendTelegram("ready", RpcTarget.Others, quizId, sync, syncQuiz, new Hashtable());
		}

		/// <summary>
		/// Only the master answers a newcomer, sending a state whose size depends on the sync mode:
		/// eight entries for full sync, two for quiz-only sync, none otherwise. ReadyRPC relies on
		/// that size to decide what to apply.
		/// </summary>
		public override void OnPlayerEnteredRoom(Player newPlayer)
		{
			base.OnPlayerEnteredRoom(newPlayer);
			if (!PhotonNetwork.IsMasterClient) return;
			if (Equals(newPlayer, PhotonNetwork.LocalPlayer)) return;
			Hashtable state;

			if (sync)
			{
				state = new Hashtable
				        {
					        { "hasStarted", HasStarted },
					        { "quiz", currentQuiz },
					        { "questionIndex", LastQuestionIndex },
					        { "submitCount", SubmitCount },
					        { "lastAnswers", LastAnswers },
					        { "quizCompleted", IsComplete },
					        { "currentIndex", CurrentQuestionIndex },
					        { "state", _questionStates },
				        };
				Logger.Log($"Player \"{newPlayer.NickName}\" joined the room, sending full quiz data", QuizLogType.QUIZ, LogType.Log, null);
			}
			else if (syncQuiz)
			{
				state = new Hashtable
				        {
					        { "hasStarted", HasStarted },
					        { "quiz", currentQuiz },
				        };
				Logger.Log($"Player \"{newPlayer.NickName}\" joined the room, sending partial quiz data", QuizLogType.QUIZ, LogType.Log, null);
			}
			else
			{
				state = new Hashtable();
			}

			base.photonView.SendTelegram(
			                             "ready",
			                             newPlayer,
			                             quizId,
			                             sync,
			                             syncQuiz,
			                             state);
		}

		/// <summary>
		/// Registers this instance under the given id and copies the sync flags. An empty or null
		/// state leaves everything at its default; a state of two entries sets the start flag and
		/// the quiz and builds fresh question states; more than three entries restores the master's
		/// full progress.
		/// </summary>
		private void ReadyRPC(string instanceId, bool syncIn, bool syncQuizIn, Hashtable quizState)
		{
			if (Quizzes.ContainsKey(instanceId))
			{
				// Registering an id twice raises an exception, so each client must receive "ready"
				// only once per instance.
				throw new InvalidOperationException($"A quiz with id \"{instanceId}\" already exists!");
			}

			sync     = syncIn;
			syncQuiz = syncQuizIn;

			quizId = instanceId;
			Quizzes.Add(quizId, this);

			if (quizState != null
			 && quizState.Count > 0)
			{
				HasStarted = (bool)quizState["hasStarted"];
				currentQuiz = (Quiz)quizState["quiz"];

				if (quizState.Count > 3)
				{
					LastQuestionIndex = (int)quizState["questionIndex"];
					SubmitCount       = (int)quizState["submitCount"];
					_questionStates   = quizState["state"] as QuestionState[];
					// When the received states are null or empty, the array is sized to the quiz
					// but its entries stay null.
					if (_questionStates == null || _questionStates.Length == 0)
					{
						Logger.Log($"Quiz with id \"{quizId}\" has no question states, resetting to default", QuizLogType.QUIZ, LogType.Log, null);
						_questionStates = new QuestionState[currentQuiz ? currentQuiz.questions.Length : 0];
					}
					LastAnswers            = (int[])quizState["lastAnswers"];
					IsComplete             = (bool)quizState["quizCompleted"];
					CurrentQuestionIndex   = (int)quizState["currentIndex"];
				}
				else
				{
					LastQuestionIndex    = -1;
					SubmitCount          = 0;
					_questionStates      = new QuestionState[currentQuiz ? currentQuiz.questions.Length : 0];
					for (var i = 0; i < _questionStates.Length; i++)
					{
						_questionStates[i] = new QuestionState
						                     {
							                     Question     = currentQuiz.questions[i],
							                     AttemptCount = 0,
							                     LastScore    = 0,
							                     Skipped      = false,
						                     };
					}
					LastAnswers            = null;
					IsComplete          = false;
					CurrentQuestionIndex = 0;
				}

				Logger.Log(
				           $"Quiz with id \"{quizId}\" received {(quizState.Count > 3 ? "full" : "partial")} data from master client", QuizLogType.QUIZ, LogType.Log, null);
			}

			QuizManagerReadyEvent?.Invoke(this);
			Logger.Log($"Quiz manager with id \"{quizId}\" is ready, quiz is \"{CurrentQuizSynced?.name ?? "None"}\"", QuizLogType.QUIZ, LogType.Log, null);

			// A late joiner whose quiz has already started skips the normal start, so it gets the
			// late-start and new-question events here to show the current question.
			if (!HasStarted) return;
			Logger.Log($"Starting quiz with id \"{quizId}\" for late joiner", QuizLogType.QUIZ, LogType.Log, null);
			QuizLateStartEvent?.Invoke(this);

			NewQuestionEvent?.Invoke(this);
		}

		/// <summary>
		/// Starts locally with the current quiz; forceSync lets a caller send the start to the
		/// other clients even when full sync is off.
		/// </summary>
		public void StartQuiz(bool forceSync = false)
		{
			StartRPC(CurrentQuizSynced);
			if (sync || forceSync)
			{
				base.photonView.SendTelegram("start", RpcTarget.Others, CurrentQuizSynced);
			}
		}
		public static void StartQuiz(string instanceId, Quiz quiz = null, bool forceSync = false)
		{
			if (!Quizzes.TryGetValue(instanceId, out var quizManager)) { return; }

			// A quiz passed here replaces the current one directly, without the start and sameness
			// checks of CurrentQuizSynced and without sending "set_quiz".
			if (quiz)
			{
				quizManager.currentQuiz = quiz;
			}

			if (!quizManager.CurrentQuizSynced)
			{
				quizManager.Logger.Log($"Quiz manager with id \"{instanceId}\" has no quiz!", QuizLogType.QUIZ, LogType.Log, null);
				return;
			}

			quizManager.StartQuiz(forceSync);
		}

		/// <summary>
		/// The start runs as a coroutine because a remote "start" can arrive before this client has
		/// processed "ready"; it waits until this instance is registered under quizId.
		/// </summary>
		private void StartRPC(Quiz quiz)
		{
			if (_waiting) return;
			StartCoroutine(Start());
			return;

			IEnumerator Start()
			{
				_waiting = true;
				// Taken before IsInProgress is set, so it detects a second start: any earlier
				// submit, completion or start in progress counts, and QuizResetEvent is then
				// raised.
				var hasRestarted = SubmitCount > 0 || IsComplete || IsInProgress;
				IsInProgress = true;
				Logger.Log("Waiting for quiz to be ready...", QuizLogType.QUIZ, LogType.Log, null);
				while (!Quizzes.ContainsKey(quizId) || !Quizzes[quizId].Equals(this))
				{
					yield return null;
				}

				Logger.Log($"Starting quiz, submit count is {SubmitCount} at start", QuizLogType.QUIZ, LogType.Log, null);
				// Resets all progress, including the cached answer selection, before the new
				// question states are built.
				_answerCache.Clear();
				HasStarted        = true;
				currentQuiz         = quiz;
				LastQuestionIndex = -1;
				LastAnswers       = null;
				CurrentQuestionIndex = 0;
				SubmitCount       = 0;
				if (randomizeQuestions || randomizeAnswers)
				{
					// Shuffling is applied to the result of Clone, and that result replaces
					// currentQuiz for this run.
					var quizClone = currentQuiz.Clone();
					if (randomizeQuestions)
					{
						quizClone.ShuffleQuestions();
						Logger.Log("Randomizing questions", QuizLogType.QUIZ, LogType.Log, null);
					}

					if (randomizeAnswers)
					{
						quizClone.ShuffleAnswers();
						Logger.Log("Randomizing answers", QuizLogType.QUIZ, LogType.Log, null);
					}

					currentQuiz = quizClone;
				}

				// A quiz with no questions, or none at all, keeps the previous question states.
				if (currentQuiz && currentQuiz.questions.Length != 0)
				{
					_questionStates = new QuestionState[currentQuiz.questions.Length];
					for (var i = 0; i < _questionStates.Length; i++)
					{
						_questionStates[i] = new QuestionState
						                     {
							                     Question     = currentQuiz.questions[i],
							                     AttemptCount = 0,
							                     LastScore    = 0,
							                     Skipped      = false,
						                     };
					}
				}

				if (hasRestarted)
				{
					IsComplete = false;
					Logger.Log($"Quiz with id \"{quizId}\" was reset", QuizLogType.QUIZ, LogType.Log, null);
					QuizResetEvent?.Invoke(this);
				}

				QuizStartEvent?.Invoke(this);
				Logger.Log($"Quiz with id \"{quizId}\" was started", QuizLogType.QUIZ, LogType.Log, null);
				NewQuestionEvent?.Invoke(this);
				_waiting = false;
			}
		}

		/// <summary>
		/// Does nothing before the start or after completion; an index outside the states is
		/// ignored silently in SetQuestionRPC.
		/// </summary>
		public void SetQuestion(int questionIndex)
		{
			if (IsComplete
			 || !HasStarted)
			{
				return;
			}
			SetQuestionRPC(questionIndex);
			if (sync)
			{
				base.photonView.SendTelegram("set_question", RpcTarget.Others, questionIndex);
			}
		}

		public static void SetCurrentQuestion(string instanceId, int questionIndex)
		{
			if (!Quizzes.TryGetValue(instanceId, out var quizManager)) { return; }

			if (quizManager.IsComplete
			 || !quizManager.HasStarted)
			{
				return;
			}

			quizManager.SetQuestion(questionIndex);
		}

		private void SetQuestionRPC(int questionIndex)
		{
			if (_questionStates == null
			 || questionIndex < 0
			 || questionIndex >= _questionStates.Length)
			{
				return;
			}

			CurrentQuestionIndex = questionIndex;

			NewQuestionEvent?.Invoke(this);

			Logger.Log($"Question {questionIndex + 1} was set as current", QuizLogType.QUESTION, LogType.Log, null);
		}

		public void RedoQuestion()
		{
			if (IsComplete
			 || !HasStarted)
			{
				return;
			}
			RedoRPC();
			if (sync)
			{
				base.photonView.SendTelegram("redo", RpcTarget.Others);
			}
		}
		public static void RedoCurrentQuestion(string instanceId)
		{
			if (!Quizzes.TryGetValue(instanceId, out var quizManager)) { return; }

			if (quizManager.IsComplete
			 || !quizManager.HasStarted)
			{
				return;
			}

			quizManager.RedoQuestion();
		}

		/// <summary>
		/// Only clears the selected answers and raises the redo event; attempt counts and scores
		/// stay as they are.
		/// </summary>
		private void RedoRPC()
		{
			_answerCache.Clear();
			Logger.Log($"Redoing question {CurrentQuestionIndex + 1} out of {CurrentQuizSynced.questions.Length}", QuizLogType.QUESTION, LogType.Log, null);
			RedoQuestionEvent?.Invoke(this);
		}

		public void AdvanceCurrentQuestion()
		{
			if (!HasStarted)
			{
				return;
			}
			// The local player is sent as the submitter so that every client writes the same name
			// in the lab report.
			AdvanceRPC(PhotonNetwork.LocalPlayer);
			if (sync)
			{
				base.photonView.SendTelegram("advance", RpcTarget.Others, PhotonNetwork.LocalPlayer);
			}
		}
		public static void AdvanceCurrentQuestion(string instanceId)
		{
			if (!Quizzes.TryGetValue(instanceId, out var quizManager)) { return; }

			if (quizManager.IsComplete
			 || !quizManager.HasStarted)
			{
				return;
			}
			quizManager.AdvanceCurrentQuestion();
		}

		/// <summary>
		/// When the current question is the last one, advancing completes the quiz instead of
		/// moving the index, whatever the scores are. For example, with 5 questions and index 4,
		/// advancing sets IsComplete.
		/// </summary>
		private void AdvanceRPC(Player submitter)
		{
			if (CurrentQuestionIndex >= CurrentQuizSynced.questions.Length - 1)
			{
				IsInProgress = false;
				IsComplete   = true;
				QuizCompleteEvent?.Invoke(this);
				Logger.Log(
				           $"Quiz with id \"{quizId}\" was advanced past last question and is considered complete", QuizLogType.QUIZ, LogType.Log, null);
				LabReport.Instance.AddWithTimeStamp(
				                                    $"{submitter.NickName} completed quiz {CurrentQuizSynced.name} with a score of {Score}");
				return;
			}

			var state    = _questionStates   [CurrentQuestionIndex];
			var question = _questionStates[CurrentQuestionIndex].Question;
			// Leaving a question that has neither full marks nor partial credit marks it Skipped,
			// which blocks later submits to it and counts it as done toward completion.
			if (state.LastScore < question.questionScore
			 && !question.allowPartialCredit)
			{
				_questionStates[CurrentQuestionIndex].Skipped = true;
			}

			CurrentQuestionIndex++;
			_answerCache.Clear();
			Logger.Log(
			           $"Current advanced by one, is now {CurrentQuestionIndex + 1} out of {CurrentQuizSynced.questions.Length}", QuizLogType.QUESTION, LogType.Log, null);
			NewQuestionEvent?.Invoke(this);
		}

		public void SubmitCurrent(int[] answerIndices)
		{
			if (IsComplete
			 || !HasStarted)
			{
				return;
			}
			SubmitCurrent(quizId, answerIndices);
		}
		/// <summary>
		/// Passing null for the answers submits the cached selection of the current question.
		/// </summary>
		public static void SubmitCurrent(string instanceId, int[] answerIndices = null)
		{
			if (!Quizzes.TryGetValue(instanceId, out var quizManager)) { return; }

			Submit(quizManager, quizManager.CurrentQuestionIndex, answerIndices);
		}
		public void SubmitAnswer(int questionIndex, int[] answerIndices = null)
		{
			if (IsComplete
			 || !HasStarted)
			{
				return;
			}
			SubmitAnswer(quizId, questionIndex, answerIndices);
		}

		public static void SubmitAnswer(string instanceId, int questionIndex, int[] answerIndices = null)
		{
			if (!Quizzes.TryGetValue(instanceId, out var quizManager)) { return; }

			Submit(quizManager, questionIndex, answerIndices);
		}
		
		/// <summary>
		/// Applies the submit locally first and sends it only when sync is on; an empty selection,
		/// whether passed in or taken from the cache, is logged and nothing is sent.
		/// </summary>
		private static void Submit(QuizManager quizManager, int questionIndex, int[] answerIndices)
		{
			if (quizManager.IsComplete
			 || !quizManager.HasStarted)
			{
				quizManager.Logger.Log(
				                       $"Cannot submit answer to question {questionIndex + 1} for quiz with id \"{quizManager.quizId}\", Started: {quizManager.HasStarted}, Complete: {quizManager.IsComplete}", QuizLogType.QUIZ, LogType.Log, null);
				return;
			}
			answerIndices ??= quizManager._answerCache.ToArray();
			if (answerIndices == null || answerIndices.Length == 0)
			{
				quizManager.Logger.Log(
				                       $"No answers provided to submit for quiz with id \"{quizManager.quizId}\"", QuizLogType.QUIZ, LogType.Log, null);
				return;
			}
			quizManager.SubmitRPC(PhotonNetwork.LocalPlayer, questionIndex, answerIndices);

			if (quizManager.sync)
			{
				quizManager.photonView
				           .SendTelegram(
				                         "submit",
				                         RpcTarget.Others,
				                         PhotonNetwork.LocalPlayer,
				                         questionIndex, answerIndices);
			}
		}

		/// <summary>
		/// Checks run in order: the quiz must be started and not complete, the index must point at
		/// an existing state with a question, and every answer index must lie within that
		/// question's answers. A question with full marks, no attempts left, or Skipped ignores
		/// further submits, and those checks do not use an attempt.
		/// </summary>
		private void SubmitRPC(Player submitter, int questionIndex, int[] answerIndices)
		{
			if (IsComplete
			 || !HasStarted)
			{
				return; // Prevent submits while complete or not started
			}

			if (_questionStates == null
			 || questionIndex < 0
			 || questionIndex >= _questionStates.Length
			 || _questionStates[questionIndex] == null)
			{
				return;
			}

			var state    = _questionStates   [questionIndex];
			var question = state.Question;

			if (question == null
			 || answerIndices == null)
			{
				return;
			}

			var answerCount = question.answers.Count();
			if (answerIndices.Any(answerIndex => answerIndex < 0 || answerIndex >= answerCount))
			{
				return;
			}

			if (state.LastScore >= question.questionScore
			 || state.AttemptCount >= question.attempts
			 || state.Skipped)
			{
				return;
			}

			// The attempt is counted before grading, so a wrong answer still uses up one attempt.
			state.AttemptCount++;
			SubmitCount++;
			LastQuestionIndex = questionIndex;
			LastAnswers       = answerIndices;

			AnswerSubmitEvent?.Invoke(this);

			Logger.Log("Checking completeness and answer correctness", QuizLogType.QUIZ, LogType.Log, null);
			var answerCorrect = CheckAnswer(question, answerIndices);
			var earnedScore   = CalculateEarnedScore(question, answerIndices);

			// Only a correct answer overwrites LastScore, so a later wrong attempt never lowers
			// the score already earned.
			if (answerCorrect)
			{
				state.LastScore = earnedScore;
			}

			// Optional questions are left out, so the quiz completes once every required question
			// is done, even if optional ones were never answered.
			IsComplete = _questionStates.Where(stateToCheck => !stateToCheck.Question.isOptional)
			                            .All(IsQuestionDone);

			if (answerCorrect)
			{
				CorrectAnswerEvent?.Invoke(this);
				Logger.Log($"Answer to question {questionIndex + 1} was correct", QuizLogType.ANSWER, LogType.Log, null);
				Logger.Log($"Score from question was {earnedScore}, total score is now {Score}", QuizLogType.SCORE, LogType.Log, null);
			}
			else
			{
				IncorrectAnswerEvent?.Invoke(this);
				Logger.Log($"Answer to question {questionIndex + 1} was incorrect", QuizLogType.ANSWER, LogType.Log, null);
			}

			LabReport.Instance.AddWithTimeStamp(
			                                    $"{submitter.NickName} got question {questionIndex + 1} {(answerCorrect ? "correct" : "incorrect")} and earned {earnedScore} points for quiz {CurrentQuizSynced.name}");

			// On the final allowed attempt, exactly one of the two events fires, depending on
			// whether that attempt was correct.
			if (state.AttemptCount >= question.attempts)
			{
				if (answerCorrect)
				{
					LastAttemptCorrectEvent?.Invoke(this);
				}
				else
				{
					AttemptsExceededEvent?.Invoke(this);
				}

				LabReport.Instance.AddWithTimeStamp(
				                                    $"{submitter.NickName} reached the attempts limit for question {questionIndex + 1} for quiz {CurrentQuizSynced.name}");
				Logger.Log($"Attempts limit for question {questionIndex + 1} reached", QuizLogType.QUESTION, LogType.Log, null);
			}


			if (!IsComplete)
			{
				Logger.Log($"Quiz is not yet complete", QuizLogType.QUIZ, LogType.Log, null);
				return;
			}

			IsInProgress = false;
			QuizCompleteEvent?.Invoke(this);
			Logger.Log($"Quiz with id \"{quizId}\" is complete", QuizLogType.QUIZ, LogType.Log, null);
			LabReport.Instance.AddWithTimeStamp(
			                                    $"{submitter.NickName} completed quiz {CurrentQuizSynced.name} with a score of {Score}");
		}

		/// <summary>
		/// Counts how many answers are marked correct and how many of the selected indices hit
		/// correct or incorrect answers. Indices must lie within the answer list. An index repeated
		/// in the selection is counted each time.
		/// </summary>
		public static bool CheckAnswer(Quiz.MultiChoiceQuestion multiChoiceQuestion, int[] answerIndices)
		{
			var numCorrectAnswers   = multiChoiceQuestion.answers.Count(answer => answer.isCorrect);
			var numCorrectSelected  = answerIndices.Count(answerIndex => multiChoiceQuestion.answers[answerIndex].isCorrect);
			var numIncorrectSelected = answerIndices.Count(answerIndex => !multiChoiceQuestion.answers[answerIndex].isCorrect);

			// If partial credit is allowed, we require at least one correct answer
			// and no incorrect one.
			if (multiChoiceQuestion.allowPartialCredit)
			{
				return numCorrectSelected > 0 && numIncorrectSelected == 0;
			}

			// Otherwise, every correct answer must be selected and no incorrect answer may be included.
			return numCorrectSelected == numCorrectAnswers && numIncorrectSelected == 0;
		}
		
		public bool CheckCurrentAnswer(int[] answerIndices)
		{
			return CheckAnswer(CurrentQuestion, answerIndices);
		}

		/// <summary>
		/// A wrong answer scores 0 and an answer without partial credit scores full marks. With
		/// partial credit the score is the share of correct answers selected, rounded up and capped
		/// at full marks: 2 of 3 correct with questionScore 10 gives ceil(6.67) = 7.
		/// </summary>
		public static int CalculateEarnedScore(Quiz.MultiChoiceQuestion multiChoiceQuestion, int[] answerIndices)
		{
			var numCorrectAnswers  = multiChoiceQuestion.answers.Count(answer => answer.isCorrect);
			var numCorrectSelected = answerIndices.Count(answerIndex => multiChoiceQuestion.answers[answerIndex].isCorrect);
			if (!CheckAnswer(multiChoiceQuestion, answerIndices))
			{
				return 0;
			}
			
			if (!multiChoiceQuestion.allowPartialCredit)
			{
				return multiChoiceQuestion.questionScore;
			}

			return Mathf.Min(
			                 Mathf.CeilToInt(((float)numCorrectSelected / numCorrectAnswers) * multiChoiceQuestion.questionScore),
			                 multiChoiceQuestion.questionScore);
		}
		
		public int CalculateEarnedScore(int[] answerIndices)
		{
			return CalculateEarnedScore(CurrentQuestion, answerIndices);
		}
		
		/// <summary>
		/// Sums questionScore over the quiz's questions, leaving optional ones out by default; the
		/// overload taking an id returns -1 when no quiz has that id.
		/// </summary>
		public static int CalculateTotalScore(Quiz quiz, bool excludeOptional = true)
		{
			return quiz.questions
			           .Where(q => !excludeOptional || !q.isOptional)
			           .Select(q => q.questionScore)
			           .Sum();
		}
		
		public static int CalculateTotalScore(string quizId, bool excludeOptional = true)
		{
			return Quizzes.TryGetValue(quizId, out var quizManager)
			       ? CalculateTotalScore(quizManager.CurrentQuizSynced, excludeOptional)
			       : -1;
		}

		public int CalculateTotalScore(bool excludeOptional = true)
		{
			return CalculateTotalScore(CurrentQuizSynced, excludeOptional);
		}

		/// <summary>
		/// Returns -1 when the id is unknown, no quiz is set, or the quiz has not started;
		/// otherwise it returns the allowed attempts minus the used ones.
		/// </summary>
		public static int AttemptsRemaining(string instanceId, int questionIndex)
		{
			if (!Quizzes.TryGetValue(instanceId, out var quizManager)) { return -1; }

			if (!quizManager.CurrentQuizSynced) return -1;
			if (!quizManager.HasStarted)         return -1;

			var max  = quizManager._questionStates[questionIndex].Question.attempts;
			var used = quizManager._questionStates[questionIndex].AttemptCount;
			return max - used;
		}

		public int AttemptsRemaining(int questionIndex)
		{
			return AttemptsRemaining(quizId, questionIndex);
		}

		public static bool IsQuestionDone(string instanceId, int questionIndex = -1)
		{
			if (!Quizzes.TryGetValue(instanceId, out var quizManager)) { return false; }

			if (!quizManager.CurrentQuizSynced) return false;
			if (!quizManager.HasStarted)         return false;

			return quizManager.IsQuestionDone(questionIndex);
		}

		/// <summary>
		/// A negative index means the current question.
		/// </summary>
		public bool IsQuestionDone(int questionIndex = -1)
		{
			if (questionIndex < 0)
			{
				questionIndex = CurrentQuestionIndex;
			}
			return IsQuestionDone(_questionStates[questionIndex]);
		}

		/// <summary>
		/// A question is done when its attempts are used up, it has full marks, it was skipped, or
		/// it allows partial credit and has earned any points, since any correct answer there ends
		/// further submits.
		/// </summary>
		private bool IsQuestionDone(QuestionState state)
		{
			return false
			    || state.AttemptCount >= state.Question.attempts // Attempts exceeded
			    || state.LastScore    >= state.Question.questionScore // Perfect score
			    || state.Skipped // Skipped
			    || state.Question.allowPartialCredit && state.LastScore > 0; // Partial credit allowed
			                                                                 // and the player has earned some points
			                                                                 // thus does not require any more submits
		}
		
		public static bool IsQuestionPartiallyCorrect(string instanceId, int questionIndex = -1)
		{
			if (!Quizzes.TryGetValue(instanceId, out var quizManager)) { return false; }

			if (!quizManager.CurrentQuizSynced) return false;
			if (!quizManager.HasStarted)         return false;

			return quizManager.IsQuestionPartiallyCorrect(questionIndex);
		}
		
		public bool IsQuestionPartiallyCorrect(int questionIndex = -1)
		{
			if (questionIndex < 0)
			{
				questionIndex = CurrentQuestionIndex;
			}
			return IsQuestionPartiallyCorrect(_questionStates[questionIndex]);
		}

		/// <summary>
		/// Any earned points count, so a question with full marks also reports true.
		/// </summary>
		private bool IsQuestionPartiallyCorrect(QuestionState state)
		{
			return state.LastScore > 0;
		}

		private readonly HashSet<int> _answerCache = new HashSet<int>();

		public class QuestionState
		{
			public Quiz.MultiChoiceQuestion Question;
			public int               AttemptCount;
			public int               LastScore;
			public bool              Skipped;

			/// <summary>
			/// Writes AttemptCount as 4 bytes from offset 0, LastScore as 4 bytes from offset 4 and
			/// Skipped as 1 byte at offset 8, with the serialized question copied from offset 9.
			/// BitConverter uses the machine's byte order.
			/// </summary>
			public static byte[] Serialize(object stateIn)
			{
				if (stateIn is not QuestionState state)
				{
					throw new ArgumentException("Invalid state type for serialization", nameof(stateIn));
				}

				var questionBytes = Quiz.MultiChoiceQuestion.SerializeQuestion(state.Question);
				var data          = new byte[4 + 4 + 4 + 1 + questionBytes.Length];

				var pointer = 0;
				BitConverter.GetBytes(state.AttemptCount).CopyTo(data, pointer);
				pointer += 4;
				BitConverter.GetBytes(state.LastScore).CopyTo(data, pointer);
				pointer += 4;
				BitConverter.GetBytes(state.Skipped).CopyTo(data, pointer);
				pointer++;
				questionBytes.CopyTo(data, pointer);

				return data;
			}

			/// <summary>
			/// Rejects input shorter than 13 bytes, reads the three fields from the same offsets
			/// Serialize uses, and passes every byte from offset 9 to the end to the question
			/// deserializer.
			/// </summary>
			public static object Deserialize(byte[] bytesIn)
			{
				if (bytesIn == null || bytesIn.Length < 13)
				{
					throw new ArgumentException("Invalid byte array for deserialization", nameof(bytesIn));
				}

				var state   = new QuestionState();
				var pointer = 0;

				state.AttemptCount = BitConverter.ToInt32(bytesIn, pointer);
				pointer+= 4;
				state.LastScore    = BitConverter.ToInt32(bytesIn, pointer);
				pointer+= 4;
				state.Skipped      = BitConverter.ToBoolean(bytesIn, pointer);
				pointer++;

				var questionLength = bytesIn.Length - pointer;
				var questionBytes  = new byte[questionLength];
				Array.Copy(bytesIn, pointer, questionBytes, 0, questionLength);

				state.Question = Quiz.MultiChoiceQuestion.DeserializeQuestion(questionBytes);

				return state;
			}
		}
	}
}
