// Stands in for how PUN hands its callbacks out: to the targets of PhotonNetwork.AddCallbackTarget, one frame later through the engine loop.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Photon.Pun
{
    public static partial class PhotonNetwork
    {
        internal static class Callbacks
        {
            static readonly List<object> targets = new List<object>();

            internal static void Clear() { targets.Clear(); }
            internal static void Add(object target) { if (target != null && !targets.Contains(target)) targets.Add(target); }
            internal static void Remove(object target) { targets.Remove(target); }

            // Next frame: first the state change that the callback reports, then each live target of T in the order added.
            internal static void Later<T>(Action<T> call, Action before = null) where T : class
            {
                EngineLoop.Post(() =>
                {
                    before?.Invoke();
                    Now(call);
                });
            }

            internal static void Now<T>(Action<T> call) where T : class
            {
                foreach (var target in targets.OfType<T>().ToArray())
                {
                    if (target is UnityEngine.Object o && o == null) continue;
                    if (!targets.Contains(target)) continue;
                    try { call(target); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
        }
    }
}
