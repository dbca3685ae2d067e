/*
 * Lists check identifiers as an enum whose members take consecutive integer values from 0 in
 * declaration order, grouped by area with blank lines.
 */
namespace ZenriVel.Tray.Shows
{
    public enum CheckIdPrefix
    {
        CIDP_POST_INSTALL,

        CIDP_APP_PATH_REG_ENTRY,
        CIDP_APP_PATH_EXISTS,
        CIDP_APP_PATH_MATCHES,
        CIDP_APP_FILE_EXISTS,
        CIDP_LICENSE,
        CIDP_WMP,

        CIDP_USER_DATA_PATH_REG_ENTRY,
        CIDP_USER_DATA_PATH_EXISTS,

        CIDP_NON_MEDIA_PATH_REG_ENTRY,
        CIDP_NON_MEDIA_PATH_EXISTS,

        CIDP_MEDIA_PATH_REG_ENTRY,
        CIDP_MEDIA_PATH_EXISTS,


        CIDP_WEEKLY_SCHEDULE_FILE_EXISTS,
        CIDP_YEARLY_SCHEDULE_FILE_EXISTS,
        CIDP_CALENDAR_SCHEDULE_UNSUPPORTED,

        CIDP_SHOW_IS_SCHEDULED,
        CIDP_SHOW_FILE_EXISTS,
        CIDP_LOAD_SHOW_FILE,


        CIDP_SEQUENCE_FILE_EXISTS,
        CIDP_SEQUENCE_LOADS,
        CIDP_SHOW_HAS_SEQUENCE,
        CIDP_MEDIA_FILE_EXISTS,
        CIDP_SEQUENCE_CHANNEL_CONFLICTS,

        CIDP_CHANNELS_HAVE_EVENTS,
        CIDP_SEQUENCE_HAS_EVENTS,

        CIDP_CHANNELS_HAVE_SETTINGS,
        CIDP_USED_NETWORKS_DEFINED,

        CIDP_CHANNEL_LENGTH_CONFLICTS,

        CIDP_SEQUENCE_IS_NONMUSICAL,



        CIDP_SHELL_COMMAND_MAP_EXISTS,
        CIDP_SHELL_COMMAND_SET,

        CIDP_INTERSEQUENCE_CONFLICTS,


        CIDP_OLD_MCP,

        CIDP_NO_UNSUPPORTED_BLOBBERS,
        CIDP_USE_COMPRESSED_SEQUENCES_DISABLED,
        /// <summary>
        /// The explicit 36 equals the position this member already has (POST_INSTALL is 0,
        /// USE_COMPRESSED_SEQUENCES_DISABLED is 35), and the two trigger members after it continue
        /// at 37 and 38. Inserting a member above this one would make
        /// USE_COMPRESSED_SEQUENCES_DISABLED 36 as well, a duplicate value.
        /// </summary>
        CIDP_SHOW_PLAYER_MEMORY_RESTARTS_DISABLED= 36,

        CIDP_TRIGGER_DEFINED_NETWORK,

        CIDP_TRIGGER_NON_ENHANCED_NETWORK,
    }
}
