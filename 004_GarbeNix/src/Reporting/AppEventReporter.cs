/*
 * Sends app lifecycle statements through PorticoReporting. Initialize creates, once, a hidden
 * GameObject that carries this component and survives scene loads, then sends a Launched and an
 * Initialized statement in one call. From then on, Unity's pause callback on that object sends a
 * Suspended or Resumed statement.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using GarbeNix.Reporting.Statements;
using UnityEngine;
using Context = GarbeNix.Reporting.Serialization.Context;

namespace GarbeNix.Reporting
{
    [AddComponentMenu("")]
    [DisallowMultipleComponent]
    [HelpURL("https://docs.xrplatform.example/")]
    internal sealed class AppEventReporter : MonoBehaviour
    {
        /// <summary>
        /// Holds the single host object; the null check in Initialize keeps repeated calls from
        /// creating a second one.
        /// </summary>
        private static GameObject _instance;

        private void OnApplicationPause(bool paused)
        {
            // The returned task is not awaited, so the pause callback does not wait for the send
            // to finish.
            SendSuspendStatement(paused);
        }

        internal static async Task<bool> SendSuspendStatement(bool paused)
        {
            // Before Portico is initialized nothing is sent and the result is false.
            if (!Portico.IsInitialized)
            {
                return false;
            }

            var verb = paused ? Verb.Suspended : Verb.Resumed;
            var statement = Statement.CreateAction(PorticoReporting.Module, verb.ToObject(), PorticoReporting.Module.Name);
            return await PorticoReporting.SendAsync(statement);
        }

        public static async Task<bool> Initialize(IModule module)
        {
            if (_instance == null)
            {
                _instance = new GameObject("GarbeNix App Event Reporter", typeof(AppEventReporter)) { hideFlags = HideFlags.HideInHierarchy };
                DontDestroyOnLoad(_instance);
            }

            var extensions = new JArray { Serialization.SerializeActivity(module) };

            // Backdates the launch by the real time since startup: with 12.5 s elapsed, the
            // Launched statement is stamped 12.5 s before now.
            var timestamp = DateTime.UtcNow - TimeSpan.FromSeconds(Time.realtimeSinceStartup);
            var launched = Statement.CreateAction(PorticoReporting.Module, Verb.Launched.ToObject(), timestamp, PorticoReporting.Module.Name);
            var initialized = Statement.CreateAction(PorticoReporting.Module, Verb.Initialized.ToObject(), PorticoReporting.Module.Name);
            ((Context)initialized.Context).AddExtension("https://xapi.immerse.io/extensions/reporting", extensions);

            return await PorticoReporting.SendAsync(launched, initialized);
        }
    }
}
