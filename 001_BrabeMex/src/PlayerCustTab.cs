/*
 * Controls one tab of the avatar customisation menu. Selecting it closes every section and tab
 * through the shared menu manager, then opens and shows its own sections. UpdateSections stacks
 * the active sections vertically and splits a fixed height among the open ones.
 */
using UnityEngine;

public class PlayerCustTab : MonoBehaviour
{
	public GameObject selectedArrow;
	[SerializeField] AvatarCustSection[] sections;
	public AvatarCustSection[] GetSections => sections;

	public void SelectTab()
	{
		// Selection is ignored before the menu is initialised or while the mini menu is shown.
		if (!VXRLMenu.Initialized || VXRLMenu.MiniMenu)
			return;

		VXRLMenu.Profile.AvatarMenuContentManager.CloseAllSections();
		VXRLMenu.Profile.AvatarMenuContentManager.DisableAllTabs();
		OpenTab();
	}

	void OpenTab()
	{
		selectedArrow.SetActive(true);
		foreach (var section in sections)
		{
			section.isOpen = true;
			section.gameObject.SetActive(true);
		}
		UpdateSections(true);
	}

	public void CloseTab()
	{
		DeselectTab();
		foreach (var section in sections)
			section.gameObject.SetActive(false);
	}

	public void DeselectTab() => selectedArrow.SetActive(false);

	readonly float MAX_HEIGHT = 815;
	readonly float HEADER = 80;
	public void UpdateSections(bool immediate)
	{
		float currSectionHeight = 0;
		float totalHeight = MAX_HEIGHT;
		int totalOpenSections = 0;
		foreach (var section in sections)
		{
			if (section.gameObject.activeSelf)
			{
				totalHeight -= HEADER;
				if (section.isOpen)
					totalOpenSections++;
			}
		}

		for (int i = 0; i < sections.Length; i++)
		{
			if (sections[i].gameObject.activeSelf)
			{
				// With three active sections, two of them open, 815 - 3*80 leaves 575. The first
				// open section gets 287.5, or less if a nonzero MaxSize caps it, and any unused
				// height passes to the next open one. Closed sections keep only their header.
				float tempHeight = sections[i].isOpen ? totalHeight / totalOpenSections : 0;
				if (sections[i].MaxSize != 0 && sections[i].MaxSize < tempHeight)
					tempHeight = sections[i].MaxSize;
				totalHeight -= tempHeight;
				if (sections[i].isOpen)
					totalOpenSections--;
				sections[i].SetLocationAndHeight(currSectionHeight, tempHeight, immediate);
				currSectionHeight += HEADER + tempHeight;
			}
		}
	}
}
