using System.Collections.Generic;
using System.ComponentModel.Design.Serialization;
using System.Linq;
using NaughtyAttributes;
using Photon.Pun;
using Recognissimo;
using Recognissimo.Components;
using Unity.XR.CoreUtils;
using UnityEngine;

namespace DorsaVel
{
    public class ParallelVocabularyRecognizer : MonoBehaviour
    {
        #region Recognizer And Listener
        [Header("Refs")]
        [SerializeField] SpeechRecognizer speechRecognizer;
        [SerializeField] NPCListener npcListener;

        private void Awake()
        {
            // this is needed to get result details (meta-data of the confidence of the word)
            speechRecognizer.EnableDetails = true;

            // this disables the default functionality of the recognizer to send its prompt
            npcListener.usesParallelRecognizer = true;

            // add our processor as a listener of the result event
            speechRecognizer.ResultReady.AddListener(
                ProcessResultAndSend
                );

            // Copied into sets once at Awake, so later edits to the lists have no effect at
            // runtime. Duplicate entries are merged.
            censoredWords = new HashSet<string>(listOfCensoredWords);
            swapWords = new HashSet<SwappableWord>(listOfSwapWords);
        }

        #endregion
        #region Censored Words

        [Header("Censoring")]
        [SerializeField] bool usesCensoredWords = true;

        [ShowIf("usesCensoredWords")]
        [SerializeField]
        List<string> listOfCensoredWords;
        HashSet<string> censoredWords;

        #endregion
        #region Swap Words

        [Header("Word Swapping")]
        [SerializeField] bool usesSwapWords = true;

        [System.Serializable]
        public struct SwappableWord
        {
            [BoxGroup("Word Swapping"), Header("Word To Swap From")]
            public string undesiredWord;

            [BoxGroup("Word Swapping"), Header("Word To Swap To")]
            public string targetWord;

            [BoxGroup("Word Swapping"), Header("Confidence Level Must Be Below This"), Tooltip("Confidence level at which the swap should occur."), Range(0.0f, 1.0f)]
            public float swapConfidenceThreshold;
        }

        [ShowIf("usesSwapWords")]
        [SerializeField]
        List<SwappableWord> listOfSwapWords;
        HashSet<SwappableWord> swapWords;

        #endregion
        private void ProcessResultAndSend(Recognissimo.Components.Result result)
        {
            Debug.Log("[Recognissimo] [Result Ready] : " + result.text);

            string finalResult = result.text;

            foreach (var word in result.result)
            {
                Debug.LogError(word.word + " " + word.conf);
            }

            // Swapping runs before censoring, so a swapped-in word can still be censored.
            if (usesSwapWords)
            {
                result.result = SwapWordsInResult(result);
                finalResult = string.Join(' ', result.result.Select(w => w.word));
            }

            // When censoring is off, finalResult is the raw result.text, or the swapped words
            // when swapping is on.
            if (usesCensoredWords)
            {
                finalResult = string.Join(' ', 
                    result.result.Select(w => 
                        censoredWords.Contains(w.word) 
                        && w.conf > .45f 
                            ? new string('*', w.word.Length) 
                            : w.word
                        ));
            }

            npcListener.SendPrompt(finalResult);
        }

        /// <summary>
        /// Swaps words if they have low confidence.
        /// </summary>
        /// <param name="incomingResult">result from speech-to-text</param>
        /// <returns>A list of words, either the original or changed.</returns>
        private List<Word> SwapWordsInResult(Recognissimo.Components.Result incomingResult)
        {
            var newResult = incomingResult.result;

            // Word is copied into an array so the word fields can be set on its elements before
            // the list is rebuilt.
            Word[] array = incomingResult.result.ToArray();
            if (array.Length != 0)
            {
                for (int i = 0; i < array.Length; i++)
                {
                    // if this word is in our hashset of swappable words...
                    foreach (SwappableWord sw in swapWords)
                    {
                        // and if this word is the word we want to swap..
                        if (array[i].word.Equals(sw.undesiredWord)
                            && array[i].conf < sw.swapConfidenceThreshold)
                        {
                            // Remove the word user wants to replace and add in the new word
                            array[i].word = sw.targetWord;
                        }
                    }
                }

                newResult = array.ToList();
            }

            return newResult;
        }
    }
}
