/*
 * Gives this object a Tags component, adding one if it is missing, and loads it with the inspector
 * tag list during initialization. It also offers add and remove methods that UnityEvents can call,
 * which forward to that component. Those methods do nothing until initialization has found or
 * created the component.
 */
using System;
using UnityEngine;
using BrabeMex.CreatorToolkit;
using BrabeMex.Misc;
using Tags = BrabeMex.Misc.Tags.Tags; // Alias, as the Tags type sits in a namespace of the same name.

namespace BrabeMex.CreatorToolkit
{
    /// <summary>
    /// The Creator Toolkit interface for adding runtime tags.
    ///
    /// Tags let Creator Toolkit objects respond to different classes of objects, such as with the Object Trigger.
    /// Any number of tags may be defined. Tags defined here are applied when the scene loads and may additionally be
    /// added or removed at runtime.
    /// 
    /// A Tags script is added to the object if it has none.
    /// </summary>
    public class VXRL_CTK_Tags : CreatorToolkitBehaviour
    {
        [SerializeField]
        private string[] tags = Array.Empty<string>();

        private Tags sister;

        /// <summary>
        /// Shares the value 0 with VXRL_CTK_SceneSettings, while the object trigger, which reads
        /// tags through its filter, uses 400.
        /// </summary>
        public override int InitializationOrder => 0;

        protected override void OnInitializeToolkit()
        {
            // The Tags component beside this one holds the tags; it is created if absent.
            if (!TryGetComponent(out sister))
            {
                sister = gameObject.AddComponent<Tags>();
            }

            sister.SetUpForCreatorToolkit(tags);
        }

        // Adds or removes a tag at runtime.
        public void VXRL_AddTag(string tag)
        {
            // Null or empty tags are ignored, just as the object trigger's filter skips empty
            // entries.
            if (sister == null || string.IsNullOrEmpty(tag))
            {
                return;
            }

            sister.AddTag(tag);
        }

        public void VXRL_RemoveTag(string tag)
        {
            if (sister == null || string.IsNullOrEmpty(tag))
            {
                return;
            }

            sister.RemoveTag(tag);
        }
    }
}
