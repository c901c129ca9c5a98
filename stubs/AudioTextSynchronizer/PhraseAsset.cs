// Stands in for Audio Text Synchronizer's phrase data (AudioTextSynchronizer.Core): a phrase's clip, full text and its timed text parts.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AudioTextSynchronizer.Core
{
    public class PhraseAsset : ScriptableObject
    {
        public AudioClip Clip;
        public string Text;
        public List<Timing> Timings = new List<Timing>();
    }

    [Serializable]
    public class Timing
    {
        public string Text;
    }
}
