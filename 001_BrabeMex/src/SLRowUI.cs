/// <summary>
/// A category row that also carries the data object its values read from.
/// </summary>
public class SLRowUI : SLCategoryUI
{
    public SLDataObject dataObject;
}
