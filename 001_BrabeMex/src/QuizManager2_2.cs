/*
 * Holds boolean and integer quiz flags that raise UnityEvents when set, and combines several flags
 * into derived ones. QuizManager2_2 subscribes its checks to the glove, goggle and barricade flags
 * in OnEnable and removes them in OnDisable. Each change then recomputes playerIsProtected or
 * barricadesUp, and those flags fire their own events on every recomputation.
 */
using UnityEngine;
using UnityEngine.Events;
using NaughtyAttributes;

[System.Serializable]
public class Flag
{
    [ShowNonSerializedField, AllowNesting]
    private bool value;

    public UnityEvent onSetTrue;
    public UnityEvent onSetFalse;
    
    /// <summary>
    /// Both setters fire their event on every call, even when the value does not change.
    /// </summary>
    public void SetTrue()
    {
        value = true;
        onSetTrue?.Invoke();
    }

    public void SetFalse()
    {
        value = false;
        onSetFalse?.Invoke();
    }

    public bool GetValue()
    {
        return value;
    }

}

public class QuizManager2_2 : MonoBehaviour
{
    [HideInInspector]
    public Flag leftGloveOn, rightGloveOn, barricadeA, barricadeB;

    [HideInInspector]
    public Flag glovesOn, gogglesOn;

    public Flag playerIsProtected, barricadesUp;

    [System.Serializable]
    public class FlagInt
    {
        [ShowNonSerializedField, AllowNesting]
        private int value;

        public int correctValue;

        public UnityEvent onCorrectValue;

        public void SetValue(int newValue)
        {
            value = newValue;

            // Fires on every set that equals correctValue, not only on the first match; other
            // values fire nothing.
            if (value == correctValue)
            {
                onCorrectValue?.Invoke();
            }
        }

        public int GetValue()
        {
            return value;
        }
    }

    /// <summary>
    /// Passes a bool from an event into the flag; either branch triggers CheckBarricades through
    /// the listeners added in OnEnable.
    /// </summary>
    public void SetBarricadeA(bool value)
    {
        if (value)
        {
            barricadeA.SetTrue();
        } else
        {
            barricadeA.SetFalse();
        }
    }

    public void SetBarricadeB(bool value)
    {
        if (value)
        {
            barricadeB.SetTrue();
        } else
        {
            barricadeB.SetFalse();
        }
    }

    /// <summary>
    /// Listeners are added on enable and removed on disable, so toggling the component never
    /// registers the checks twice.
    /// </summary>
    private void OnEnable()
    {
        rightGloveOn.onSetTrue.AddListener(CheckPlayerIsProtected);
        rightGloveOn.onSetFalse.AddListener(CheckPlayerIsProtected);

        leftGloveOn.onSetTrue.AddListener(CheckPlayerIsProtected);
        leftGloveOn.onSetFalse.AddListener(CheckPlayerIsProtected);

        gogglesOn.onSetTrue.AddListener(CheckPlayerIsProtected);
        gogglesOn.onSetFalse.AddListener(CheckPlayerIsProtected);

        barricadeA.onSetTrue.AddListener(CheckBarricades);
        barricadeA.onSetFalse.AddListener(CheckBarricades);

        barricadeB.onSetTrue.AddListener(CheckBarricades);
        barricadeB.onSetFalse.AddListener(CheckBarricades);
    }

    private void OnDisable()
    {
        rightGloveOn.onSetTrue.RemoveListener(CheckPlayerIsProtected);
        rightGloveOn.onSetFalse.RemoveListener(CheckPlayerIsProtected);

        leftGloveOn.onSetTrue.RemoveListener(CheckPlayerIsProtected);
        leftGloveOn.onSetFalse.RemoveListener(CheckPlayerIsProtected);

        gogglesOn.onSetTrue.RemoveListener(CheckPlayerIsProtected);
        gogglesOn.onSetFalse.RemoveListener(CheckPlayerIsProtected);

        barricadeA.onSetTrue.RemoveListener(CheckBarricades);
        barricadeA.onSetFalse.RemoveListener(CheckBarricades);

        barricadeB.onSetTrue.RemoveListener(CheckBarricades);
        barricadeB.onSetFalse.RemoveListener(CheckBarricades);
    }

    void CheckPlayerIsProtected()
    {
        // All three must be true. With both gloves on and goggles off, playerIsProtected is set
        // false and its onSetFalse fires.
        if (rightGloveOn.GetValue() && leftGloveOn.GetValue() && gogglesOn.GetValue())
        {
            playerIsProtected.SetTrue();
        } else
        {
            playerIsProtected.SetFalse();
        }
    }

    void CheckBarricades()
    {
        if (barricadeA.GetValue() && barricadeB.GetValue())
        {
            barricadesUp.SetTrue();
        } else
        {
            barricadesUp.SetFalse();
        }
    }
}
