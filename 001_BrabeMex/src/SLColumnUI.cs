/*
 * A category that also names a data field and its display units.
 */
using UnityEngine;

public class SLColumnUI : SLCategoryUI
{
    public string fieldName;
    public string units;
}
