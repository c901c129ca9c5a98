/*
 * Animal attributes: one breed enum per species, sex, and dog or cat species.
 */
namespace BrabeMex.CYSAVO.VetTech
{
    public enum CatBreed
    {
        DomesticShorthair
    }

    public enum DogBreed
    {
        Pug
    }

    public enum Sex
    {
        Male,
        Female
    }

    public enum Species
    {
        Dog,
        Cat
    }
}
