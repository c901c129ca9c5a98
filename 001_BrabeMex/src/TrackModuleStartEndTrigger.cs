/*
 * Provides public parameterless methods that can be wired to interactable events, one start and
 * one end per lesson. Each appends a fixed sentence naming its lesson to the shared LabReport
 * instance through AddWithTimeStamp. The methods keep no state and do not check order, so an end
 * without a start, or repeated calls, simply add more entries. LabReport.Instance must be set
 * before any of them runs.
 */
using UnityEngine;


//Has the logic for recording when a lesson is interacted with.
//The end and start events can be placed on the desired interactable as seen in the lessons.
public class TrackModuleStartEndTrigger : MonoBehaviour
{
    #region Suture Removal Module
    /// <summary>
    /// Each start and end pair differs only in the lesson name and the final verb, so report
    /// entries can be paired by that text.
    /// </summary>
    public void SutureRemovalLessonStart()
    {
        // Messages are literal English strings and do not go through the translation handler used
        // by the quiz and matching cards.
        LabReport.Instance.AddWithTimeStamp("Suture removal lesson has started.");
    }
    public void SutureRemovalLessonEnd()
    {
        LabReport.Instance.AddWithTimeStamp("Suture removal lesson has ended.");
    }
    #endregion

    #region EKG Module
    /// <summary>
    /// Being public and parameterless lets these be chosen as UnityEvent targets in the inspector.
    /// </summary>
    public void EKGLessonStart()
    {
        LabReport.Instance.AddWithTimeStamp("EKG lesson has started.");
    }

    public void EKGLessonEnd()
    {
        LabReport.Instance.AddWithTimeStamp("EKG lesson has ended.");
    }
    #endregion

    #region Lung Spirometry Module
    public void LungSpirometryLessonStart()
    {
        LabReport.Instance.AddWithTimeStamp("Lung Spirometry lesson has started.");
    }
    public void LungSpirometryLessonEnd()
    {
        LabReport.Instance.AddWithTimeStamp("Lung Spirometry lesson has ended.");
    }
    #endregion

    #region System Matching Module
    public void SystemMatchingLessonStart()
    {
        LabReport.Instance.AddWithTimeStamp("System Matching lesson has started.");
    }
    public void SystemMatchingLessonEnd()
    {
        LabReport.Instance.AddWithTimeStamp("System Matching lesson has ended.");
    }
    #endregion

    #region Lung Anatomy Module
    public void LungAnatomyLessonStart()
    {
        LabReport.Instance.AddWithTimeStamp("Lung Anatomy lesson has started.");
    }
    public void LungAnatomyLessonEnd()
    {
        LabReport.Instance.AddWithTimeStamp("Lung Anatomy lesson has ended.");
    }
    #endregion
    #region Heart Anatomy Module
    public void HeartAnatomyLessonStart()
    {
        LabReport.Instance.AddWithTimeStamp("Heart Anatomy lesson has started.");
    }
    public void HeartAnatomyLessonEnd()
    {
        LabReport.Instance.AddWithTimeStamp("Heart Anatomy lesson has ended.");
    }
    #endregion
    #region Bleeding Control Module
    public void BleedingControlLessonStart()
    {
        LabReport.Instance.AddWithTimeStamp("Bleeding Control lesson has started.");
    }
    public void BleedingControlLessonEnd()
    {
        LabReport.Instance.AddWithTimeStamp("Bleeding Control lesson has ended.");
    }
    #endregion

    #region First Aid Module
    public void FirstAidLessonStart()
    {
        LabReport.Instance.AddWithTimeStamp("First Aid lesson has started.");
    }
    public void FirstAidLessonEnd()
    {
        LabReport.Instance.AddWithTimeStamp("First Aid lesson has ended.");
    }
    #endregion

    #region Vision Module
    public void VisionLessonStart()
    {
        LabReport.Instance.AddWithTimeStamp("Vision lesson has started.");
    }
    public void VisionLessonEnd()
    {
        LabReport.Instance.AddWithTimeStamp("Vision lesson has ended.");
    }
    #endregion
    #region Bomedical Machines Module
    public void BiomedicalMachinesLessonStart()
    {
        LabReport.Instance.AddWithTimeStamp("Biomedical Machines lesson has started.");
    }
    public void BiomedicalMachinesLessonEnd()
    {
        LabReport.Instance.AddWithTimeStamp("Biomedical Machines lesson has ended.");
    }
    #endregion

    #region Nebulizer Module
    public void NebulizerLessonStart()
    {
        LabReport.Instance.AddWithTimeStamp("Nebulizer lesson has started.");
    }
    public void NebulizerLessonEnd()
    {
        LabReport.Instance.AddWithTimeStamp("Nebulizer lesson has ended.");
    }
    #endregion

    #region PPE Module
    /// <summary>
    /// A new lesson is added with another pair that writes the same message form.
    /// </summary>
    public void PPELessonStart()
    {
        LabReport.Instance.AddWithTimeStamp("PPE lesson has started.");
    }
    public void PPELessonEnd()
    {
        LabReport.Instance.AddWithTimeStamp("PPE lesson has ended.");
    }
    #endregion
}
