/*
 * Gathers shared string constants in one place: keys such as MessageUpdated, DownloadMessage and
 * DownloadStart, the text for when no message is available yet, the Status, Message and Error
 * titles, the Reload, Next and Reset button labels, and the N/A and unknown fallbacks.
 */
using SettingsLib;

namespace CynoLia
{
    public static class Constants
    {
        public const string UPDATE_MESSAGE = "MessageUpdated";
        public const string DOWNLOAD_MESSAGE = "DownloadMessage";
        public const string MESSAGE_RECEIVED = "MessageReceived";

        public const string DOWNLOAD_COMPLETE = "DownloadComplete";
        public const string DOWNLOAD_START = "DownloadStart";

        public const string _NO_MESSAGE = "No message available yet.";

        public const string MESSAGE_TITLE_STATUS = "Status";
        public const string MESSAGE_TITLE_MESSAGES = "Message";
        public const string MESSAGE_TITLE_ERROR = "Error";

        public const string RELOAD_BUTTON_TEXT = "Reload";
        public const string NEXT_BUTTON_TEXT = "Next";
        public const string RESET_BUTTON_TEXT = "Reset";

        public const string NOT_AVAILABLE = "N/A";

        public const string UNKNOWN = "unknown";
    }
}
