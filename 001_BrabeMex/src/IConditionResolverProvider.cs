/// <summary>
/// Lets an implementer register condition resolvers on a builder for an enum type.
/// </summary>
public interface IConditionResolverProvider<TCondition> where TCondition : System.Enum
{
    void ConfigureConditionResolvers(ConditionStateBuilder<TCondition> builder);
}
