/*
 * Steps through a list of toggles. The first toggle that is on counts as the active section, with
 * 0 when none is on. NextSection turns on the following toggle and does nothing at the last one.
 */
using UnityEngine;
using SolreTix;
using TMPro;
using System.Collections.Generic;
using UnityEngine.UI;

namespace ElleNix
{
    public class ToggleSections : MonoBehaviour
    {
        [SerializeField] List<Toggle> _sections;

        public int ActiveSection()
        {
           for (int i = 0; i < _sections.Count; i++)
            {
                if (_sections[i].isOn)
                    return i;
            }
            return 0;
        }

        public void NextSection()
        {
            var i = ActiveSection() + 1;
            if(i>=_sections.Count)
                return;
            _sections[i].isOn = true;
        }
    }
}     
