/*
 * Declares user-scoped window, thumbnail and timing settings, which have setters, and
 * application-scoped help-file and product lists, which are read-only. Each has a default parsed
 * from text when nothing is stored. Default returns one synchronized instance shared by all
 * callers.
 */
using System.Collections.Specialized;
using System.Configuration;
using System.Drawing;
using System.Windows.Forms;

namespace ObleNex.IQPhoenix.Properties
{
    /// <summary>
    /// The program's user settings, kept between runs by the settings provider.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that reads and writes from several threads are
        /// serialized.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// The default text "Normal" is converted to FormWindowState.Normal.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("Normal")]
        public FormWindowState WindowState
        {
            get { return (FormWindowState)this["WindowState"]; }
            set { this["WindowState"] = value; }
        }

        /// <summary>
        /// The default "1000, 700" is converted to a Size 1000 wide and 700 high.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("1000, 700")]
        public Size WindowSize
        {
            get { return (Size)this["WindowSize"]; }
            set { this["WindowSize"] = value; }
        }

        /// <summary>
        /// Like the other numeric settings, this is not range-checked, so zero or a negative value
        /// is stored as given.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("10")]
        public int ThumbnailIntervalSec
        {
            get { return (int)this["ThumbnailIntervalSec"]; }
            set { this["ThumbnailIntervalSec"] = value; }
        }

        /// <summary>
        /// Application-scoped, so it has no setter; its value comes from the application's
        /// configuration or this default.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("IQmanagerHelp.html")]
        public string HelpFileName
        {
            get { return (string)this["HelpFileName"]; }
        }

        /// <summary>
        /// Platform ids, in hex, of the cameras that are set up through the device library.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  <string>801</string>\r\n  <string>802</string>\r\n</ArrayOfString>")]
        public StringCollection GsauceProducts
        {
            // The default is an XML-serialized string array of two entries, read as a
            // StringCollection; the entries are hex text and are not parsed here.
            get { return (StringCollection)this["GsauceProducts"]; }
        }

        /// <summary>
        /// Upper-case product names shown with the dome icon.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  <string>IQ712</string>\r\n  <string>IQ812</string>\r\n</ArrayOfString>")]
        public StringCollection DomeModels
        {
            // Like GsauceProducts, the default is an XML-serialized array of two strings.
            get { return (StringCollection)this["DomeModels"]; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("180")]
        public int RediscoverTimeoutSec
        {
            get { return (int)this["RediscoverTimeoutSec"]; }
            set { this["RediscoverTimeoutSec"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("10")]
        public int WaitSecAfterFoundCam
        {
            get { return (int)this["WaitSecAfterFoundCam"]; }
            set { this["WaitSecAfterFoundCam"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("60")]
        public int ReloadWaitSec
        {
            get { return (int)this["ReloadWaitSec"]; }
            set { this["ReloadWaitSec"] = value; }
        }
    }
}
