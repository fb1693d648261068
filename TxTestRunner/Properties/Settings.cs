/*
 * Holds the runner's user-scoped settings: recent projects, window location, automatic and full
 * backups, videos and voice, user confirmations, and the SQL Server connection. Everything is read
 * and written through the single Default instance. BackupManager reads the SQL values each time it
 * opens a connection. The defaults are a local server with a trusted connection and every option
 * switched off.
 */
using System.Collections.Specialized;
using System.Configuration;

namespace TxTestRunner.Properties
{
    /// <summary>
    /// The runner's settings, saved per user by Save().
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// One shared instance, wrapped by Synchronized so it can be used from more than one
        /// thread. Changes made through it last only until Save is called.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Every value is written, also the lists changed in place (RecentProjects), which the
        /// settings base does not see as changed.
        /// </summary>
        public override void Save()
        {
            // Assigning each value to itself marks it dirty. That makes base.Save write it even
            // when only the contents of its object changed.
            foreach (SettingsPropertyValue value in PropertyValues)
                value.PropertyValue = value.PropertyValue;
            base.Save();
        }

        /// <summary>
        /// The default is a serialized empty string array, so RecentProjects starts as an empty
        /// collection rather than null. Callers can add to it without checking for null.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("<?xml version=\"1.0\" encoding=\"utf-16\"?><ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" />")]
        public StringCollection RecentProjects { get { return (StringCollection)this["RecentProjects"]; } set { this["RecentProjects"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string RunnerFormInitialLocation { get { return (string)this["RunnerFormInitialLocation"]; } set { this["RunnerFormInitialLocation"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool DBBackup { get { return (bool)this["DBBackup"]; } set { this["DBBackup"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string DBBackupFileName { get { return (string)this["DBBackupFileName"]; } set { this["DBBackupFileName"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool FullBackup { get { return (bool)this["FullBackup"]; } set { this["FullBackup"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool FullBackupOnlyOnce { get { return (bool)this["FullBackupOnlyOnce"]; } set { this["FullBackupOnlyOnce"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool CreateVideos { get { return (bool)this["CreateVideos"]; } set { this["CreateVideos"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool VoiceInVideos { get { return (bool)this["VoiceInVideos"]; } set { this["VoiceInVideos"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string VoiceSelection { get { return (string)this["VoiceSelection"]; } set { this["VoiceSelection"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool DisableUserConfirmations { get { return (bool)this["DisableUserConfirmations"]; } set { this["DisableUserConfirmations"] = value; } }

        [UserScopedSetting, DefaultSettingValue("localhost")]
        public string SQLServerName { get { return (string)this["SQLServerName"]; } set { this["SQLServerName"] = value; } }

        /// <summary>
        /// While this is true, OpenConnection uses Windows authentication and ignores SQLUsername
        /// and SQLPassword.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool SQLUseTrustedConnection { get { return (bool)this["SQLUseTrustedConnection"]; } set { this["SQLUseTrustedConnection"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string SQLUsername { get { return (string)this["SQLUsername"]; } set { this["SQLUsername"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string SQLPassword { get { return (string)this["SQLPassword"]; } set { this["SQLPassword"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool StorePassword { get { return (bool)this["StorePassword"]; } set { this["StorePassword"] = value; } }
    }
}
