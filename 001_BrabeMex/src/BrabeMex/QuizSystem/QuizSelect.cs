/*
 * Fetches quizzes from the source chosen by listSource and fills listRoot with one button per
 * quiz. Every quiz is listed, labelled "Select" or "(incompatible)" according to filter.Matches,
 * and the same test is passed as validate. Picking a quiz either starts it at once or sets it as
 * the synced quiz, then hides the list. A _lock flag keeps overlapping builds from running.
 * ResetList clears the old buttons and rebuilds, while ChangeSource only switches the source and
 * raises an event.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using BrabeMex.Startup;

namespace BrabeMex.QuizSystem
{
    /// <summary>
    /// Quiz selection UI. Builds a list of quizzes from various sources.
    /// </summary>
    public sealed class QuizSelect : MonoBehaviour
    {
        /// <summary>
        /// ChangeSource casts an int to this enum, so 0 is UserFiles, 1 is SourceFile and 2 is
        /// Assignments.
        /// </summary>
        public enum ListSource : int
        {
            UserFiles,
            SourceFile,
            Assignments
        }

        [Header("Strings")]
        public string loadingString = "Loading quizzes...";
        public string notLoggedInString = "Not logged in!";
        public string noQuizzesString = "No quizzes found!";

        public string failedToLoadString = "Failed to load quizzes!";
        public string incompatibleString = "(incompatible): ";
        public string selectString = "Select: ";

        public ListSource listSource;
        public string sourceFileUrl;

        [Header("Quiz")]
        public string quizId;
        public QuizFilter filter;

        public bool autoStart;

        [Header("UI")]
        public Transform listRoot;
        public GameObject buttonPrefab;
        public TMP_Text loadingText;

        Quiz[] _quizzes;
        /// <summary>
        /// Set while Build runs; a Build call made while it is set returns at once without
        /// building.
        /// </summary>
        bool _lock;

        public UnityEvent<ListSource> onChangeListSource;

        public void Start()
        {
            Build();
        }

        /// <summary>
        /// This function, when called, forces the list to be rebuilt.
        /// </summary>
        public void ResetList()
        {
            // Without a list root there is nothing to clear or fill, so no rebuild happens.
            if (!listRoot)
            {
                return;
            }

            listRoot.gameObject.SetActive(true);
            foreach (Transform child in listRoot)
            {
                Destroy(child.gameObject);
            }

            Build();
        }

        // Builds a list of quizzes
        async System.Threading.Tasks.Task Build()
        {
            if (_lock)
            {
                return;
            }

            _lock = true;
            loadingText.text = loadingString;

            System.Threading.Tasks.Task<Quiz[]> getQuizzesTask;

            if (listSource == ListSource.UserFiles)
            {
                // Loading user files needs both an account instance and a login; otherwise the
                // not-logged-in text is shown.
                if (!VXRAccount.Instance || !VXRAccount.Instance.IsLoggedIn)
                {
                    loadingText.text = notLoggedInString;
                    _lock = false;
                    Debug.Log("Not logged in, cannot load quizzes");
                    return;
                }

                getQuizzesTask = Quiz.GetQuizzesFromNexus();
            }
            else if (listSource == ListSource.SourceFile)
            {
                getQuizzesTask = Quiz.GetQuizzesFromSourceFile(sourceFileUrl);
            }
            else if (listSource == ListSource.Assignments)
            {
                getQuizzesTask = Quiz.GetQuizzesFromAssignments();
            }
            else
            {
                return;
            }


            // Checks the task once per frame instead of awaiting it directly, so the UI work below
            // continues from Unity's frame loop.
            while (!getQuizzesTask.IsCompleted)
            {
                //wait 1 frame
                await Awaitable.NextFrameAsync();
            }

            // On failure the exception is logged and the list is left empty with the failure text
            // shown.
            if (getQuizzesTask.IsFaulted)
            {
                loadingText.text = failedToLoadString;
                Debug.Log("Fatal error loading quizzes, see below for details");
                Debug.Log(getQuizzesTask.Exception);
                _lock = false;
                return;
            }

            _quizzes = getQuizzesTask.Result;

            if (_quizzes.Length == 0)
            {
                loadingText.text = noQuizzesString;
                _lock = false;
                Debug.Log("No quizzes found");
                return;
            }
            else
            {
                loadingText.text = "";
            }

            // The callback ignores its last two arguments; after a quiz is picked, the list root
            // is hidden until ResetList shows it again.
            UIUtils.BuildSelectableList<Quiz, Button>(
                callback: (quiz, _, _) =>
                {
                    // Starts the quiz directly when autoStart is set; otherwise it sets the quiz
                    // as the synced quiz of the QuizManager instance for quizId.
                    if (autoStart)
                    {
                        //we are a student, start the quiz
                        QuizManager.StartQuiz(quizId, quiz);
                    }
                    else
                    {
                        //we are in teacher or playground, load quiz synced
                        QuizManager.GetInstance(quizId).CurrentQuizSynced = quiz;
                    }

                    loadingText.text = "Selected: \"" + quiz.name + "\"";

                    listRoot.gameObject.SetActive(false);
                },
                getString: (quiz, _) => filter.Matches(quiz)
                    ? selectString + "\"" + quiz.name + "\""
                    : incompatibleString + "\"" + quiz.name + "\"",
                data: _quizzes,
                buttonPrefab: buttonPrefab,
                root: listRoot,
                validate: quiz => filter.Matches(quiz));

            _lock = false;
        }

        /// <summary>
        /// Changing the source does not rebuild the list; ResetList must be called to load quizzes
        /// from the new source.
        /// </summary>
        public void ChangeSource(int source)
        {
            listSource = (ListSource)source;
            onChangeListSource?.Invoke(listSource);
        }
    }
}
