namespace BrabeMex.CreatorToolkit
{
    /// <summary>
    /// The Add Component menu folders that Creator Toolkit components are listed under.
    /// </summary>
    public static class AddComponentMenuCategory
    {
        public const string Triggers = "VXRL Creator Toolkit/Triggers/";
    }
}
