/// <summary>
/// Four cosmic fates declared on one line, with Stable as the zero value.
/// </summary>
public enum CosmicFate { Stable, BigCrunch, HeatDeath, BigRip }
