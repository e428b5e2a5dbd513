/*
 * Holds fixed file names and paths, most of them two folders up from the working directory, and
 * two helpers that shrink a size by a fixed share.
 */
namespace AlriMex
{
    public class Constants
    {
        public const string CONFIG_FILE = "config.xml";
        public const string LicencePath = "../../cfg/xd.lic";
        public const string PathConfig = "../../cfg/";
        public const string PathImageControls = "../../images/skins/Base/system/controls/";
        public const string PathImageCommonIcon = "../../images/common/icon/";
        public const string PathImageUsers = "../../images/common/users/";
        public const string PathImageKeyboard = "../../images/common/keyboard/";
        public const string PathStyleImageIcon = "../../images/skins/Base/system/functions/";
        public const string LanguagePath = "../../cfg/xd.lng";
        public const string IniPath = "../../cfg/xd.ini";
        public const string AppVersion = "2018.08";

        public static string ConfigurationFileUri = "config.xml";

        /// <summary>
        /// Removes 3% and truncates: 1000 gives 970, and 101 gives 97.
        /// </summary>
        public static int scale(int width)
        {
            return (int)(width - width * 0.03);
        }

        /// <summary>
        /// Removes 28% and truncates: 1000 gives 720, and 50 gives 36.
        /// </summary>
        public static int scaleHeight(int height)
        {
            return (int)(height - height * 0.28);
        }
    }
}
