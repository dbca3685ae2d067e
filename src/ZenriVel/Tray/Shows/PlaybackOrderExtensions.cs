/*
 * Converts between the tray's PlaybackOrder and the shared playlist's animation and musical type
 * enums in both directions, so a playlist can be copied to or from the shared model. Unspecified
 * maps to and from SHOW_DEFINED on both sides.
 */
using System;
using ZenriVel.DotNetShared.Shows;
using SharedPlaylist = ZenriVel.DotNetShared.Shows.Playlist;

namespace ZenriVel.Tray.Shows
{
    public static class PlaybackOrderExtensions
    {
        /// <summary>
        /// Concurrent exists only on the animation side. Any value other than the three listed,
        /// including an undeclared numeric value, throws InvalidOperationException.
        /// </summary>
        public static PlaybackOrder ToPlaybackOrder(this SharedPlaylist.ANIMATION_TYPE animationType)
        {
            return animationType switch
            {
                SharedPlaylist.ANIMATION_TYPE.SHOW_DEFINED => PlaybackOrder.Unspecified,
                SharedPlaylist.ANIMATION_TYPE.CONCURRENT => PlaybackOrder.Concurrent,
                SharedPlaylist.ANIMATION_TYPE.SEQUENTIAL => PlaybackOrder.Sequential,
                _ => throw new InvalidOperationException()
            };
        }

        /// <summary>
        /// Shuffle takes the place that Concurrent has for animations. Any value other than the
        /// three listed throws InvalidOperationException.
        /// </summary>
        public static PlaybackOrder ToPlaybackOrder(this SharedPlaylist.MUSICAL_TYPE musicalType)
        {
            return musicalType switch
            {
                SharedPlaylist.MUSICAL_TYPE.SHOW_DEFINED => PlaybackOrder.Unspecified,
                SharedPlaylist.MUSICAL_TYPE.SEQUENTIAL => PlaybackOrder.Sequential,
                SharedPlaylist.MUSICAL_TYPE.SHUFFLE => PlaybackOrder.Shuffle,
                _ => throw new InvalidOperationException()
            };
        }

        /// <summary>
        /// Shuffle has no animation equivalent, so it throws, as does any order not listed.
        /// </summary>
        public static SharedPlaylist.ANIMATION_TYPE ToAnimationType(this PlaybackOrder order)
        {
            return order switch
            {
                PlaybackOrder.Unspecified => SharedPlaylist.ANIMATION_TYPE.SHOW_DEFINED,
                PlaybackOrder.Concurrent => SharedPlaylist.ANIMATION_TYPE.CONCURRENT,
                PlaybackOrder.Sequential => SharedPlaylist.ANIMATION_TYPE.SEQUENTIAL,
                _ => throw new InvalidOperationException()
            };
        }

        /// <summary>
        /// Concurrent has no musical equivalent, so it throws, as does any order not listed.
        /// </summary>
        public static SharedPlaylist.MUSICAL_TYPE ToMusicalType(this PlaybackOrder order)
        {
            return order switch
            {
                PlaybackOrder.Unspecified => SharedPlaylist.MUSICAL_TYPE.SHOW_DEFINED,
                PlaybackOrder.Sequential => SharedPlaylist.MUSICAL_TYPE.SEQUENTIAL,
                PlaybackOrder.Shuffle => SharedPlaylist.MUSICAL_TYPE.SHUFFLE,
                _ => throw new InvalidOperationException()
            };
        }
    }
}
