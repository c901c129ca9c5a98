/// <summary>
/// Rule that exposes its required and excluded conditions as values of an enum type.
/// </summary>
public interface IFlaggedConditionRule<TCondition> where TCondition : System.Enum
{
    TCondition RequiredConditions { get; }
    TCondition ExcludedConditions { get; }
}
