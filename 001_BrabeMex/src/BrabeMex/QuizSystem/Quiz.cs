/*
 * Defines a quiz asset made of multiple-choice questions and moves it between memory, a compact
 * versioned binary format, local files under Application.persistentDataPath, and the account's
 * remote file store. Each path that loads a quiz, whether from the account's user files,
 * assignment lessons, a list file under NorveVikLinks.BrabeMexBlob or local disk, ends in
 * Deserialize, and each path that stores one starts from Serialize, so the two must keep the same
 * field order. The account-backed methods read VXRAccount.Instance, and several first check its
 * login state. The instance methods copy, shuffle and inspect the questions in place.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using System.IO;

namespace BrabeMex.QuizSystem
{
    [Serializable]
    [CreateAssetMenu(fileName = "New Quiz", menuName = "BrabeMex/Quiz")]
    public sealed class Quiz : ScriptableObject
    {
        /// <summary>
        /// Written as the first Int32 of every serialized quiz; Deserialize rejects any other
        /// value, so pairing a layout change with a new value keeps files in the old layout from
        /// being misread.
        /// </summary>
        public const int Version = 1;
        /// <summary>
        /// Extension appended to the file name on save, load, upload and download; callers pass
        /// names without it.
        /// </summary>
        public const string FileType = ".test";

        [Tooltip("Text explaining what the quiz is about")]
        public string description;

        [Tooltip("Text to be displayed when the quiz is completed")]
        public string endMessage;

        [Tooltip("The questions that make up the quiz")]
        public MultiChoiceQuestion[] questions;


        #region Static Fetch Metthods

        /// <summary>
        /// Deserializes each user file whose name ends in FileType, awaiting each download in turn
        /// so the result keeps the order of UserFiles. Returns an empty array when not logged in. A
        /// file with a truncated body or an impossible count throws and ends the whole call, while
        /// a version mismatch yields an empty quiz in that slot.
        /// </summary>
        public static async Task<Quiz[]> GetQuizzesFromNexus()
        {
            if (!BrabeMex.Startup.VXRAccount.Instance || !BrabeMex.Startup.VXRAccount.Instance.IsLoggedIn)
            {
                Debug.LogError("Not logged in, cannot fetch quizzes from nexus!");
                return Array.Empty<Quiz>();
            }

            VXRUserFile[] quizFiles = BrabeMex.Startup.VXRAccount.Instance.UserFiles.Where(file => file.name.EndsWith(FileType)).ToArray();
            var quizzes = new Quiz[quizFiles.Length];
            for (int i = 0; i < quizFiles.Length; i++)
            {
                Quiz loadQuiz = Deserialize(await quizFiles[i].GetFile()) as Quiz;
                quizzes[i] = loadQuiz;
            }

            return quizzes;
        }

        /// <summary>
        /// Keeps only assignments whose resource is a user file and whose first lesson-plan item is
        /// typed user_files_quiz, then loads the bytes named by that item's reference and
        /// deserializes them in order. A null reference is replaced by an empty string before
        /// loading.
        /// </summary>
        public static async Task<Quiz[]> GetQuizzesFromAssignments()
        {
            if (!BrabeMex.Startup.VXRAccount.Instance || !BrabeMex.Startup.VXRAccount.Instance.IsLoggedIn)
            {
                Debug.LogError("Not logged in, cannot fetch quizzes from assignments!");
                return Array.Empty<Quiz>();
            }

            NexusAssignmentManager.NexusAssignment[] quizAssignments = NexusAssignmentManager.Instance.Assignments.Where(assignment =>
            {
                return assignment.Resource == NexusAssignmentManager.NexusAssignment.ResourceType.UserFile &&
                       assignment.lessonPlan.items[0].assetInfo.type == "user_files_quiz";
            }).ToArray();
            var quizzes = new Quiz[quizAssignments.Length];
            for (int i = 0; i < quizAssignments.Length; i++)
            {
                Quiz loadQuiz = Deserialize(await VXRLMenuAssetRetriever.LoadBytesFromFile(quizAssignments[i].lessonPlan.items[0].assetInfo.reference??"")) as Quiz;
                quizzes[i] = loadQuiz;
            }
            return quizzes;
        }

        /// <summary>
        /// Treats fileUrl as a path below NorveVikLinks.BrabeMexBlob to a list file whose entries,
        /// split with RemoveEmptyEntries, are quiz file names relative to the list's own folder.
        /// For fileUrl "sets/list.txt" with entry "a.test", the list is read from
        /// BrabeMexBlob/sets/list.txt and the quiz from BrabeMexBlob/sets/a.test.
        /// </summary>
        public static async Task<Quiz[]> GetQuizzesFromSourceFile(string fileUrl)
        {
            fileUrl = NorveVikLinks.BrabeMexBlob + '/' + fileUrl;
            string[] sourceFile = await VXRLMenuAssetRetriever.LoadStringListFromFile(fileUrl,StringSplitOptions.RemoveEmptyEntries);
            // Everything before the last slash, i.e. the list file's folder; the slash joined on
            // above guarantees LastIndexOf never returns -1 here.
            string path = fileUrl.Substring(0, fileUrl.LastIndexOf('/'));

            var quizzes = new Quiz[sourceFile.Length];
            Debug.Log(fileUrl);
            for (int i = 0; i < sourceFile.Length; i++)
            {
                Debug.Log(sourceFile[i]);
                Quiz loadQuiz = Deserialize(await VXRLMenuAssetRetriever.LoadBytesFromFile(path + "/" + sourceFile[i])) as Quiz;
                quizzes[i] = loadQuiz;
            }
            return quizzes;
        }

        /// <summary>
        /// Counts with the same extension filter as GetQuizzesFromNexus, without downloading
        /// anything.
        /// </summary>
        public static int GetQuizCount()
        {
            return BrabeMex.Startup.VXRAccount.Instance.UserFiles.Count(file => file.name.EndsWith(FileType));
        }

        #endregion

        #region Save and Load Methods

        /// <summary>
        /// Writes Serialize(toSave) to persistentDataPath/fileName plus FileType, overwriting any
        /// existing file; a fileName that already ends in the extension gets it twice.
        /// </summary>
        public static async Task SaveQuiz(Quiz toSave, string fileName)
        {
            string persistentPath = Path.Combine(Application.persistentDataPath, fileName);
            byte[] binaryAsset = Quiz.Serialize(toSave);
            await File.WriteAllBytesAsync(persistentPath + Quiz.FileType, binaryAsset);
        }

        /// <summary>
        /// Reads back a file written by SaveQuiz or DownloadFile. The cast cannot fail because
        /// Deserialize always returns a Quiz, though a version mismatch yields an empty one; a
        /// missing file throws FileNotFoundException.
        /// </summary>
        public static async Task<Quiz> LoadQuiz(string fileName)
        {
            return (Quiz)Quiz.Deserialize(await File.ReadAllBytesAsync(Path.Combine(Application.persistentDataPath, fileName+Quiz.FileType)));
        }

        #endregion

        #region Nexus Upload Methods

        /// <summary>
        /// Uploads the already saved local file instead of reserializing; returns false without
        /// touching disk for logged-out or demo sessions.
        /// </summary>
        public static async Task<bool> UploadQuizFile(string fileName)
        {
            if (!BrabeMex.Startup.VXRAccount.Instance.IsLoggedIn || BrabeMex.Startup.VXRAccount.Instance.IsLoggedInDemoAccount)
            {
                return false;
            }
            byte[] data = await File.ReadAllBytesAsync(Path.Combine(Application.persistentDataPath, fileName + Quiz.FileType));
            return await UploadQuizData(fileName, data);
        }

        /// <summary>
        /// Serializes the in-memory quiz and uploads it under the asset's name, so the remote file
        /// is that name plus FileType.
        /// </summary>
        public static async Task<bool> UploadQuiz(Quiz quiz)
        {
            byte[] data = Quiz.Serialize(quiz);
            return await UploadQuizData(quiz.name,data);
        }

        /// <summary>
        /// Posts a multipart form to the files/create endpoint with the bytes in a data field, the
        /// name carrying FileType and a fixed VXRLQuizzes folder, authorized by the account's
        /// bearer token. Returns true only for UnityWebRequest.Result.Success; connection, protocol
        /// and data errors all give false.
        /// </summary>
        private static async Task<bool> UploadQuizData(string fileName,byte[] data)
        {
            WWWForm form = new WWWForm();
            string url = NorveVikLinks.NexusApiUrl + "/files/create";

            form.AddField("mime", "application/octet-stream");
            form.AddField("name", fileName + Quiz.FileType);
            form.AddField("path", "VXRLQuizzes");
            // Add the asset file
            form.AddBinaryData("data", data, fileName+Quiz.FileType, "application/octet-stream");

            using UnityWebRequest request = UnityWebRequest.Post(url, form);
            request.SetRequestHeader("Authorization", "Bearer " + BrabeMex.Startup.VXRAccount.Instance.apiKey.token);
            var asyncOp = request.SendWebRequest();
            Debug.Log("Uploading quiz file...");
            // Polls isDone once per frame through Awaitable.NextFrameAsync, which resumes on the
            // main thread where the request's result is then read.
            while (!asyncOp.isDone)
            {
                await Awaitable.NextFrameAsync();
            }
            Debug.Log(request.result);
            return request.result == UnityWebRequest.Result.Success;
        }

        #endregion

        #region Download Methods

        /// <summary>
        /// Finds the user file whose name exactly equals fileName plus FileType, using a
        /// case-sensitive comparison, and awaits its contents.
        /// </summary>
        private static async Task<byte[]> DownloadRawQuiz(string fileName)
        {
            return await BrabeMex.Startup.VXRAccount.Instance.UserFiles.Find((file) => file.name == fileName + Quiz.FileType).GetFile();
        }

        /// <summary>
        /// Copies a remote quiz file byte for byte into local storage where LoadQuiz can read it.
        /// Only the local write is guarded: a failed write is logged and returns false, while
        /// errors from the download itself propagate to the caller.
        /// </summary>
        public static async Task<bool> DownloadFile(string fileName)
        {
            byte[] downloadData = await DownloadRawQuiz(fileName);

            // Save the downloaded data to a file
            string persistentPath = Path.Combine(Application.persistentDataPath, fileName + FileType);
            try
            {
                await File.WriteAllBytesAsync(persistentPath, downloadData);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Refreshes an existing quiz object from the remote file with the same name, copying
        /// fields into it so anything holding this instance sees the new content. Any exception,
        /// including a failed download or malformed bytes, is logged and turned into false.
        /// </summary>
        public static async Task<bool> DownloadQuizData(Quiz quiz)
        {
            if (!BrabeMex.Startup.VXRAccount.Instance.IsLoggedIn || BrabeMex.Startup.VXRAccount.Instance.IsLoggedInDemoAccount)
            {
                Debug.LogError("Not logged in");
                return false;
            }

            try
            {
                Quiz downloadedData = Deserialize(await Quiz.DownloadRawQuiz(quiz.name)) as Quiz;
                if (!downloadedData)
                {
                    Debug.LogError("Failed to deserialize quiz data");
                    return false;
                }
                // questions is assigned rather than copied, so the passed quiz now holds the array
                // built by Deserialize.
                quiz.name = downloadedData.name;
                quiz.description = downloadedData.description;
                quiz.endMessage = downloadedData.endMessage;
                quiz.questions = downloadedData.questions;
                Debug.Log("Quiz data downloaded successfully");
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return false;
            }
            return true;
        }

        #endregion

        #region Serialize/Deserialize Methods

        /// <summary>
        /// Layout: Int32 Version, then name, description and endMessage as length-prefixed strings,
        /// an Int32 question count, and per question its text, Int32 answer count, Int32 score, two
        /// Booleans (optional, partial credit), Int32 attempts, then each answer as a Boolean and
        /// two strings. The answer count precedes the score, matching Deserialize and
        /// SerializeQuestion. String fields must be non-null because BinaryWriter.Write(string)
        /// throws on null.
        /// </summary>
        public static byte[] Serialize(object data)
        {
            Quiz quiz = data as Quiz;
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(ms))
                {
                    // Uses Unity's object truth test, so a non-Quiz argument, null, or a destroyed
                    // quiz all throw ArgumentException.
                    if (!quiz)
                    {
                        throw new ArgumentException("Input must be a quiz!");
                    }

                    writer.Write(Quiz.Version);
                    writer.Write(quiz.name);
                    writer.Write(quiz.description);
                    writer.Write(quiz.endMessage);
                    writer.Write(quiz.questions.Length);

                    foreach (var q in quiz.questions)
                    {
                        writer.Write(q.questionText);
                        writer.Write(q.answers.Length);
                        writer.Write(q.questionScore);
                        writer.Write(q.isOptional);
                        writer.Write(q.allowPartialCredit);
                        writer.Write(q.attempts);
                        foreach (var a in q.answers)
                        {
                            writer.Write(a.isCorrect);
                            writer.Write(a.answer);
                            writer.Write(a.explanation);
                        }
                    }

                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// Rebuilds a quiz from Serialize's layout, reading fields in exactly the written order. A
        /// version mismatch is logged and returns a fresh Quiz with default fields instead of null
        /// or an exception; truncated data ends in EndOfStreamException, and impossible counts in
        /// InvalidDataException from ReadCount.
        /// </summary>
        public static object Deserialize(byte[] data)
        {
            using (MemoryStream ms = new MemoryStream(data))
            {
                using (BinaryReader reader = new BinaryReader(ms))
                {
                    // Created before the version check so the mismatch branch has an instance to
                    // return.
                    var quiz = CreateInstance<Quiz>();
                    int vNumber = reader.ReadInt32();
                    if (vNumber != Quiz.Version)
                    {
                        Debug.LogError($"Quiz version mismatch: expected {Quiz.Version}, got {vNumber}, returning an empty quiz");
                        return quiz;
                    }

                    quiz.name = reader.ReadString();
                    quiz.description = reader.ReadString();
                    quiz.endMessage = reader.ReadString();
                    // 15 is the smallest possible question record: a string's 1-byte length
                    // prefix, answer count 4, score 4, two Booleans 2, and attempts 4.
                    quiz.questions = new MultiChoiceQuestion[ReadCount(reader, 15)];

                    for (int i = 0; i < quiz.questions.Length; i++)
                    {
                        // Initializer members run top to bottom, which here is the on-disk order;
                        // reordering them would read fields from wrong offsets. The answer minimum
                        // of 3 bytes is one Boolean plus two empty strings' length prefixes.
                        quiz.questions[i] = new MultiChoiceQuestion
                        {
                            questionText = reader.ReadString(),
                            answers = new MultiChoiceQuestion.Answer[ReadCount(reader, 3)],
                            questionScore = reader.ReadInt32(),
                            isOptional = reader.ReadBoolean(),
                            allowPartialCredit = reader.ReadBoolean(),
                            attempts = reader.ReadInt32()
                        };
                        for (int j = 0; j < quiz.questions[i].answers.Length; j++)
                        {
                            quiz.questions[i].answers[j] = new MultiChoiceQuestion.Answer
                            {
                                isCorrect = reader.ReadBoolean(),
                                answer = reader.ReadString(),
                                explanation = reader.ReadString()
                            };
                        }
                    }
                    return quiz;
                }
            }
        }

        /// <summary>
        /// Reads an Int32 count and rejects it if negative or if that many items of at least
        /// minItemSize bytes could not fit in the rest of the stream, so a corrupt count cannot
        /// force a huge allocation. The product is taken in long to avoid Int32 overflow. Example:
        /// 40 bytes left, count 3, minItemSize 15 gives 45 &gt; 40 and throws; count 2 gives 30 and
        /// passes.
        /// </summary>
        private static int ReadCount(BinaryReader reader, int minItemSize)
        {
            int count = reader.ReadInt32();
            long remaining = reader.BaseStream.Length - reader.BaseStream.Position;
            if (count < 0 || (long)count * minItemSize > remaining)
            {
                throw new InvalidDataException("Quiz data declares more entries than it contains.");
            }
            return count;
        }
        #endregion

        #region Quiz Modification Methods

        /// <summary>
        /// Deep-copies the question and answer arrays so shuffling or editing the clone leaves this
        /// quiz untouched; strings are shared, which is harmless since they are immutable. The
        /// clone is a new ScriptableObject instance.
        /// </summary>
        public Quiz Clone()
        {
            var clone = CreateInstance<Quiz>();
            clone.name = this.name;
            clone.description = this.description;
            clone.endMessage = this.endMessage;
            clone.questions = new MultiChoiceQuestion[this.questions.Length];
            for (int i = 0; i < this.questions.Length; i++)
            {
                clone.questions[i] = this.questions[i].Clone() as MultiChoiceQuestion;
            }
            return clone;
        }

        /// <summary>
        /// Fills a fresh array by taking source items in their original order and dropping each
        /// into a randomly picked slot, repeating the pick until it lands on an empty one; a slot
        /// counts as empty while it holds null. The ref parameter makes the caller's field point to
        /// the new array rather than reordering the old one.
        /// </summary>
        static void ShuffleArray<T>(ref T[] array)
        {
            var shuffledTemp = new T[array.Length];
            var toShuffle = array.ToList();
            while (toShuffle.Count>0)
            {
                // Random.Range with int arguments excludes the upper bound, so index covers 0 to
                // Length-1.
                var index = UnityEngine.Random.Range(0, array.Length);
                if (shuffledTemp[index] == null)
                {
                    shuffledTemp[index] = toShuffle.First();
                    toShuffle.RemoveAt(0);
                }
            }
            array = shuffledTemp;
        }

        /// <summary>
        /// Replaces the questions array; any other reference to the old array keeps the original
        /// order.
        /// </summary>
        public void ShuffleQuestions() => ShuffleArray(ref questions);

        /// <summary>
        /// Each question's answers are shuffled on their own; question order is unchanged.
        /// </summary>
        public void ShuffleAnswers()
        {
            foreach (var question in questions) question.ShuffleAnswers();
        }

        /// <summary>
        /// Returns the question with the longest questionText by character count, keeping the
        /// earliest on ties, or null for an empty array.
        /// </summary>
        public MultiChoiceQuestion GetBiggestQuestion()
        {
            if (questions.Length == 0)
            {
                return null;
            }
            MultiChoiceQuestion longest = questions[0];
            foreach (var question in questions)
            {
                if (question.questionText.Length > longest.questionText.Length)
                {
                    longest = question;
                }
            }
            return longest;
        }

        #endregion

        #region Question Hierarchy

        /// <summary>
        /// Base for question types; Clone is abstract so each subtype supplies its own deep copy.
        /// </summary>
        [Serializable]
        public abstract class Question
        {
            [Tooltip("The text of the question")]
            public string questionText;

            public abstract Question Clone();
        }

        [Serializable]
        public class MultiChoiceQuestion : Question
        {
            [Tooltip("All possible answers that can be submitted")]
            public Answer[] answers;

            [Tooltip("How many points is this question worth?"), Min(0)]
            public int questionScore;

            [Tooltip("Optional questions contribute to score but are not required for completion of the quiz.")]
            public bool isOptional;

            [Tooltip("Questions with partial credit allowed will be considered correct if the user submits at least some right answers and no wrong answers. Score will be calcualted as a percentage of the total possible score, rounded up.")]
            public bool allowPartialCredit;

            [Tooltip("How many times this question can be attempted. Correct answers can be submitted only once."), Min(1)]
            public int attempts = 1;

            /// <summary>
            /// Writes the same per-question block that Quiz.Serialize writes inside a quiz, without
            /// the version header, for DeserializeQuestion to read back. Anything other than a
            /// MultiChoiceQuestion, including null, throws ArgumentException.
            /// </summary>
            public static byte[] SerializeQuestion(object qIn)
            {
                MultiChoiceQuestion q = qIn as MultiChoiceQuestion;
                if (q == null) throw new ArgumentException("Input must be a MultiChoiceQuestion!");
                using (MemoryStream ms = new MemoryStream())
                {
                    using (BinaryWriter writer = new BinaryWriter(ms))
                    {
                        writer.Write(q.questionText);
                        writer.Write(q.answers.Length);
                        writer.Write(q.questionScore);
                        writer.Write(q.isOptional);
                        writer.Write(q.allowPartialCredit);
                        writer.Write(q.attempts);
                        foreach (var a in q.answers)
                        {
                            writer.Write(a.isCorrect);
                            writer.Write(a.answer);
                            writer.Write(a.explanation);
                        }
                    }
                    // ToArray is called after the writer has closed the stream, which MemoryStream
                    // still allows.
                    return ms.ToArray();
                }
            }

            /// <summary>
            /// Reverse of SerializeQuestion, reusing Quiz.ReadCount so an answer count too large
            /// for the remaining bytes throws InvalidDataException instead of allocating.
            /// </summary>
            public static MultiChoiceQuestion DeserializeQuestion(byte[] data)
            {
                using (MemoryStream ms = new MemoryStream(data))
                {
                    using (BinaryReader reader = new BinaryReader(ms))
                    {
                        var q = new MultiChoiceQuestion
                        {
                            questionText = reader.ReadString(),
                            answers = new Answer[Quiz.ReadCount(reader, 3)],
                            questionScore = reader.ReadInt32(),
                            isOptional = reader.ReadBoolean(),
                            allowPartialCredit = reader.ReadBoolean(),
                            attempts = reader.ReadInt32()
                        };
                        for (int j = 0; j < q.answers.Length; j++)
                        {
                            q.answers[j] = new MultiChoiceQuestion.Answer
                            {
                                isCorrect = reader.ReadBoolean(),
                                answer = reader.ReadString(),
                                explanation = reader.ReadString()
                            };
                        }
                        return q;
                    }
                }
            }

            [Serializable]
            public class Answer
            {
                [Tooltip("Is this answer correct?")]
                public bool isCorrect;

                [Tooltip("The text of the answer")]
                public string answer;

                [Tooltip("Optional text explaining why the answer is right or wrong")]
                public string explanation;

                /// <summary>
                /// A Boolean and two strings are copied, so the copy shares nothing mutable with
                /// the source.
                /// </summary>
                public Answer Clone()
                {
                    var clone = new Answer();
                    clone.isCorrect = this.isCorrect;
                    clone.answer = this.answer;
                    clone.explanation = this.explanation;
                    return clone;
                }
            }

            /// <summary>
            /// Copies the scalar fields and clones each answer into a new array, so the clone's
            /// answers can be shuffled or edited independently.
            /// </summary>
            public override Question Clone()
            {
                var clone = new MultiChoiceQuestion 
                { 
                    questionText = this.questionText,
                    questionScore = this.questionScore,
                    isOptional = this.isOptional,
                    allowPartialCredit = this.allowPartialCredit,
                    attempts = this.attempts,
                    answers = new Answer[this.answers.Length],
                };
                for (int i = 0; i < this.answers.Length; i++)
                {
                    clone.answers[i] = this.answers[i].Clone();
                }
                return clone;
            }

            /// <summary>
            /// Reuses Quiz's private ShuffleArray, reachable because this class is nested in Quiz;
            /// the answers field ends up pointing to a new array.
            /// </summary>
            public void ShuffleAnswers() => Quiz.ShuffleArray(ref answers);
        }
        #endregion
    }
}
