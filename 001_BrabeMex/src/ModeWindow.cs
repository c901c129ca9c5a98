/*
 * Switches the algebra scale between equation, playground and off modes for every player. Each RPC
 * method runs locally, sends a buffered telegram so late joiners replay the mode, and does local
 * cleanup; the matching plain method toggles buttons and objects. The active mode's button is made
 * non-interactable.
 */
using TelegramSystem;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;

public class ModeWindow : MonoBehaviour, ILazyTelegram
{
    /// <summary>
    /// BUTTONS
    /// </summary>
    public Button equationModeButton, playgroundModeButton, offButton;

    /// <summary>
    /// GENERAL REFERENCES
    /// </summary>
    public AlgebraScale algebraScale;
    public GameObject settings, spawnArea;
    public GameObject balanceText;
    public EquationGenerator equationGenerator;
    private PhotonView pView;

    private void Start()
    {
        pView = GetComponent<PhotonView>();
    }

    private void Update()
    {
    }

    public void LazyRegister()
    {
        // Registration uses pView, which Start sets.
        Telegram.Register("EquationMode", pView, EquationMode);
        Telegram.Register("PlaygroundMode", pView, PlaygroundMode);
        Telegram.Register("OffMode", pView, OffMode);
    }

    // Swap everyone to equation mode and start spawning the equation terms
    public void EquationModeRPC()
    {
        pView.SendTelegram("EquationMode", RpcTarget.AllBuffered);
        algebraScale.ResetScale();
        // Spawning waits in the generator's Update until the scale reaches its target size, so
        // terms appear only after this reset.
        equationGenerator.StartSpawnRPC();
    }

    public void EquationMode()
    {
        equationModeButton.interactable = false;
        playgroundModeButton.interactable = true;
        offButton.interactable = true;

        balanceText.SetActive(false);
        algebraScale.gameObject.SetActive(true);
        settings.SetActive(true);
        equationGenerator.gameObject.SetActive(true);
        // currentIndex starts at -1, which SetNewEquation ignores, so nothing shows until an
        // equation exists.
        equationGenerator.SetNewEquation(equationGenerator.currentIndex);
        spawnArea.SetActive(true);
    }

    // Swap to playground mode
    public void PlaygroundModeRPC()
    {
        // DestroyObjects also tells all clients to hide the current equation.
        equationGenerator.DestroyObjects();
        pView.SendTelegram("PlaygroundMode", RpcTarget.AllBuffered);
        algebraScale.ResetScale();
    }

    public void PlaygroundMode()
    {
        equationModeButton.interactable = true;
        playgroundModeButton.interactable = false;
        offButton.interactable = true;

        balanceText.SetActive(true);
        algebraScale.gameObject.SetActive(true);
        settings.SetActive(true);
        // Turning off the generator stops its Update, so no terms spawn here.
        equationGenerator.gameObject.SetActive(false);

        spawnArea.SetActive(true);
    }

    /// <summary>
    /// Ensure no weight and changes so others can't cheat by doing things
    /// </summary>
    public void OffModeRPC()
    {
        // Objects are cleared before the mode change so nothing stays weighed while off.
        algebraScale.ResetScale();
        equationGenerator.DestroyObjects();
        pView.SendTelegram("OffMode", RpcTarget.AllBuffered);
    }

    public void OffMode()
    {
        equationModeButton.interactable = true;
        playgroundModeButton.interactable = true;
        offButton.interactable = false;
        algebraScale.gameObject.SetActive(false);
        settings.SetActive(false);
        equationGenerator.gameObject.SetActive(false);
        spawnArea.SetActive(false);
    }
}
