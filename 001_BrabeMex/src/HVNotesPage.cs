/// <summary>
/// A tablet page that adds no behaviour to BaseTabletPage.
/// </summary>
public class HVNotesPage : BaseTabletPage
{
    
}
