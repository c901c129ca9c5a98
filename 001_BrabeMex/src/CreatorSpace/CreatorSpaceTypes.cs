/*
 * Media container contract with setup and name, path and type getters, plus manipulation modes and
 * stick directions including a neutral state.
 */
namespace CreatorSpace
{
    public interface IMediaContainer
    {
        string GetName();
        string GetPath();
        string GetMediaType();
        void Setup(string path, string name, string type);
    }

    public enum ManipulationMode
    {
        SCALE_AND_PUSH,
        ROTATE
    }

    public enum StickDirection
    {
        UP,
        DOWN,
        LEFT,
        RIGHT,
        NEUTRAL
    }
}
