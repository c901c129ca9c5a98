/*
 * Bridges a physics dice roller into the node graph. Every value change updates the number output,
 * and settling also pulses onSettle after setting the value, so downstream nodes read the final
 * face.
 */
using UnityEngine;
using UnityEngine.Events;
using Pelvotia;

public class DiceRollNode : AbstractNode
{
    public FlowOutputSocket onSettle;
    public NumberOutputSocket value;

    [SerializeField]
    private PhysicsDiceRoller diceRoller;

    // Start is called before the first frame update
    protected override void Start()
    {
        base.Start();

        diceRoller.OnDieSettled.AddListener(DieSettled);
        diceRoller.OnValueChanged.AddListener(ValueChanged);
    }

    private void DieSettled(int val)
    {
        ValueChanged(val);
        onSettle.Flow();
    }

    private void ValueChanged(int val)
    {
        value.SetSocketValue(val);
    }
}
