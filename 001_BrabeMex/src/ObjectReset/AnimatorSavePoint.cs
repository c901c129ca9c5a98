/*
 * Snapshots an Animator's current state on each layer and its non-trigger parameters, then
 * restores them. SetSavePoint records each layer's current state info. For float, bool and int
 * parameters it stores only values that differ from the controller defaults. ResetToSavePoint
 * writes those values back, returns every other non-trigger parameter to its default, and replays
 * each layer's saved state at its saved normalized time. The parameter array and per-layer list
 * are filled by SetSavePoint, so a reset needs a save first.
 */
using System.Collections.Generic;
using UnityEngine;
using ObjectReset;
namespace ObjectReset
{
    public class AnimatorSavePoint : BaseSavePoint
    {

        /// <summary>
        /// One entry per layer, in layer order. ResetToSavePoint reads it by layer index.
        /// </summary>
        public List<AnimatorStateInfo> animatorStateInfos = new List<AnimatorStateInfo>();
        /// <summary>
        /// Stays unset until SetSavePoint copies the controller's parameter list into it.
        /// </summary>
        public AnimatorControllerParameter[] animatorParamaters;

        /// <summary>
        /// These hold only parameters whose value differed from the default at save time. A missing
        /// name means the parameter is reset to its default.
        /// </summary>
        public Dictionary<string, bool> boolDictionary = new Dictionary<string, bool>();
        public Dictionary<string, float> floatDictionary = new Dictionary<string, float>();
        public Dictionary<string, int> intDictionary = new Dictionary<string, int>();

        public Animator targetAnimator;

        /// <summary>
        /// Leaves animatorParamaters untouched, so after Clear the saved parameters fall back to
        /// their defaults on reset.
        /// </summary>
        public override void Clear() {
            animatorStateInfos.Clear();
            boolDictionary.Clear();
            floatDictionary.Clear();
            intDictionary.Clear();
        }

        public override void SetSavePoint() {
            // Clearing first keeps Dictionary.Add from throwing on a name saved by an earlier
            // call.
            Clear();
            int layers = targetAnimator.layerCount;
            for (int i = 0; i < layers; i++) {
                animatorStateInfos.Add(targetAnimator.GetCurrentAnimatorStateInfo(i));
            }

            animatorParamaters = targetAnimator.parameters;

            for (int i = 0; i < animatorParamaters.Length; i++) {
                AnimatorControllerParameter param = animatorParamaters[i];
                switch (param.type) {
                    // Triggers are never saved.
                    case AnimatorControllerParameterType.Trigger:
                        continue;
                    case AnimatorControllerParameterType.Float:
                        // Example: a float with default 0 and current value 2.5 goes into
                        // floatDictionary. A float still at 0 is skipped and restored from its
                        // default later.
                        if (targetAnimator.GetFloat(param.name) == param.defaultFloat)
                            continue;
                        floatDictionary.Add(param.name, targetAnimator.GetFloat(param.name));
                        break;
                    case AnimatorControllerParameterType.Bool:
                        if (targetAnimator.GetBool(param.name) == param.defaultBool)
                            continue;
                        boolDictionary.Add(param.name, targetAnimator.GetBool(param.name));
                        break;
                    case AnimatorControllerParameterType.Int:
                        if (targetAnimator.GetInteger(param.name) == param.defaultInt)
                            continue;
                        intDictionary.Add(param.name, targetAnimator.GetInteger(param.name));
                        break;
                    default:
                        break;
                }
            }
        }

        public override void ResetToSavePoint() {
            // Each parameter is restored from at most one dictionary. The continue statements keep
            // a saved name from also being reset to its default.
            for (int i = 0; i < animatorParamaters.Length; i++) {
                AnimatorControllerParameter param = animatorParamaters[i];
                if (boolDictionary.ContainsKey(param.name)) {
                    targetAnimator.SetBool(param.name, boolDictionary[param.name]);
                    continue;
                }
                if (floatDictionary.ContainsKey(param.name)) {
                    targetAnimator.SetFloat(param.name, floatDictionary[param.name]);
                    continue;
                }
                if (intDictionary.ContainsKey(param.name)) {
                    targetAnimator.SetInteger(param.name, intDictionary[param.name]);
                    continue;
                }
                // Parameters that were not saved get their controller default, undoing changes
                // made since the save.
                switch (param.type) {
                    case AnimatorControllerParameterType.Trigger:
                        // Triggers are left as they are.
                        continue;
                    case AnimatorControllerParameterType.Bool:
                        targetAnimator.SetBool(param.name, param.defaultBool);
                        break;
                    case AnimatorControllerParameterType.Float:
                        targetAnimator.SetFloat(param.name, param.defaultFloat);
                        break;
                    case AnimatorControllerParameterType.Int:
                        targetAnimator.SetInteger(param.name, param.defaultInt);
                        break;
                    default:
                        continue;
                }
            }



            // layerCount is read again, so the list needs an entry for every layer the Animator
            // has now.
            int layers = targetAnimator.layerCount;
            for (int i = 0; i < layers; i++) {

                // Play jumps straight to the saved state by its short name hash at the saved
                // normalized time, without a transition.
                targetAnimator.Play(animatorStateInfos[i].shortNameHash, i, animatorStateInfos[i].normalizedTime);
            }
        }

        /// <summary>
        /// Only stores the Animator. Nothing is captured until SetSavePoint runs.
        /// </summary>
        public AnimatorSavePoint(Animator a)
        {
            animatorStateInfos = new List<AnimatorStateInfo>();
            boolDictionary = new Dictionary<string, bool>();
            floatDictionary = new Dictionary<string, float>();
            intDictionary = new Dictionary<string, int>();
            targetAnimator = a;
        }
    }
}
