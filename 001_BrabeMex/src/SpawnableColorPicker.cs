/*
 * Node that holds one RGB colour and pushes it to images, lights and colour targets. The colour
 * can come from three sliders, from a vector input socket when flow arrives, or from stream data.
 * UpdateColor is the one path that changes CurrentColor, skips all work when the colour is
 * unchanged and refreshes the colour output socket. A socket-driven change moves the sliders
 * without firing their events, and an optional scale effect ties light intensity and range to the
 * object's scale every frame.
 */
using CreatorSpace;
using UnityEngine;
using UnityEngine.UI;
using Pelvotia;
using NaughtyAttributes;

public class SpawnableColorPicker : AbstractNode
{
    /// <summary>
    /// Starts white; UpdateColor builds each new colour from r, g and b only, so alpha stays 1.
    /// </summary>
    public Color CurrentColor { get; private set; } = Color.white;

    [Foldout("Sliders")]
    [SerializeField] private Slider redSlider;
    [Foldout("Sliders")]
    [SerializeField] private Slider greenSlider;
    [Foldout("Sliders")]
    [SerializeField] private Slider blueSlider;

    [Foldout("Things to Affect")]
    [SerializeField] private Image[] images;
    [Foldout("Things to Affect")]
    [SerializeField] private Light[] lights;
    [Foldout("Things to Affect")]
    [SerializeField] private ColorPickerTarget[] colorPickerTargets;
    
    [Foldout("Scale Effect")]
    public bool ScaleEffect = false;
    [Foldout("Scale Effect")]
    public float ScaleEffectMultiplier = 1;
    
    [Foldout("Sockets")]
    public FlowInputSocket set;
    [Foldout("Sockets")]
    public FlowOutputSocket onSet;
    [Foldout("Sockets")]
    public VectorInputSocket setColor;
    [Foldout("Sockets")]
    public VectorOutputSocket getColor;

    protected override void Start()
    {
        base.Start();
        
        // Both sockets are optional, and each listener is attached only when its socket exists.
        if (set)
        {
            set.onFlow.AddListener(UpdateColorFromSocket);
        }

        if (getColor)
        {
            getColor.onAsked.AddListener(SyncGetColorSocket);
        }
    }

    void SyncGetColorSocket()
    {
        if (!getColor)
        {
            return;
        }
        
        // Answers a read of the output socket with the current colour converted to a vector.
        getColor.SetSocketValue((Vector3)Conversions.Convert(CurrentColor, typeof(Vector3)));
    }

    public override void RegisterMessages() { }

    public void UpdateColorFromSocket()
    {
        if (setColor)
        {
            var col = (Color)Conversions.Convert(setColor.GetSocketValue(), typeof(Color));
            // The sliders are set after the colour, and SetValueWithoutNotify keeps their
            // callbacks from firing.
            UpdateColor(col.r, col.g, col.b);
            UpdateSliderPosition();
        }

        // onSet fires after every flow into set, even with no setColor socket or an unchanged
        // colour.
        if (onSet)
        {
            onSet.Flow();
        }
    }

    public void UpdateColorFromSliders()
    {
        UpdateColor(redSlider.value, greenSlider.value, blueSlider.value);
    }

    private void UpdateColor(float r, float g, float b)
    {
        Color newColor = new Color(r, g, b);

        // Exact equality; an unchanged colour returns before touching any target or the socket.
        if (CurrentColor == newColor)
        {
            return;
        };

        CurrentColor = newColor;

        foreach (Image image in images)
        {
            image.color = newColor;
        }
        foreach (Light light in lights)
        {
            light.color = newColor;
        }
        foreach (ColorPickerTarget colorPickerTarget in colorPickerTargets)
        {
            colorPickerTarget.ApplyColorData(newColor);
        }

        if (getColor)
        {
            getColor.SetSocketValue((Vector3)Conversions.Convert(newColor, typeof(Vector3)));
        }
    }

    void Update()
    {
        if (lights.Length == 0 || !ScaleEffect)
        {
            return;
        }
        
        // For example, scale 2 with multiplier 1 gives intensity 1.6 and range 2; scale 0.05 has
        // its range clamped up to 0.1.
        float scale = transform.localScale.x * ScaleEffectMultiplier;
        
        foreach (var light in lights)
        {
            light.intensity = Mathf.Clamp(Mathf.Pow(scale, 2) * 0.4f, 0, 100);
            light.range = Mathf.Clamp(scale, 0.1f, 100);
        }
    }
    
    public void UpdateSliderPosition()
    {
        redSlider.SetValueWithoutNotify(CurrentColor.r);
        greenSlider.SetValueWithoutNotify(CurrentColor.g);
        blueSlider.SetValueWithoutNotify(CurrentColor.b);
    }

    public override object[] StreamWrite()
    {
        return new object[]
        {
            CurrentColor
        };
    }

    public override void StreamRead(object[] data)
    {
        // With no data, the current slider values are applied instead.
        if (data == null || data.Length <= 0)
        {
            UpdateColorFromSliders();
            return;
        }

        // The streamed alpha is dropped, and the sliders are not moved here.
        Color color = (Color)data[0];
        
        UpdateColor(color.r, color.g, color.b);
    }
}
