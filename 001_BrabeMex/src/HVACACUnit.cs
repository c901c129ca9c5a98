/*
 * Drives one AC unit's feedback. Both calls play the beep and fire the Animator's TurnOn or
 * TurnOff trigger. Switching on starts the air loop and shows the LED, and switching off stops the
 * loop and hides the LED.
 */
using UnityEngine;

public class HVACACUnit : MonoBehaviour
{
    [SerializeField]
    private GameObject OnLed;
    [SerializeField]
    private AudioSource beep;
    [SerializeField]
    private AudioSource air;

    public void TurnMachineOn()
    {
        beep.Play();
        air.Play();
        this.gameObject.GetComponent<Animator>().SetTrigger("TurnOn");
        OnLed.SetActive(true);
    }

    public void TurnMachineOff()
    {
        beep.Play();
        air.Stop();
        this.gameObject.GetComponent<Animator>().SetTrigger("TurnOff");
        OnLed.SetActive(false);
    }
}
