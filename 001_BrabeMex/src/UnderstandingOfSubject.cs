/// <summary>
/// Five understanding levels, from Very_Below_Average at 0 up to Very_Advanced at 4.
/// </summary>
public enum UnderstandingOfSubject 
{
    Very_Below_Average,
    Below_Average,
    Average,
    Advanced,
    Very_Advanced
}
