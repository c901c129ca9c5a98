/*
 * Connects the avatar's uLipSync analyzer to the agent's audio: it makes sure the audio source
 * object has a uLipSyncAudioSource, waits for the avatar to have children, then points the first
 * uLipSync found under the agent at it.
 */
using System.Collections;
using UnityEngine;

namespace BRATAREL
{
    public class AvatarLipSyncInitialization : AgentBehavior
    {
        private uLipSync.uLipSync lipSync;

        public override void Initialize(Agent agent)
        {
            base.Initialize(agent);
            StartCoroutine(InitializeLipSync());
        }

        IEnumerator InitializeLipSync()
        {
            var lipSyncAudioSource = target.audio_source.GetComponent<uLipSync.uLipSyncAudioSource>();
            if (lipSyncAudioSource == null)
            {
                lipSyncAudioSource = target.audio_source.gameObject.AddComponent<uLipSync.uLipSyncAudioSource>();
            }
            // Only the child count is awaited, so avatarRoot must already be set.
            yield return new WaitUntil(() => target.avatarRoot.childCount > 0);
            // Passing true lets an inactive uLipSync be found as well.
            lipSync =  target.GetComponentInChildren<uLipSync.uLipSync>(true);
            if (lipSync == null)
            {
                Debug.LogError("LipSync component not found");
                yield break;
            }
            lipSync.audioSourceProxy = lipSyncAudioSource;
        }
    }
}
