namespace BRATAREL
{
    /// <summary>
    /// One piece of information a DataCollectionTool asks the user for: its name, what it means and
    /// whether it must be given.
    /// </summary>
    [System.Serializable]
    public class FormField
    {
        public string name;
        public string description;
        public bool required = true;
    }
}
