using System;
using BrabeMex.Startup;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Applies the saved catalog view to every page item and to the shared grid layout.
/// </summary>
public class VXRLCatalogViewHandler : VXRLCallbacks
{
    private static SubjectListingManager SubjectManager => VXRLMenu.Modules.SubjectManager;
  [Serializable]
  public struct CatalogView
  {
    public string viewID;
    public GridLayoutInfo gridLayout;
    public GameObject selectNextView;

    [Serializable]
    public struct GridLayoutInfo
    {
      public RectOffset padding;
      public Vector2 cellSize;
      public Vector2 spacing;
    }
  }

  [SerializeField]
  private GridLayoutGroup gridLayoutGroup;

  [SerializeField]
  private CatalogView[] views;

  public override void OnModulesLoaded() //called after the resources are loaded.
  {
    UpdateView();
  }

  public void SetView(string viewID)
  {
    // Saved before UpdateView so the view survives a restart even when no page items are loaded
    // yet.
    VXRSettingsManager.Instance.CatalogSelectedView = viewID;
    VXRSettingsManager.Instance.SaveSettings();
    UpdateView();
  }

  private void UpdateView()
  {
    // With no page items nothing is applied, including the grid layout; it is applied later by
    // OnModulesLoaded or another SetView.
    if (SubjectManager.PageItemList == null || SubjectManager.PageItemList.Count == 0)
      return;

    //Update all pageItems for view state.
    string view = VXRSettingsManager.Instance.CatalogSelectedView;
    foreach (LabPageItem pageItem in SubjectManager.PageItemList)
    {
      pageItem.SetView(view);
    }

    //Show relevane buttons and update display view.
    foreach(CatalogView v in views)
    {
      // If no entry matches, the grid keeps its previous layout; with duplicate IDs the last match
      // wins. Every selectNextView must be assigned.
      bool activeView = v.viewID == view;

      v.selectNextView.SetActive(activeView);

      //Set active state display.
      if(activeView)
      {
        gridLayoutGroup.padding = v.gridLayout.padding;
        gridLayoutGroup.cellSize = v.gridLayout.cellSize;
        gridLayoutGroup.spacing = v.gridLayout.spacing;
      }
    }

    //Reselect current element to ensure Layout position is correct for next time it is shown.
    SubjectManager.SelectCurrent();
  }
}
