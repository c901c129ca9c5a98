/// <summary>
/// Three button roles: Activate is 0 and Host_Activate is 2.
/// </summary>
public enum ButtonType
{
   Activate,
   Mute,
   Host_Activate
}
