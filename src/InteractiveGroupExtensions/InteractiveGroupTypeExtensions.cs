/*
 * Extension helpers on the interactive group type: converting between a type and its type name,
 * and choosing the playlist kind and localized title for each type.
 */
using ZenriVel.Tray.Shows;
using ZenriVel.UI.Properties;

namespace InteractiveGroupExtensions
{
    internal static class InteractiveGroupTypeExtensions
    {
        public static InteractiveGroupType ParseGroupType(this string typeName)
            => typeName.ToInteractiveGroupType();

        public static string ToTypeName(this InteractiveGroupType type)
            => type.ToInteractiveGroupTypeName();

        /// <summary>
        /// Only MagicToy maps to Animation; Soundboard, Jukebox and any other value fall through to
        /// Musical.
        /// </summary>
        public static PlaylistType GetPlaylistType(this InteractiveGroupType type)
            => type switch
            {
                InteractiveGroupType.Soundboard => PlaylistType.Musical,
                InteractiveGroupType.MagicToy => PlaylistType.Animation,
                _ => PlaylistType.Musical
            };

        /// <summary>
        /// Any type other than Soundboard or MagicToy, Jukebox included, gets the jukebox title
        /// resource.
        /// </summary>
        public static string GetTitle(this InteractiveGroupType type)
            => type switch
            {
                InteractiveGroupType.Soundboard => Resources.InteractiveGroupSoundboardTitle,
                InteractiveGroupType.MagicToy => Resources.InteractiveGroupMagicToyTitle,
                _ => Resources.InteractiveGroupJukeboxTitle
            };
    }
}
