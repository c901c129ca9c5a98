/*
 * Runs a single tutorial panel that plays a video clip with a description whenever a child
 * tutorial piece is hovered. The panel is hidden in the starting and intermediary join scenes. In
 * every other scene it is switched on and parked far below its parent until UpdateLocation moves
 * it. Start subscribes to scene loads, gives each active child piece a reference back to this
 * panel, and applies the scene rule to the scene already open. SetVideo and CloseWindow switch the
 * windows, the text and the loading screen.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
using BrabeMex.Startup;

public class BrabeMexTutorial : MonoBehaviour
{
    [SerializeField] private GameObject topWindow, topWindow2, loadingScreen;
    [SerializeField] private VideoPlayer player;
    [SerializeField] private TextMeshProUGUI text;

    public static BrabeMexTutorial Instance = null;

    void Awake()
    {
        // The first instance becomes the shared Instance, and any later copy destroys its own
        // GameObject.
        if(Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }
    // Start is called before the first frame update
    void Start()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;

        // Without includeInactive, GetComponentsInChildren finds only active children, so a piece
        // that is inactive here never gets its tutorial reference and its hover does nothing.
        foreach (var tut in GetComponentsInChildren<BrabeMexTutorialPiece>())
        {
            tut.tutorial = this;
        }

        // sceneLoaded does not fire for a scene that is already loaded, so the current scene gets
        // the same rule by a direct call.
        OnSceneLoaded(SceneManager.GetActiveScene(), LoadSceneMode.Single);
    }
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == VXRLJoinState.StartingSceneName || scene.name == VXRLJoinState.IntermediarySceneName)
        {
            gameObject.SetActive(false);
        }
        else
        {
            gameObject.SetActive(true);
            // Places the panel 10000 units down on the local y axis, out of view until
            // UpdateLocation copies a target's pose and scale.
            transform.localPosition = Vector3.down * 10000;
            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.one;
        }
    }
    public void UpdateLocation(Transform newLocation)
    {
        transform.SetPositionAndRotation(newLocation.position, newLocation.rotation);
        transform.localScale = newLocation.localScale;
    }

    public void SetVideo(VideoClip video, string desc)
    {
        // Stopping and clearing the old clip first keeps the previous video from showing while the
        // new one prepares.
        player.Stop();
        player.clip = null;
        loadingScreen.SetActive(true);
        StartCoroutine(LoadVideoAndPlay(video));

        text.text = desc;
        topWindow.SetActive(true);
        if (topWindow2) topWindow2.SetActive(true);
    }

    private IEnumerator LoadVideoAndPlay(VideoClip video)
    {
        // With a null clip nothing plays, and the loading screen is hidden straight away.
        if (video != null)
        {
            player.clip = video;
            player.Prepare();

            // Play is called only after Prepare has finished, checked again on each frame.
            yield return new WaitUntil(() => player.isPrepared);

            player.Play();
        }
       
        loadingScreen.SetActive(false);
    }

    public void CloseWindow()
    {
        topWindow.SetActive(false);
        if (topWindow2) topWindow2.SetActive(false);
        player.Stop();
        player.clip = null;
        text.text = "";

        loadingScreen.SetActive(true);
    }
}
