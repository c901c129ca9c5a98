/*
 * Holds inspector references to the case photos and the side panel; Start does nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ForensicsWhiteboard : MonoBehaviour {

    [SerializeField] List<CasePhoto> casePhotos;

    [SerializeField] WhiteboardSideUI whiteboardSidePanel;

    void Start() {

    }

}
