/*
 * Lists and restores SQL Server backup sets from one backup file. GetBackupListFromFile reads the
 * file's header into one entry per set. RestoreDatabase then takes that same list and a set
 * position, picks the needed full backup when the set is differential, and runs the RESTORE
 * statements in order. Each call opens its own connection to master with the credentials from
 * Settings. Progress is reported as text through a callback.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using TxTestRunner.Properties;

namespace TxTestRunner
{
    /// <summary>
    /// Reads the backup sets of an automatic-backup file and restores one of them, on the SQL
    /// Server named in the runner's settings.
    /// </summary>
    public class BackupManager
    {
        /// <summary>
        /// RestoreDatabase calls this before connecting, before each RESTORE statement and once
        /// more after the last one succeeds.
        /// </summary>
        public delegate void StatusCallback(string text);

        /// <summary>
        /// RESTORE HEADERONLY returns one row per backup set in the file. A file with no sets gives
        /// an empty list, and connection or read errors throw to the caller.
        /// </summary>
        public List<BackupListEntry> GetBackupListFromFile(string filename)
        {
            var list = new List<BackupListEntry>();
            using (SqlConnection connection = OpenConnection())
            using (var command = new SqlCommand("RESTORE HEADERONLY FROM DISK = @file", connection))
            {
                command.Parameters.AddWithValue("@file", filename);
                using (SqlDataReader rdr = command.ExecuteReader())
                {
                    // Maps each column name to its ordinal. The map is handed with the reader to
                    // every entry, so entries can find columns by name whatever their order. If a
                    // name appears twice, the later column wins.
                    var fieldMap = new Dictionary<string, int>();
                    for (int i = 0; i < rdr.FieldCount; i++)
                        fieldMap[rdr.GetName(i)] = i;
                    while (rdr.Read())
                        list.Add(new BackupListEntry(rdr, fieldMap));
                }
            }
            return list;
        }

        /// <summary>
        /// A differential backup is restored on top of the full backup it is based on: the last
        /// full backup before it in the file whose FirstLSN is not past its DifferentialBaseLSN.
        /// </summary>
        public void RestoreDatabase(string databaseName, string filename, List<BackupListEntry> list, int position, StatusCallback statusCallback)
        {
            // Throws InvalidOperationException when the list has no set with this position.
            BackupListEntry backup = list.First(entry => entry.Position == position);
            statusCallback("Connecting to " + Settings.Default.SQLServerName);
            using (SqlConnection connection = OpenConnection())
            {
                if (backup.BackupType == "Diff")
                {
                    // The LSNs are compared as decimals rather than strings, because string order
                    // is wrong for numbers: "9" sorts after "10".
                    decimal baseLSN = decimal.Parse(backup.DifferentialBaseLSN);
                    // Example: sets 1 (Database, FirstLSN 100), 3 (Database, FirstLSN 500) and 4
                    // (Diff, base 500). Both full sets qualify for 4, and Last picks set 3. If
                    // none qualifies, Last throws before anything is restored.
                    BackupListEntry fullBackup = list.Last(entry => entry.BackupType == "Database" && entry.Position < position && decimal.Parse(entry.FirstLSN) <= baseLSN);
                    statusCallback("Restoring full backup " + fullBackup.Position);
                    // NORECOVERY leaves the database in the restoring state so the differential
                    // can be applied next, and REPLACE overwrites an existing database of that
                    // name. The order matters: the differential needs this full restore first.
                    Restore(connection, databaseName, filename, fullBackup.Position, "NORECOVERY, REPLACE");
                    statusCallback("Restoring differential backup " + position);
                    Restore(connection, databaseName, filename, position, "RECOVERY");
                }
                else
                {
                    statusCallback("Restoring backup " + position);
                    // Every type other than "Diff" is restored alone, replacing the database and
                    // bringing it online.
                    Restore(connection, databaseName, filename, position, "RECOVERY, REPLACE");
                }
            }
            statusCallback("Restore of " + databaseName + " finished");
        }

        protected void Restore(SqlConnection connection, string databaseName, string filename, int position, string options)
        {
            // WITH options cannot be passed as parameters, so they are joined into the SQL text.
            // RestoreDatabase passes only fixed strings here, while the name, file and position go
            // in as parameters.
            using (var command = new SqlCommand("RESTORE DATABASE @database FROM DISK = @file WITH FILE = @position, " + options, connection))
            {
                // Zero disables the command timeout, so a long restore is not cut off partway.
                command.CommandTimeout = 0;
                command.Parameters.AddWithValue("@database", databaseName);
                command.Parameters.AddWithValue("@file", filename);
                command.Parameters.AddWithValue("@position", position);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Connects to master so the connection itself does not hold the database being restored.
        /// The connection is returned already open, and the caller owns and disposes it; if Open
        /// fails, it throws.
        /// </summary>
        protected SqlConnection OpenConnection()
        {
            var builder = new SqlConnectionStringBuilder();
            builder.DataSource = Settings.Default.SQLServerName;
            builder.InitialCatalog = "master";
            builder.IntegratedSecurity = Settings.Default.SQLUseTrustedConnection;
            if (!builder.IntegratedSecurity)
            {
                builder.UserID = Settings.Default.SQLUsername;
                builder.Password = Settings.Default.SQLPassword;
            }
            var connection = new SqlConnection(builder.ConnectionString);
            connection.Open();
            return connection;
        }
    }
}
