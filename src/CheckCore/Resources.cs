namespace CheckCore
{
    /// <summary>
    /// Texts of the pre-show checks.
    /// </summary>
    internal static class Resources
    {
        public const string CIDT_ID_SEPARATOR = "|";
        public const string CID_LOR_CheckCustomFileVersion = "Check file version: ";
        public const string RES_CANT_FIND_FILE = "Cannot find file.";
        public const string RES_WRONG_FILE_VERSION = "Wrong file version.";
        public const string RDIS_CURRENT_FILE = "Current file: ";
        public const string RDIS_EXPECTED_FILE_VER = "Expected file version: ";
        public const string RDIS_CURRENT_FILE_VER = "Current file version: ";
    }

    /// <summary>
    /// Message numbers of the file checks, matching Verifier's MSG_NUM constants.
    /// </summary>
    internal enum VRESULT
    {
        RES_APP_PATH_NOT_FOUND = 5,
        RES_CUSTOM_FILE_NOT_FOUND = 7,
        RES_CUSTOM_FILE_WRONG_VERSION = 16
    }
}
