namespace ZenriVel.Tray.Shows
{
	/// <summary>
	/// Utility extension methods for <see cref="InteractiveGroupType"/> enums.
	/// </summary>
	internal static class InteractiveGroupTypeExtensions
	{
		/// <summary>
		/// Logic to parse <see cref="InteractiveGroupType"/> given a string.
		/// </summary>
		/// <param name="typeName">string containing the InteractiveGroupType</param>
		/// <returns>the InteractiveGroupType described by the string</returns>
		public static InteractiveGroupType ToInteractiveGroupType(this string typeName)
		{
			// Matching is exact and case-sensitive; null, "Jukebox", "soundboard" or any unknown
			// text all yield Jukebox.
			return typeName switch
			{
				"Soundboard" => InteractiveGroupType.Soundboard,
				"Magic Toy" => InteractiveGroupType.MagicToy,
				_ => InteractiveGroupType.Jukebox
			};
		}

		/// <summary>
		/// Get the string representation of the Interactive Group Type.
		/// </summary>
		/// <param name="type">the type to convert</param>
		/// <returns>the string version of the type name.</returns>
		public static string ToInteractiveGroupTypeName(this InteractiveGroupType type)
		{
			// Names round-trip with ToInteractiveGroupType; note "Magic Toy" carries a space that
			// the enum member lacks.
			return type switch
			{
				InteractiveGroupType.Soundboard => "Soundboard",
				InteractiveGroupType.MagicToy => "Magic Toy",
				_ => "Jukebox"
			};
		}

		/// <summary>
		/// Get the <see cref="PlaylistType"/> for an <see cref="InteractiveGroupType"/>
		/// </summary>
		/// <param name="type">The group type</param>
		/// <returns>the playlist type the group is associated with.</returns>
		public static PlaylistType ToPlaylistType(this InteractiveGroupType type)
		{
			// Only MagicToy maps to Animation; Soundboard, Jukebox and any other value play
			// musical playlists.
			return type switch
			{
				InteractiveGroupType.Soundboard => PlaylistType.Musical,
				InteractiveGroupType.MagicToy => PlaylistType.Animation,
				_ => PlaylistType.Musical
			};
		}
	}
}
