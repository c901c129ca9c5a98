/*
 * Special object tags numbered implicitly from 0; removing any entry, even DEPRECATED_TAG_2,
 * renumbers all later ones.
 */
namespace BrabeMex.Misc.Tags
{
    public enum SpecialTags
    {
        STATIC,
        TELEPORTAL,
        PROVIDER,
        STATION,
        ADDITIVE,
        DEPRECATED_TAG_2,
        ACTIVATABLE,
        NO_THROW,
        CAN_TRASH,
        CRAFT_ON_ACTIVATE,
        POUR_FILL_CONTAINER,
        FEEDBACK,
        Player
    }
}
