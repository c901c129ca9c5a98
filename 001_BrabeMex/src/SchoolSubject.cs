/// <summary>
/// Serializable school subjects numbered 0 to 7, with Chemistry first.
/// </summary>
[System.Serializable]
public enum SchoolSubject
{
    Chemistry,
    Biology,
    History,
    Math,
    Spanish,
    English,
    Psychology,
    PoliticalScience
}
