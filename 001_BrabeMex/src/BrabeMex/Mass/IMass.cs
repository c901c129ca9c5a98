/*
 * Single-method contract reporting a mass as a float.
 */
namespace BrabeMex.Mass
{
    public interface IMass
    {
        float GetMass();
    }
}
