/*
 * Runs activities that are reached by teleporting. At Start each Activity gets three teleporters:
 * one to enter, one to quit and one to complete. Init wires their events so the activity's reset
 * objects and the lobby's are swapped while the screen is black, and each kind also forwards to
 * its shared TeleportEvents. Begin, Quit and Complete find activities by name in activityMap and
 * track currentActivity. Start has to run before any of them, since it fills the map and creates
 * the teleporters.
 */
using Autohand;
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

public class ActivityLoadingSystem : MonoBehaviour
{
	/// <summary>
	/// One set exists per teleport kind and is shared by all activities; teleportTime becomes each
	/// teleporter's fade time.
	/// </summary>
	[System.Serializable]
    public class TeleportEvents
    {
      public UnityEvent onStartTeleport;
      public UnityEvent onFinishTeleport;
      public UnityEvent onScreenBlack;
      public UnityEvent onFailedTeleport;
      public float teleportTime = 1f;
    }

    [System.Serializable]
    public class Activity
    {
      public string activityName;
      public ResetGameObject resetGameObject;
      [HideInInspector]
      public AutohandTeleporter teleportToLesson, teleportQuitLesson, teleportLessonCompleted;
      public Transform spawnPoint;
      /// <summary>
      /// Static, so every Activity shares one lobby point; Start copies the system's
      /// lobbySpawnPoint into it.
      /// </summary>
      public static Transform lobbySpawnPoint;

      public void Begin()
      {
            teleportToLesson.TeleportPlayerWithRotation(spawnPoint);
      }

      public void Quit()
      {
            teleportQuitLesson.TeleportPlayerWithRotation(lobbySpawnPoint);
      }

      public void Complete()
      {
            teleportLessonCompleted.TeleportPlayerWithRotation(lobbySpawnPoint);
        }
  }

    public List<Activity> activities = new List<Activity>();
    public Dictionary<string, Activity> activityMap = new Dictionary<string, Activity>();

    [SerializeField]
    private TeleportEvents toLesson, quitLesson, completeLesson;

    public Activity currentActivity;

    [SerializeField]
    private ResetGameObject lobbyReset;
    public Transform lobbySpawnPoint;

    /// <summary>
    /// An unknown key throws KeyNotFoundException.
    /// </summary>
    public void Begin(string key)
    {
      currentActivity = activityMap[key];
        currentActivity.Begin();
  }

    /// <summary>
    /// Quits the named activity whether or not it is current, and clears currentActivity either
    /// way.
    /// </summary>
    public void Quit(string key)
    {
      activityMap[key].Quit();
      currentActivity = null;
  }

    public void Quit()
    {
      if(currentActivity != null)
      {
      currentActivity.Quit();
      }
      currentActivity = null;
  }

    public void Complete(string key)
    {
      activityMap[key].Complete();
      currentActivity = null;
    }

    /// <summary>
    /// Needs currentActivity to have been set by Begin(string).
    /// </summary>
    public void Complete()
    {
      currentActivity.Complete();
      currentActivity = null;
    }

    private void Start()
    {
      // Has to be set before any Quit or Complete, which teleport to this static point.
      Activity.lobbySpawnPoint = lobbySpawnPoint;
        foreach (Activity activ in activities)
        {
            GameObject objToLesson = new GameObject();
            GameObject objQuitLesson = new GameObject();
            GameObject objLessonCompleted = new GameObject();

            // Parenting keeps every generated teleporter under this system's transform.
            objToLesson.transform.parent = transform;
            objQuitLesson.transform.parent = transform;
            objLessonCompleted.transform.parent = transform;

            activ.teleportToLesson = objToLesson.AddComponent<AutohandTeleporter>();
            activ.teleportQuitLesson = objQuitLesson.AddComponent<AutohandTeleporter>();
            activ.teleportLessonCompleted = objLessonCompleted.AddComponent<AutohandTeleporter>();

            Init(activ);
            // Dictionary.Add throws on a duplicate activityName, so each name must be unique.
            activityMap.Add(activ.activityName, activ);

            objToLesson.AddComponent<DropObjectOnEnterPortal>();
            objQuitLesson.AddComponent<DropObjectOnEnterPortal>();
            objLessonCompleted.AddComponent<DropObjectOnEnterPortal>();
        }
    }

  public void Init(Activity activ)
  {
    // On entering, the activity's objects are reset and activated while the screen is black and
    // the lobby copy is destroyed; these handlers are subscribed before the shared toLesson one.
    activ.teleportToLesson.onScreenBlack += activ.resetGameObject.ResetCopyAndActivate;
        activ.teleportToLesson.onScreenBlack += () => {
            lobbyReset.DestroyCopy();
        };
        activ.teleportToLesson.TeleportFadeTime = toLesson.teleportTime;
        // Each wrapper forwards to the shared toLesson event, and ?. skips the call when that
        // UnityEvent is null.
        activ.teleportToLesson.onStartTeleport += () => {
            toLesson.onStartTeleport?.Invoke();
        };
        activ.teleportToLesson.onFinishTeleport += () => {
            toLesson.onFinishTeleport?.Invoke();
        };
        activ.teleportToLesson.onScreenBlack += () => {
            toLesson.onScreenBlack?.Invoke();
        };
        activ.teleportToLesson.onFailedTeleport += () => {
            toLesson.onFailedTeleport?.Invoke();
        };

        // Quitting and completing are wired the same way apart from their TeleportEvents: the
        // activity's copy is destroyed and the lobby copy is created again.
        activ.teleportQuitLesson.onScreenBlack += activ.resetGameObject.DestroyCopy;
        activ.teleportQuitLesson.onScreenBlack += () => {
            lobbyReset.CreateCopyAndActivate();
        };
        activ.teleportQuitLesson.TeleportFadeTime = quitLesson.teleportTime;
        activ.teleportQuitLesson.onStartTeleport += () => {
            quitLesson.onStartTeleport?.Invoke();
        };
        activ.teleportQuitLesson.onFinishTeleport += () => {
            quitLesson.onFinishTeleport?.Invoke();
        };
        activ.teleportQuitLesson.onScreenBlack += () => {
            quitLesson.onScreenBlack?.Invoke();
        };
        activ.teleportQuitLesson.onFailedTeleport += () => {
            quitLesson.onFailedTeleport?.Invoke();
        };

        activ.teleportLessonCompleted.onScreenBlack += activ.resetGameObject.DestroyCopy;
        activ.teleportLessonCompleted.onScreenBlack += () => {
            lobbyReset.CreateCopyAndActivate();
        };
        activ.teleportLessonCompleted.TeleportFadeTime = completeLesson.teleportTime;
        activ.teleportLessonCompleted.onStartTeleport += () => {
            completeLesson.onStartTeleport?.Invoke();
        };
        activ.teleportLessonCompleted.onFinishTeleport += () => {
            completeLesson.onFinishTeleport?.Invoke();
        };
        activ.teleportLessonCompleted.onScreenBlack += () => {
            completeLesson.onScreenBlack?.Invoke();
        };
        activ.teleportLessonCompleted.onFailedTeleport += () => {
            completeLesson.onFailedTeleport?.Invoke();
        };
    }
}
