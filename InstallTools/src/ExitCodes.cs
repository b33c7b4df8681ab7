/*
 * Process exit codes used by the verbs; EXIT_TRUE and EXIT_OK are both 0, so a caller cannot tell
 * them apart.
 */
namespace InstallTools {
    class ExitCodes
    {
        public static readonly int EXIT_TRUE = 0;
        public static readonly int EXIT_OK = 0;
        public static readonly int EXIT_ERROR = 1;
        public static readonly int EXIT_COMMAND_LINE_PARSING_ERROR = 2;
        public static readonly int EXIT_FALSE = 3;
    }
}
