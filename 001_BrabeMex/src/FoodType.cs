/// <summary>
/// Five food kinds numbered 0 to 4, with Avocado first.
/// </summary>
public enum FoodType
{
    Avocado,
    Cookie,
    Fish,
    Ham,
    Bread
}
