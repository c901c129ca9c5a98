/*
 * Routes every AudioSource to this manager's mixer groups and drives the group volumes from the
 * settings manager. Sources are sorted when the manager wakes, on each scene load, and whenever
 * Photon instantiates an object. After a scene load and on OnLocalSettingsUpdated, each group's
 * exposed volume parameter is set from a 0 to 100 setting. The scene hook and the group names used
 * for matching are set up only in DelayedStart, once the settings manager and menu exist and only
 * when the mini menu is off.
 */
using System.Collections;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using BrabeMex.Misc;

namespace BrabeMex.Startup
{
    public class VXRLAudioManager : VXRLCallbacks
    {
        public static VXRLAudioManager Instance;
        public AudioMixer audioMixer;
        /// <summary>
        /// masterGroup only receives a volume; InternalSetGroups never routes sources to it.
        /// </summary>
        public AudioMixerGroup masterGroup, musicGroup, aiGroup, mediaTabletGroup, playerGroup, otherGroup;

        /// <summary>
        /// Cached in DelayedStart; they stay null until then.
        /// </summary>
        private string musicGroupName, aiGroupName, mediaTabletGroupName, playerGroupName, otherGroupName;

        public AudioMixerGroup muteGroup;

        private void Awake()
        {
            if (!Instance)
            {
                Instance = this;
            }
            else
            {
                Destroy(gameObject);
                return;
            }

            // The cached names are still null at this point, so sources that already have a group
            // keep it and only ungrouped ones are assigned.
            InternalSetGroups(FindObjectsByType<AudioSource>(FindObjectsInactive.Include, FindObjectsSortMode.None));
            // Objects spawned over Photon are sorted as they appear.
            PhotonNetwork.OnPhotonInstantiate += IncludeAudioSource;
        }

        private Coroutine delayedStart;

        void Start()
        {
            if (delayedStart != null)
            {
                StopCoroutine(delayedStart);
            }

            delayedStart = StartCoroutine(DelayedStart());
        }

        IEnumerator DelayedStart()
        {
            yield return new WaitUntil(() => VXRSettingsManager.Instance != null && VXRLMenu.Initialized);
            if (!VXRLMenu.Initialized || VXRLMenu.MiniMenu)
            {
                yield break;
            }

            SceneManager.sceneLoaded += OnSceneLoaded;
            musicGroupName = musicGroup.name;
            playerGroupName = playerGroup.name;
            mediaTabletGroupName = mediaTabletGroup.name;
            aiGroupName = aiGroup.name;
            otherGroupName = otherGroup.name;
        }

        void OnDestroy()
        {
            // Both hooks are removed here and in OnDisable so that a destroyed manager is no
            // longer called.
            SceneManager.sceneLoaded -= OnSceneLoaded;
            PhotonNetwork.OnPhotonInstantiate -= IncludeAudioSource;
        }

        void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            InternalSetGroups(FindObjectsByType<AudioSource>(FindObjectsInactive.Include, FindObjectsSortMode.None));
            SetGroupVolume();
        }

        private void OnDisable()
        {
            PhotonNetwork.OnPhotonInstantiate -= IncludeAudioSource;
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }

        public void IncludeAudioSource(GameObject obj)
        {
            InternalSetGroups(obj.GetComponentsInChildren<AudioSource>(true));
        }

        /// <summary>
        /// A source whose group name matches a cached name is moved to this manager's group of that
        /// name, and a source with an unmatched group is left alone. A source with no group goes to
        /// music if tagged music, to ai if a BRATAREL.Agent is among its parents, and to other
        /// otherwise.
        /// </summary>
        private void InternalSetGroups(AudioSource[] sources)
        {
            foreach (var source in sources)
            {
                if (source.outputAudioMixerGroup != null)
                {
                    if (source.outputAudioMixerGroup.name == musicGroupName)
                    {
                        source.outputAudioMixerGroup = musicGroup;
                    }
                    else if (source.outputAudioMixerGroup.name == playerGroupName)
                    {
                        source.outputAudioMixerGroup = playerGroup;
                    }
                    else if (source.outputAudioMixerGroup.name == mediaTabletGroupName)
                    {
                        source.outputAudioMixerGroup = mediaTabletGroup;
                    }
                    else if (source.outputAudioMixerGroup.name == aiGroupName)
                    {
                        source.outputAudioMixerGroup = aiGroup;
                    }
                    else if (source.outputAudioMixerGroup.name == otherGroupName)
                    {
                        source.outputAudioMixerGroup = otherGroup;
                    }

                    continue;
                }

                if (source.gameObject.IsTaggedAs("music"))
                {
                    source.outputAudioMixerGroup = musicGroup;
                }
                else if (source.GetComponentInParent<BRATAREL.Agent>() != null)
                {
                    source.outputAudioMixerGroup = aiGroup;
                }
                else
                {
                    source.outputAudioMixerGroup = otherGroup;
                }
            }
        }

        /// <summary>
        /// Takes a 0 to 100 value and writes decibels to the exposed parameter named after the
        /// group plus Volume, such as MusicVolume for a group named Music. Zero maps to -80 dB.
        /// Other values use 20·log10, so 50 gives about -6 dB and 100 gives 0 dB. The player group
        /// uses 31·log10 + 11 instead, so 50 gives about 1.7 dB and 100 gives 11 dB.
        /// </summary>
        public void SetVolume(AudioMixerGroup group, float volume)
        {
            volume /= 100f;

            if (volume == 0f)
            {
                audioMixer.SetFloat(group.name + "Volume", -80f);
                return;
            }

            if (group == playerGroup)
            {
                audioMixer.SetFloat(group.name + "Volume", Mathf.Log10(volume) * 31f + 11f);
                return;
            }

            audioMixer.SetFloat(group.name + "Volume", Mathf.Log10(volume) * 20f);
        }

        public override void OnLocalSettingsUpdated()
        {
            base.OnLocalSettingsUpdated();
            SetGroupVolume();
        }

        void SetGroupVolume()
        {
            SetVolume(masterGroup, VXRSettingsManager.Instance.MasterVolume);
            SetVolume(musicGroup, VXRSettingsManager.Instance.MusicVolume);
            SetVolume(mediaTabletGroup, VXRSettingsManager.Instance.MediaVolume);
            SetVolume(playerGroup, VXRSettingsManager.Instance.UserVolume);
            SetVolume(aiGroup, VXRSettingsManager.Instance.AIVolume);
            SetVolume(otherGroup, VXRSettingsManager.Instance.MiscVolume);
        }
    }
}
