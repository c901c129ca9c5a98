/*
 * Fills a private builder from the provider on the first BuildSnapshot call and keeps those
 * registrations. Later calls rerun the same resolvers for fresh values without configuring the
 * provider again.
 */
using System;

public sealed class ConditionStateService<TCondition>
    where TCondition : Enum
{
    private readonly ConditionStateBuilder<TCondition> builder = new ConditionStateBuilder<TCondition>();
    private readonly IConditionResolverProvider<TCondition> provider;
    private bool configured;

    public ConditionStateService(IConditionResolverProvider<TCondition> provider)
    {
        this.provider = provider ?? throw new ArgumentNullException(nameof(provider));    
    }

    public ConditionStateSnapshot<TCondition> BuildSnapshot()
    {
        if (!this.configured)
        {
            this.provider.ConfigureConditionResolvers(this.builder);
            this.configured = true;
        }

        return this.builder.BuildSnapshot();
    }
}
