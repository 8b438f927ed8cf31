/*
 * Defines constant defaults for channel and radio connection settings, and the dialog interfaces
 * that pass those settings in and out. Each dialog reports its outcome through the DialogResult
 * from ShowDlg. Channel dialogs pass settings as a string array, while radio dialogs pass
 * NodeContactInfo and a radio name.
 */
namespace PelteFen
{
    /// <summary>
    /// This file contains all interface definitions and default settings for OPCConfigure.
    /// </summary>


    #region Default Settings
    public struct DefaultChannelSettings
    {
        public const bool LOG_DATA = false;
        public const string LOG_FILE = "";
        public const string SNMP_VERSION = "Version1";
        public const string COM_NAME = "COM1";
        public const string BAUD_RATE = "115200";
        public const int PARITY_INDEX = 0;
        public const string DATA_BITS = "8";
        public const int STOP_BITS_INDEX = 1;
        public const int HANDSHAKING_INDEX = 0;
        public const string TIMEOUT = "2000";
    }

    public struct DefaultRadioSettings
    {
        public const int DEFAULT_FHE_PORT = 4000;
        /// <summary>
        /// Port 161 is the standard SNMP agent port.
        /// </summary>
        public const int DEFAULT_IH_PORT = 161;
        public const int DEFAULT_IFHE_PORT = 161;
        public const string DEFAULT_COMMUNITY = "public";
    }
    #endregion

    #region Interface Definitions
    interface IConnectionSettingsDlg
    {
        string[] GetSettings();
        System.Windows.Forms.DialogResult ShowDlg();
    }

    interface IPropertiesDlg : IConnectionSettingsDlg
    {
        /// <summary>
        /// Counterpart of GetSettings, so a stored string array can be loaded into the dialog
        /// before ShowDlg.
        /// </summary>
        void SetSettings(string[] settings);

        string ChannelName { get; set; }
    }

    interface IRadioSettingsDlg
    {
        System.Windows.Forms.DialogResult ShowDlg();

        ConfigurationIO.NodeContactInfo ContactInfo { get; }
        string RadioName { get; }
    }

    /// <summary>
    /// Unlike IRadioSettingsDlg, contact info and radio name can also be set here, and the channel
    /// name can only be set.
    /// </summary>
    interface IRadioPropertiesDlg
    {
        System.Windows.Forms.DialogResult ShowDlg();

        ConfigurationIO.NodeContactInfo ContactInfo { get; set; }
        string ChannelName { set; }
        string RadioName { get; set; }
    }
    #endregion


}
