using UnityEngine;
using UnityEngine.UI;
using BrabeMex.Startup;

/// <summary>Button that allows users to leave a module without leaving the room.</summary>
public class IntermediarySceneLoader : MonoBehaviour
{
    [SerializeField] private Button button;

    // Start is called before the first frame update
    private void Start()
    {
        //Get return to lobby button
        button.interactable = VXRLJoinState.Instance; //if not logged in, cant leave
    }

    // Update is called once per frame
    private void Update()
    {
        if (VXRLJoinState.Instance == null) return; //if not logged in, cant leave

        // Leaving is blocked when the deep link says NoLobby, and also in any state other than the
        // three listed.
        button.interactable = (StartingSceneLoader.DeepLink == null || !StartingSceneLoader.DeepLink.NoLobby) && (
               VXRLJoinState.CurrentState == "IdleInIntermediary"
            || VXRLJoinState.CurrentState == "WaitingForHost"
            || VXRLJoinState.CurrentState == "WaitingForDownload"
        ); //if not already leaving, the previous state is valid
    }

    public void UnlockMouse()
    {
        VXRL_PlayerMovement_Desktop.UnlockMouse();
    }

    public void BackToLobbyButtonClicked() //it's all done autonomously by the room
    {
        // Checked again at click time because the state may have changed since the last Update.
        if (VXRLJoinState.CurrentState == "IdleInIntermediary"
            || VXRLJoinState.CurrentState == "WaitingForHost"
            || VXRLJoinState.CurrentState == "WaitingForDownload")
        {
            VXRLJoinState.Instance.EnterI_Leaving("", "Back to Lobby Button Clicked in IScene");
        }
    }
}
