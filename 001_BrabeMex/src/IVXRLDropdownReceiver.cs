/// <summary>
/// Receives a VXRLDropdown together with an integer number.
/// </summary>
public interface IVXRLDropdownReceiver
{
    void RegisterDropdown(VXRLDropdown dropdown, int num); 
}
