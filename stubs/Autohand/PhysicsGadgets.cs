// Stands in for Autohand's physics gadgets (hinge angle reader, lever, slider, joystick): no joints move here, so each
// reads the value it was last set to, and a lever or slider reports the step that value falls on.
using UnityEngine;

namespace Autohand
{
    public partial class PhysicsGadgetHingeAngleReader : MonoBehaviour
    {
        public bool invertValue;
        public float playRange = 0.05f;
        protected float value;

        protected virtual void Start() { }

        public float GetValue() => value;

        protected HingeJoint GetJoint() => GetComponent<HingeJoint>();
    }

    public partial class PhysicsGadgetLever : PhysicsGadgetHingeAngleReader
    {
        public int stepCount;
        public int startStep;
        public StepEvent[] stepEvents = new StepEvent[0];
        int lastStep = -1;

        public int CurrStep => StepOf(value, stepCount);

        protected override void Start()
        {
            base.Start();
            if (stepCount > 0 && startStep > 0) SetSpring(startStep - 1);
        }

        // Springs the lever to a step: its value goes to that step's place between -1 and 1.
        public void SetSpring(int step)
        {
            if (stepCount < 2) return;
            value = Mathf.Lerp(-1f, 1f, Mathf.Clamp(step, 0, stepCount - 1) / (float)(stepCount - 1));
            RaiseStep(stepEvents, ref lastStep, CurrStep);
        }

        internal static int StepOf(float value, int stepCount) =>
            stepCount < 2 ? 0 : Mathf.RoundToInt((value + 1f) / 2f * (stepCount - 1));

        internal static void RaiseStep(StepEvent[] events, ref int last, int step)
        {
            if (step == last) return;
            foreach (var e in events) if (e.step == last) e.OnStepExit?.Invoke();
            last = step;
            foreach (var e in events) if (e.step == step) e.OnStepEnter?.Invoke();
        }
    }

    public partial class PhysicsGadgetSlider : MonoBehaviour
    {
        public bool invertValue;
        public float playRange = 0.05f;
        public int stepCount;
        public StepEvent[] stepEvents = new StepEvent[0];
        protected Vector3 axisPos;
        protected ConfigurableJoint joint;
        protected float value;

        public int CurrentStep => PhysicsGadgetLever.StepOf(value, stepCount);

        protected virtual void Start()
        {
            axisPos = transform.localPosition;
            joint = GetComponent<ConfigurableJoint>();
        }

        public float GetValue() => value;
    }

    public partial class PhysicsGadgetJoystick : MonoBehaviour
    {
        protected Vector2 value;

        public Vector2 GetValue() => value;
    }
}
