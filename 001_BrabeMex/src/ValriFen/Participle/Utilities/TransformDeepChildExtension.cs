/*
 * Depth-first search for a descendant by name: direct children are checked through Find before
 * recursing into each child in order; null comes back when nothing matches.
 */
using UnityEngine;

namespace ValriFen.Participle.Utilities
{
	public static class TransformDeepChildExtension 
	{
	    //Checks the direct children first, then searches each child's hierarchy
	    public static Transform FindDeepChild(this Transform aParent, string aName)
	    {
	        Transform result = aParent.Find(aName);
	        if (result != null)
	            return result;
	        foreach(Transform child in aParent)
	        {
	            result = child.FindDeepChild(aName);
	            if (result != null)
	                return result;
	        }
	        return null;
	    }
	}
}
