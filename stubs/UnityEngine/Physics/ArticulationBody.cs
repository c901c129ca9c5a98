// Stands in for UnityEngine.ArticulationBody: a body of a jointed chain; the parts only reach it through a collision.
namespace UnityEngine
{
    public class ArticulationBody : Behaviour { }
}
