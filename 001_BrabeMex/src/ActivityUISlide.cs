/*
 * Asset that holds one help slide's text, edited in a large multi-line box.
 */
using UnityEngine;

[CreateAssetMenu (fileName = "BelveTraActivitySlide", menuName = "ScriptableObjects/BelveTraActivitySlide")]
public class ActivityUISlide : ScriptableObject
{
	public int slideIndex;

	[TextArea (10, 70)]
	public string description;
}
