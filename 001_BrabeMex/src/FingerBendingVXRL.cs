/*
 * Drives finger bend offsets on an Autohand hand from controller input. Button poses and combined
 * poses are checked in Update. Each adds its offsets once when it becomes active and subtracts
 * them once when it ends, so overlapping poses stack and then cancel out. Axis poses run in
 * LateUpdate and add only the change in axis value since the previous frame. The tracking arrays
 * made in Start are sized from the pose arrays, so those pose arrays must not change length
 * afterwards.
 */
using Autohand;
using UnityEngine;
using Autohand.Demo;


public class FingerBendingVXRL : MonoBehaviour {
    public XRHandControllerLink controller;

    [System.Serializable] public struct SimpleButtonPose {
        public string name;

        public CommonButton button;
        public FingerBend[] bendOffsets;
    }
    [System.Serializable] public struct SimpleAxisPose {
        public string name;

        public CommonAxis axis;
        public FingerBend[] bendOffsets;
    }
    [System.Serializable] public struct ComplexFingerPose {
        public string name;

        public CommonButton[] buttonsPressed;
        public CommonButton[] buttonsNotPressed;

        public CommonAxis[] axesFullPressed;
        public CommonAxis[] axesNotPressed;

        public FingerBend[] bendOffsets;
    }
    [System.Serializable] public struct FingerBend {
        public enum Finger { Index, Middle, Ring, Pinky, Thumb };

        public Finger finger;
        public float bend;
    }

    [SerializeField] ComplexFingerPose[] complexPoses;
    [SerializeField] SimpleButtonPose[] simpleButtonPoses;
    [SerializeField] SimpleAxisPose[] simpleAxisPoses;

    bool[] simpleButtonBools;
    bool[] complexBools;
    float[] simpleAxisFloats;

    void Start() {
        complexBools = new bool[complexPoses.Length];
        simpleButtonBools = new bool[simpleButtonPoses.Length];
        simpleAxisFloats = new float[simpleAxisPoses.Length];
    }

    void Update() {
        int simpleButtonPosesLength = simpleButtonPoses.Length;
        int complexPosesLength = complexPoses.Length;

        for(int i = 0; i < simpleButtonPosesLength; i++) {
            bool isPressed = controller.ButtonPressed(simpleButtonPoses[i].button);
            // Offsets are applied only when the state changes, so a held button adds its bend once
            // instead of once per frame. Releasing the button subtracts exactly what pressing
            // added.
            if(simpleButtonBools[i] != isPressed) {
                simpleButtonBools[i] = isPressed;
                foreach(var bend in simpleButtonPoses[i].bendOffsets)
                    controller.hand.fingers[(int)bend.finger].bendOffset += isPressed ? bend.bend : -bend.bend;
            }
        }

        for(int i = 0; i < complexPosesLength; i++) {
            bool isPressed = EvaluateComplexPose(complexPoses[i]);
            if(complexBools[i] != isPressed) {
                complexBools[i] = isPressed;
                foreach(var bend in complexPoses[i].bendOffsets)
                    controller.hand.fingers[(int)bend.finger].bendOffset += isPressed ? bend.bend : -bend.bend;
            }
        }
    }

    void LateUpdate() { 
        int simpleAxisPosesLength = simpleAxisPoses.Length;

        for(int i = 0; i < simpleAxisPosesLength; i++) {
            // Only the change since the last frame is applied. For example, an axis moving from
            // 0.25 to 0.75 with bend 2 adds 1.0, so the total offset stays at axis times bend.
            float axis = controller.GetAxis(simpleAxisPoses[i].axis);
            foreach(var bend in simpleAxisPoses[i].bendOffsets)
                controller.hand.fingers[(int)bend.finger].bendOffset += (axis - simpleAxisFloats[i]) * bend.bend;

            simpleAxisFloats[i] = axis;
        }
        
    }

    /// <summary>
    /// Every listed button must be pressed, every excluded button released, each full axis must
    /// read at least 1 and each idle axis at most 0. An empty array adds no condition, so a pose
    /// with all arrays empty is always active.
    /// </summary>
    bool EvaluateComplexPose(ComplexFingerPose pose) {
        for(int i = 0; i < pose.buttonsPressed.Length; i++) 
            if(!controller.ButtonPressed(pose.buttonsPressed[i]))
                return false;

        for(int i = 0; i < pose.buttonsNotPressed.Length; i++)
            if(controller.ButtonPressed(pose.buttonsNotPressed[i])) 
                return false;

        for(int i = 0; i < pose.axesFullPressed.Length; i++)
            if(controller.GetAxis(pose.axesFullPressed[i]) < 1f)
                return false;

        for(int i = 0; i < pose.axesNotPressed.Length; i++)
            if(controller.GetAxis(pose.axesNotPressed[i]) > 0f)
                return false;

        return true;
    }
}
