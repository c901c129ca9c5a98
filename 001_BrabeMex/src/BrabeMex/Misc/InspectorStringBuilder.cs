/*
 * Expands inspector-set template strings by swapping each backtick-enclosed key for text from a
 * callback registered with AddKey. The indexer builds a stored string with the arguments last
 * given to SetArgs or ClearArgs, while Build takes its arguments directly.
 */
using System;
using System.Collections.Generic;
using WebSocketSharp;

namespace BrabeMex.Misc
{
    [Serializable]
    public class InspectorStringBuilder
    {
        [UnityEngine.SerializeField] private string[] inspectorStrings;

        private const char Escape = '`';
        private readonly Dictionary<string, Func<object[], string>> _sources = new Dictionary<string, Func<object[], string>>();

        private object[] _args;

        public void SetArgs(params object[] args)
        {
            _args = args;
        }

        public void ClearArgs()
        {
            _args = Array.Empty<object>();
        }

        public string this[int index] => Build(inspectorStrings[index], _args);

        public string Build(string input, params object[] args)
        {
            for (int a = 0; a < input.Length; a++)
            {
                if (input[a] == Escape)
                {
                    int b = input.IndexOf(Escape, a + 1);
                    if (b == -1)
                    {
                        throw new ArgumentException($"Unmatched escape character at index {a}");
                    }

                    string key = input.Substring(a + 1, b - a - 1);
                    // Unregistered keys, the empty key from two adjacent backticks, and callbacks
                    // returning null all become "ERROR".
                    string result = _sources.GetValueOrDefault(key)?.Invoke(args) ?? "ERROR";
                    input = input.Substring(0, a) + result + input[(b + 1)..];
                    // Stepping back makes the loop resume at the first replaced character. For
                    // example, "Hi `name`!" with name giving "Bo" has a = 3 and b = 8 and becomes
                    // "Hi Bo!", with scanning continuing from 'B'.
                    a--;
                }
            }

            return input;
        }

        public void AddKey(string key, Func<object[], string> fetch)
        {
            if (key.IsNullOrEmpty())
            {
                return;
            }

            _sources[key] = fetch;
        }
    }
}
