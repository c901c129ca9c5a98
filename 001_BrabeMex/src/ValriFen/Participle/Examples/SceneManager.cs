using UnityEngine;

namespace ValriFen.Participle.Examples
{
/// <summary>
/// Persists across loads and only ever loads build indices 1 to sceneCountInBuildSettings-1. It
/// never loads index 0.
/// </summary>
public class SceneManager : MonoBehaviour
{
	public bool					doAutoSceneSwitching = false;
	public bool					showSceneDebug = false;
	public System.Text.StringBuilder debugString;

	public UnityEngine.UI.Text sceneTextTarget;
	public FramerateMeter	 sceneFPSMeter;
	
	public UnityEngine.UI.Text	uiDebugButtonText;
	public UnityEngine.UI.Text	uiAutoSwitchButtonText;

	public float				autoSceneDisplayTime = 60.0f;
	public int					debugSceneIndex = 0;
	
	private bool				isSceneSwitcherReady;
	private bool				doSceneSwitching = true;
	private bool				sceneCleanupComplete;
	private float				sceneDisplayTime;

	/// <summary>
	/// Starting at 1 keeps the first random pick off index 1. With only two scenes in the build,
	/// Range(1,2) always returns 1.
	/// </summary>
	private int					currentLevelIndex = 1;
	
	
	// Awake is called once when the script instance is loaded.
	private void Awake() {
		// Allocated in Awake so it exists before Start and before any sceneLoaded callback.
		debugString = new System.Text.StringBuilder(2048);
	}
	
	// Start is called before the first frame update of any MonoBehaviour.
	private void Start() {
		//...set our targeted framerate to the monitor refresh.
		QualitySettings.vSyncCount = 1;
		
		//...and ensure that a scene change doesn't happen while we're accessing resources.
		DontDestroyOnLoad(gameObject);
		
		//...establish scene/level event response callback functions.
		UnityEngine.SceneManagement.SceneManager.sceneLoaded += SceneWasLoaded;
		UnityEngine.SceneManagement.SceneManager.sceneUnloaded += SceneWasUnloaded;
		
		//...debug text display.
		sceneTextTarget.enabled = showSceneDebug;
		
		//...we'll want to display the scene at least long enough for the text to appear and for the FPS to calculate.
		sceneDisplayTime = autoSceneDisplayTime;
		
		//...a little UI prettification.
		if(doAutoSceneSwitching) {
			uiAutoSwitchButtonText.text = "Pause Auto Scene Switching\nAlt-P";
		} else {
			uiAutoSwitchButtonText.text = "Resume Auto Scene Switching\nAlt-P";
		}
		
		if(showSceneDebug) {
			uiDebugButtonText.text = "Hide Debug\nAlt-D";
		} else {
			uiDebugButtonText.text = "Show Debug\nAlt-D";
		}
		
		// Embiggen the framerate if desired, etc.
		sceneFPSMeter.SetFramerateDisplay(showSceneDebug);
			
		//...and start the cycling.
		StartCoroutine(CR_AutoSceneSwitcher());
	}
	
	
	// Update is called once per frame.
	public void Update()
	{
		// two key modifier on Windows and OS X.
		if( ((UnityEngine.Input.GetKey(KeyCode.LeftAlt)) || (UnityEngine.Input.GetKey(KeyCode.RightAlt))) ) {
			// auto scene switching...
			if(Input.GetKeyDown(KeyCode.P)) {
				ToggleAutoSceneSwitching();
			}
		}
				
		// two key modifier on Windows and OS X.
		if( ((UnityEngine.Input.GetKey(KeyCode.LeftAlt)) || (UnityEngine.Input.GetKey(KeyCode.RightAlt))) ) {
			// ...backward...
			if(UnityEngine.Input.GetKeyDown(KeyCode.LeftArrow)) {
				ShowPreviousScene();
			}
		}
		
		// two key modifier on Windows and OS X.
		if( ((UnityEngine.Input.GetKey(KeyCode.LeftAlt)) || (UnityEngine.Input.GetKey(KeyCode.RightAlt))) ) {
			// ...forward...
			if(UnityEngine.Input.GetKeyDown(KeyCode.RightArrow)) {
				ShowNextScene();
			}
		}
		
		// two key modifier on Windows and OS X.
		if( ((UnityEngine.Input.GetKey(KeyCode.LeftAlt)) || (UnityEngine.Input.GetKey(KeyCode.RightAlt))) ) {
			if(UnityEngine.Input.GetKeyDown(KeyCode.Q)) {
				Application.Quit();
			}
		}
		
		// two key modifier on Windows and OS X.
		if( ((UnityEngine.Input.GetKey(KeyCode.LeftAlt)) || (UnityEngine.Input.GetKey(KeyCode.RightAlt))) ) {
			// debug display...
			if(Input.GetKeyDown(KeyCode.D)) {
				ToggleDebugDisplay();
			}
		}
	}
	
	
	private void SceneWasLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode sceneMode) {
		// Loads that happen before the switching coroutine starts are ignored.
		if(!isSceneSwitcherReady) {
			return;
		}

		UnityEngine.SceneManagement.Scene	sceneInfo = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
		
		if(showSceneDebug) {
			debugString.Length = 0;
			debugString.Append("Scene: ");
			debugString.Append(sceneInfo.name);
			
			sceneTextTarget.text = debugString.ToString();
		}
		
		Debug.Log("\n-----------------------------------------------------------------------------");
		Debug.Log("SceneManager - SceneWasLoaded: LOADED SCENE " + sceneInfo.name);
		Debug.Log("\n-----------------------------------------------------------------------------");
	}
	

	private void SceneWasUnloaded(UnityEngine.SceneManagement.Scene scene) {
	}
	

	// We're delaying the startup of scene switching until we are fully loaded so that nothing gets stomped.
	private System.Collections.IEnumerator CR_AutoSceneSwitcher()
	{
		isSceneSwitcherReady = true;
		
		while(doSceneSwitching) {
			int		nextLevelIndex = currentLevelIndex;
			
			// A positive debugSceneIndex pins every automatic load to that scene.
			if(debugSceneIndex <= 0) {
				// The integer Range excludes its upper bound. The guard stops retrying after 10
				// picks when only one index can be chosen.
				for(int guardCount = 0; (nextLevelIndex == currentLevelIndex) && (guardCount < 10); guardCount++) {
					nextLevelIndex = UnityEngine.Random.Range(1, UnityEngine.SceneManagement.SceneManager.sceneCountInBuildSettings);
				}
			} else {
				nextLevelIndex = debugSceneIndex;
			}
			
			sceneCleanupComplete = false;
			StartCoroutine(SceneCleanupThenLoadNew(nextLevelIndex));

			// The flag is already true here, because StartCoroutine runs the cleanup up to its
			// first yield before returning.
			yield return new WaitUntil(() => sceneCleanupComplete);

			// Waits at least once. While automatic switching is paused it keeps waiting in whole
			// intervals, so resuming takes effect up to sceneDisplayTime later.
			do {
				//...pause so scene can exist and something to see...
				yield return new WaitForSeconds(sceneDisplayTime);
			} while (!doAutoSceneSwitching);
		}
	}
	
	
	private System.Collections.IEnumerator SceneCleanupThenLoadNew(int newLevelIndex) {
		// A non-async LoadScene finishes on the next frame, but the index is updated immediately.
		UnityEngine.SceneManagement.SceneManager.LoadScene(newLevelIndex);
		currentLevelIndex = newLevelIndex;
		sceneCleanupComplete = true;
		
		yield return null;
	}


	public void ShowNextScene() {
		int		nextLevelIndex = currentLevelIndex;
		
		nextLevelIndex++;
		// Wraps within 1 to N-1. For example, with N=5, 4 goes to 1, and 1 goes back to 4 when
		// moving backward.
		if(nextLevelIndex >= UnityEngine.SceneManagement.SceneManager.sceneCountInBuildSettings) {
			nextLevelIndex = 1;
		}
		
		// Manual switches do not restart the automatic wait, so the next automatic load can come
		// soon after.
		StartCoroutine(SceneCleanupThenLoadNew(nextLevelIndex));
	}
	
	
	public void ShowPreviousScene() {
		int		nextLevelIndex = currentLevelIndex;
		
		nextLevelIndex--;
		if(nextLevelIndex < 1) {
			nextLevelIndex = UnityEngine.SceneManagement.SceneManager.sceneCountInBuildSettings - 1;
		}

		StartCoroutine(SceneCleanupThenLoadNew(nextLevelIndex));
	}

	
	public void ToggleAutoSceneSwitching() {
		if(!doAutoSceneSwitching) {
			doAutoSceneSwitching = true;

			uiAutoSwitchButtonText.text = "Pause Auto Scene Switching\nAlt-P";
			
			Debug.Log("SceneManager - Update: .....automatic scene switching started.....");
		} else {
			doAutoSceneSwitching = false;

			uiAutoSwitchButtonText.text = "Resume Auto Scene Switching\nAlt-P";
			
			Debug.Log("SceneManager - Update: .....automatic scene switching stopped.....");
		}
	}

	
	public void ToggleDebugDisplay() {
		showSceneDebug = !showSceneDebug;
		sceneTextTarget.enabled = showSceneDebug;

		debugString.Length = 0;
		debugString.AppendLine(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		
		//...force into the string.
		sceneTextTarget.text = debugString.ToString();

		sceneFPSMeter.SetFramerateDisplay(showSceneDebug);
		
		if(showSceneDebug) {
			uiDebugButtonText.text = "Hide Debug\nAlt-D";
		} else {
			uiDebugButtonText.text = "Show Debug\nAlt-D";
		}
	}
}
}
