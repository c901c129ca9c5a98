/*
 * Lets a dashboard panel follow one ParticleEventDispatcher picked from a dropdown. Each click on
 * the dropdown rebuilds its options from the dispatchers found in the scene, with "none" first.
 * Picking a dispatcher detaches the previous one, attaches the new one and shows the data panel,
 * while "none" hides the panel. Awake finds the child objects, which Start then wires up.
 */
using ValriFen.Participle;
using ValriFen.Participle.Utilities;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ValriFen.Participle
{
    public class DashboardManager : MonoBehaviour
    {
        DashboardDropdown db_dispatcherDropdown;
        Transform db_dispatcherContent;

        List<string> dispatchersList = new List<string>();
        ParticleEventDispatcher[] dispatchersInScene;

        ParticleEventDispatcher db_dispatcher;

        void Awake()
        {
            db_dispatcherDropdown = transform.FindDeepChild("Dropdown - Dispatcher").GetComponent<DashboardDropdown>();
            db_dispatcherContent = transform.FindDeepChild("Panel - Dashboard Data").GetComponent<Transform>();
        }

        void Start()
        {
            db_dispatcherDropdown.dropdownOpenEvent.AddListener(RefreshDashboardDispatchersDropdown);
            db_dispatcherDropdown.onValueChanged.AddListener(DashboardDispatcherChange);

            // Fills the options and applies index 0 ("none"), so the panel starts hidden and no
            // dispatcher is attached.
            RefreshDashboardDispatchersDropdown(null);
            DashboardDispatcherChange(0);
        }

        void RefreshDashboardDispatchersDropdown(PointerEventData eventData)
        {
            db_dispatcherDropdown.ClearOptions();

            dispatchersList.Clear();
            // "none" is always option 0, so each dispatcher's option index is its array index plus
            // one.
            dispatchersList.Add("none");
            db_dispatcherDropdown.AddOptions(dispatchersList);

            dispatchersInScene = FindObjectsOfType<ParticleEventDispatcher>();

            dispatchersList.Clear();
            StringBuilder sb = new StringBuilder(256);

            for (int i = 0; i < dispatchersInScene.Length; ++i)
            {
                sb.Length = 0;
                ParticleEventDispatcher pdr = dispatchersInScene[i];
                // Prefixes the array index padded to three digits, so index 7 gives "007 " before
                // the object name.
                sb.Append(i.ToString("D3"));
                sb.Append(" ");
                sb.Append(pdr.gameObject.name);
                dispatchersList.Add(sb.ToString());
            }

            db_dispatcherDropdown.AddOptions(dispatchersList);
        }

        void DashboardDispatcherChange(int index)
        {
            if (index > 0)
            {
                // If a dispatcher was already attached, only detach it; otherwise the panel was
                // hidden and is shown now.
                if (db_dispatcher != null)
                    db_dispatcher.DetachDashboard();
                else
                    SetEnableState(db_dispatcherContent.gameObject, true);

                // Option 2 maps to dispatchersInScene[1], the array from the latest refresh.
                db_dispatcher = dispatchersInScene[index - 1];
                db_dispatcher.AttachDashboard();
            }
            else
            {
                SetEnableState(db_dispatcherContent.gameObject, false);
                if (db_dispatcher != null)
                    db_dispatcher.DetachDashboard();
                db_dispatcher = null;
            }
        }

        void SetEnableState(GameObject go, bool setting)
        {
            // Changes the state and rebuilds the layout only when the active state actually
            // differs.
            if (go.activeSelf != setting)
            {
                go.SetActive(setting);
                LayoutRebuilder.MarkLayoutForRebuild(go.transform as RectTransform);
            }
        }

    }
}
