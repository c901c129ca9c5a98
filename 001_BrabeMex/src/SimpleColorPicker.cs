/*
 * RGB slider color picker whose color is mirrored to other clients with a buffered telegram.
 * Slider changes run UpdateColor, which stores the color, sends it when this client owns the view
 * and OnlyLocal is off, and refreshes the swatch. Received values are written back into the
 * sliders, whose listeners then run UpdateColor on the receiving client.
 */
using Photon.Pun;
using TelegramSystem;
using UnityEngine;
using UnityEngine.UI;

public class SimpleColorPicker : MonoBehaviourPun, ILazyTelegram
{
    public Slider redSlider;
    public Slider greenSlider;
    public Slider blueSlider;
    public Image colorDisplay;

    public Color CurrentColor = Color.white;

    public bool OnlyLocal;

    private void OnEnable()
    {
        if (!OnlyLocal && photonView.IsMine)
        {
            // The telegram is buffered to all, so clients that join later also receive the color.
            photonView.SendTelegram("SyncColor", RpcTarget.AllBuffered, CurrentColor.r, CurrentColor.g, CurrentColor.b, CurrentColor.a);
        }
    }

    private void Start()
    {
        redSlider.onValueChanged.AddListener(a => { UpdateColor(); });
        greenSlider.onValueChanged.AddListener(a => { UpdateColor(); });
        blueSlider.onValueChanged.AddListener(a => { UpdateColor(); });

        UpdateColor();
    }

    public void ManuallySetColor(Color IncomingColor)
    {
        redSlider.value = IncomingColor.r;
        greenSlider.value = IncomingColor.g;
        blueSlider.value = IncomingColor.b;
        CurrentColor.a = IncomingColor.a;

        UpdateColor();
    }

    void UpdateColor()
    {
        // A Color built from three components has alpha 1, so the stored alpha becomes 1 whenever
        // a change passes the check below.
        var currColor = new Color(redSlider.value, greenSlider.value, blueSlider.value);
        if (CurrentColor == currColor)
        {
            return;
        }
        CurrentColor = currColor;

        if (!OnlyLocal && photonView.IsMine)
        {
            photonView.SendTelegram("SyncColor", RpcTarget.AllBuffered, CurrentColor.r, CurrentColor.g, CurrentColor.b, CurrentColor.a);
        }

        if (colorDisplay != null)
        {
            colorDisplay.color = currColor;
        }
    }

    public void LazyRegister()
    {
        Telegram.Register("SyncColor", photonView, new System.Action<float, float, float, float>(SetColor_Network));
    }

    private void SetColor_Network(float ColorR, float ColorG, float ColorB, float ColorA)
    {
        // The owner ignores incoming values, because its own sliders are already the source.
        if (photonView.IsMine)
            return;
        var newColor = new Color(ColorR, ColorG, ColorB, ColorA);

        if (CurrentColor == newColor)
        {
            return;
        }

        redSlider.value = ColorR;
        greenSlider.value = ColorG;
        blueSlider.value = ColorB;
        this.CurrentColor.a = ColorA;
    }
}
