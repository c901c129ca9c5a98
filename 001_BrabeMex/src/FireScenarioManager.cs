/*
 * Picks and runs fire scenarios at random without repeats until all have been played, then refills
 * the pool. Starting a new one first ends any active scenario and waits for that ending to finish.
 * It then wires the manager into every scenario's completion events, hands them the cached phone,
 * starts music and the chosen scenario, and clears the results page. Ending stops the music, plays
 * a sound, waits a delay, turns off fog and the scenario, shows the end page and teleports the
 * player to startTransform; isEndingScenario keeps only one ending running at a time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using NaughtyAttributes;
using TMPro;

public class FireScenarioManager : MonoBehaviour
{
    public delegate void FireScenarioStartDelegate(FireScenario fireScenario);
    /// <summary>
    /// Raised with the chosen scenario after it has started and the results page is cleared.
    /// </summary>
    public ActivityTwoCompletePage.FireScenarioCompleteDelegate OnStartFireScenario;

    [SerializeField]
    private FireExtinguisherStation extinguisherStation;
    [SerializeField]
    private GameObject evacuateParentObj;
    [SerializeField]
    private FireScenario[] fireScenarios;
    private List<FireScenario> unplayedScenarios;
    AudioSource currentMusicAudioSource;
    [SerializeField]
    private AudioSource dramaticSoundEffectAudioSource;
    [SerializeField]
    private AudioSource doorOpenAudioSource;
    [SerializeField]
    private AudioSource[] songsToPlayRandom;
    [SerializeField]
    private Transform startTransform;
    [SerializeField]
    private Transform tutorialStartTransform;
    [SerializeField]
    private ActivityTwoCompletePage activityTwoUI;
    [SerializeField]
    private Button newScenarioButton;

    private WaitForSeconds endScenarioExtinguishDelay;
    private WaitForSeconds endScenarioEvacuateDelay;

    FireScenario currentFireScenario;

    bool isEndingScenario;
    bool isScenarioActive;

    [NaughtyAttributes.Button("StartScenarioTest")]
    void SelectScenarioTest()
    {
        StartCoroutine(SelectRandomFireScenarioAndStartCoroutine());
    }

    private void Awake()
    {
        // Scenes start without fog; scenarios with usesFog turn it on and the end coroutine turns
        // it off.
        RenderSettings.fog = false;
    }

    private void Start()
    {
        // Cached once and reused by every ending: five seconds after extinguishing, two after
        // evacuating.
        endScenarioExtinguishDelay = new WaitForSeconds(5f);
        endScenarioEvacuateDelay = new WaitForSeconds(2f);

        unplayedScenarios = new List<FireScenario>(fireScenarios);
    }

    public void SelectRandomFireScenarioAndStart()
    {
        StartCoroutine(SelectRandomFireScenarioAndStartCoroutine());
    }

    IEnumerator SelectRandomFireScenarioAndStartCoroutine()
    {
        if (isScenarioActive)
        {
            newScenarioButton.enabled = false;
            // Ends the current run with no delay before choosing the next; the button stays
            // disabled meanwhile and is re-enabled below.
            yield return StartCoroutine(EndScenarioCoroutine(new WaitForSeconds(0f)));
        }

        //Wait until we're done with the last scenario to continue
        while (isEndingScenario)
        {
            // Polls each frame; this also waits out an ending started elsewhere, such as the
            // delayed one after extinguishing.
            yield return null;
        }

        newScenarioButton.enabled = true;
        isScenarioActive = true;

        //These just make sure it stays random, by only repeating when we've done them all
        if (unplayedScenarios.Count == 0)
        {
            unplayedScenarios = new List<FireScenario>(fireScenarios);
        }

        evacuateParentObj.SetActive(true);
        extinguisherStation.RespawnAllTools();

        foreach (var scenario in fireScenarios)
        {
            if (scenario.isExtinguishable)
            {
                // CompleteScenarioExtinguish removes this subscription from the scenario it
                // completes.
                scenario.OnFireExtinguishedDelegate += CompleteScenarioExtinguish;
            }
            scenario.OnEvacuateDelegate += EvacuateCurrentScenario;

            if (extinguisherStation.CachedPhone)
            {
                scenario.phone = extinguisherStation.CachedPhone;
            }
        }

        //Pick a random one out of the ones that aren't done
        var currentFireScenario = unplayedScenarios[Random.Range(0, unplayedScenarios.Count)];
        // Random.Range with ints excludes the upper bound, so three unplayed scenarios give an
        // index of 0 to 2. The local variable shadows the field until it is copied across.
        currentFireScenario.gameObject.SetActive(true);
        this.currentFireScenario = currentFireScenario;

        SetRandomSongAndPlay();
        // Removing the pick means it cannot come up again until the pool is empty and refilled.
        unplayedScenarios.Remove(currentFireScenario);

        currentFireScenario.StartScenario();
        activityTwoUI.ClearResults();

        OnStartFireScenario?.Invoke(currentFireScenario);
    }

    public void CompleteScenarioExtinguish(FireScenario fireScenario)
    {
        fireScenario.OnFireExtinguishedDelegate -= CompleteScenarioExtinguish;

        StartCoroutine(EndScenarioCoroutine(endScenarioExtinguishDelay));
    }

    IEnumerator EndScenarioCoroutine(WaitForSeconds delay)
    {
        // A second end request while one is running is dropped, including its delay.
        if (isEndingScenario == true)
            yield break;

        isEndingScenario = true;

        if (currentMusicAudioSource)
        {
            currentMusicAudioSource.Stop();
        }

        dramaticSoundEffectAudioSource.Play();

        yield return delay;

        if (currentFireScenario)
        {
            if (currentFireScenario.usesFog)
            {
                RenderSettings.fog = false;
            }

            currentFireScenario.gameObject.SetActive(false);
        }

        // Runs even when currentFireScenario is null, passing that value on.
        activityTwoUI.SetEndUI(currentFireScenario);

        LocalPlayerManager.GetInstance.Teleporter.InternalTeleport(startTransform.position, true, startTransform.rotation);
        isEndingScenario = false;

        isScenarioActive = false;
    }

    private void SetRandomSongAndPlay()
    {
        currentMusicAudioSource = songsToPlayRandom[Random.Range(0, songsToPlayRandom.Length)];
        currentMusicAudioSource.Play();
    }

    public void EvacuateCurrentScenario(FireScenario fireScenario)
    {
        Debug.LogError("EVACUATE");

        // Fades to black while the door sound plays, ahead of the two-second delay before the
        // teleport.
        VXRLPlayerColorFilter.FadePanelChange(Color.black, 1f, true);
        doorOpenAudioSource.Play();
        
        StartCoroutine(EndScenarioCoroutine(endScenarioEvacuateDelay));
    }

    public void EvacuatePractice()
    {
        VXRLPlayerColorFilter.FadePanelChange(Color.black, 1f, true);
        doorOpenAudioSource.Play();

        // Practice evacuation only fades and teleports to the tutorial start, keeping velocity and
        // ending no scenario.
        LocalPlayerManager.GetInstance.Teleporter.InternalTeleport(tutorialStartTransform.position, true, tutorialStartTransform.rotation, resetVelocity: false);
    }
}
