/*
 * Lists the backup sets in a backup file and restores a chosen one on a background thread. The
 * caller sets DatabaseName and then calls LoadList, which fetches BackupListEntry objects from
 * BackupManager and binds them to the grid. The Restore click takes the database name from the
 * text box and the selected row's Position, then starts a thread that calls
 * BackupManager.RestoreDatabase. RestoreStatusCallback runs on the UI thread and moves the
 * progress bar forward. Each BackupListEntry is built from one SqlDataReader row through a map of
 * column names to ordinals, with null columns replaced by defaults.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Threading;

namespace TxTestRunner
{
    public partial class ManageBackupsForm : Form
    {
        protected BackupManager   myBackupManager;

        /// <summary>
        /// Set by LoadList and bound to the grid; the restore worker hands this same list to
        /// RestoreDatabase.
        /// </summary>
        protected List<BackupListEntry>   myCurrentBackupList;
        protected string  myCurrentFilename;
        protected string  myDatabaseName;
        /// <summary>
        /// Kept after the thread starts so a later Restore click can test IsAlive.
        /// </summary>
        protected Thread  myRestoreThread;

        #region Methods

        public ManageBackupsForm ()
        {
            InitializeComponent ();

            myBackupManager = new BackupManager ();
        }

        /// <summary>
        /// Must be set before LoadList, which copies it into the database text box; Restore reads
        /// the name back from that box.
        /// </summary>
        public string DatabaseName
        {
            set { myDatabaseName = value; }
        }

        public void LoadList (string filename)
        {
            myCurrentFilename = filename;
            myBackupFilenameText.Text = filename;
            myDatabaseText.Text = myDatabaseName;
            myCurrentBackupList = myBackupManager.GetBackupListFromFile (filename);
            backupListEntryBindingSource.DataSource = myCurrentBackupList;

            // The guard avoids a -1 row index on an empty list. With 12 entries, firstVisibleRow
            // is 7 and scrolling starts at index 6, so the last rows show. With 4 entries it is 4,
            // index 3, and the last row is at the top. Selecting the last row makes it the default
            // restore target.
            if ( myGrid.Rows.Count > 0 )
            {
                int firstVisibleRow = myCurrentBackupList.Count > 10 ? myCurrentBackupList.Count - 5 : myCurrentBackupList.Count;

                myGrid.FirstDisplayedScrollingRowIndex = firstVisibleRow - 1;

                myGrid.Rows[myGrid.Rows.Count - 1].Selected = true;
            }
        }

        private void myCancelButton_Click ( object sender, EventArgs e )
        {
            this.Close ();
        }

        #endregion

        protected delegate void RSCallback ( string text );

        /// <summary>
        /// Called from the restore thread, so Invoke hands the update to the UI thread and waits
        /// for it. Starting from 0, the bar goes 20, 40, 60, 80 and then 100, because any value
        /// above 75 jumps straight to 100.
        /// </summary>
        protected void RestoreStatusCallback ( string text )
        {
            if ( this.myStatusStrip.InvokeRequired )
            {
                RSCallback d = new RSCallback ( RestoreStatusCallback );
                this.Invoke ( d, new object[] { text } );
            }
            else
            {
                myProgressStatusText.Text = text;

                if ( myProgressBar.Value > 75 )
                    myProgressBar.Value = 100;
                else
                    myProgressBar.Increment ( 20 );
            }
        }

        /// <summary>
        /// par is the boxed Position given to Thread.Start. Exceptions are caught here, because an
        /// unhandled exception on a worker thread ends the process.
        /// </summary>
        protected void RestoreThreadWorker ( object par )
        {
            int position = (int) par;

            try
            {
                myBackupManager.RestoreDatabase ( myDatabaseName, myCurrentFilename, myCurrentBackupList, position, RestoreStatusCallback );
            }
            catch ( Exception exc )
            {
                MessageBox.Show ( exc.ToString () );
            }
        }

        private void myRestoreButton_Click ( object sender, EventArgs e )
        {
            try
            {
                // A restore still running ignores another click.
                if ( this.myGrid.SelectedRows.Count > 0 && ( myRestoreThread == null || !myRestoreThread.IsAlive ) )
                {
                    myDatabaseName = myDatabaseText.Text;

                    // The grid is bound to the list through the binding source, so the row's bound
                    // item is the BackupListEntry itself.
                    BackupListEntry  selectedBackup = (BackupListEntry) myGrid.SelectedRows[0].DataBoundItem;

                    // Reset before the thread starts so the callback's increments count up from
                    // zero.
                    myProgressBar.Value = 0;

                    myRestoreThread = new Thread ( new ParameterizedThreadStart ( RestoreThreadWorker ) );
                    // Passes the entry's Position, not the grid row index.
                    myRestoreThread.Start ( selectedBackup.Position );
                }
            }
            catch ( Exception exc )
            {
                MessageBox.Show ( exc.ToString () );
            }
        }

        private void myBackupButton_Click ( object sender, EventArgs e )
        {

        }
    }

    //
    //    Represents an entry in the backup list (FILE=x for backup with TO DISK=y)
    //
    public class BackupListEntry
    {
        protected string  myBackupName;
        protected string  myBackupDescription;
        protected int     myBackupTypeByte;      // 1=databasefull, 5=databasediff
        protected decimal myFirstLSN;
        protected decimal myDatabaseBackupLSN;
        protected decimal myDifferentialBaseLSN;
        protected int     myPositionFile;
        protected Guid    myDifferentialBaseGUID;

        // all types:
        public int      Position        { get { return myPositionFile; } }
        public string   BackupName      { get { return myBackupName; } }
        public string   BackupDescription   { get { return myBackupDescription; } }
        /// <summary>
        /// Codes 1 and 5 get names; any other code is shown as its number, for example 2 becomes
        /// "2".
        /// </summary>
        public string   BackupType      { get { switch ( myBackupTypeByte )
                                                    {
                                                        case 1:   return "Database";
                                                        case 5:   return "Diff";
                                                    }
                                                    return myBackupTypeByte.ToString ();
                                                }
                        }
        public string   FirstLSN        { get { return myFirstLSN.ToString (); } }
        public string   DatabaseBackupLSN       { get { return myDatabaseBackupLSN.ToString (); } }
        public string   DifferentialBaseLSN       { get { return myDifferentialBaseLSN.ToString (); } }
        public string   DifferentialBaseGUID       { get { return myDifferentialBaseGUID.ToString (); } }

        #region Constructor

        /// <summary>
        /// Each helper looks up the column ordinal by name, so a name missing from fieldMap throws
        /// KeyNotFoundException. A null value becomes "", 0 or Guid.Empty.
        /// </summary>
        protected string GetStringValue ( SqlDataReader rdr, Dictionary<string, int> fieldMap, string fieldName )
        {
            return rdr.IsDBNull ( fieldMap[fieldName] ) ? "" : rdr.GetString ( fieldMap[fieldName] );
        }

        protected decimal GetDecimalValue ( SqlDataReader rdr, Dictionary<string, int> fieldMap, string fieldName )
        {
            return rdr.IsDBNull ( fieldMap[fieldName] ) ? 0 : rdr.GetDecimal ( fieldMap[fieldName] );
        }

        protected int GetIntValue ( SqlDataReader rdr, Dictionary<string, int> fieldMap, string fieldName )
        {
            // GetInt16 needs a smallint column, so Position must be smallint in the result set.
            return rdr.IsDBNull ( fieldMap[fieldName] ) ? 0 : rdr.GetInt16 ( fieldMap[fieldName] );
        }

        protected int GetIntByteValue ( SqlDataReader rdr, Dictionary<string, int> fieldMap, string fieldName )
        {
            // BackupType is a smallint column of RESTORE HEADERONLY.
            return rdr.IsDBNull ( fieldMap[fieldName] ) ? 0 : rdr.GetInt16 ( fieldMap[fieldName] );
        }

        protected Guid GetGuidValue ( SqlDataReader rdr, Dictionary<string, int> fieldMap, string fieldName )
        {
            return rdr.IsDBNull ( fieldMap[fieldName] ) ? Guid.Empty : rdr.GetGuid ( fieldMap[fieldName] );
        }

        /// <summary>
        /// rdr must already be on a row; fieldMap maps result column names to their ordinals.
        /// </summary>
        public BackupListEntry ( SqlDataReader rdr, Dictionary<string, int>  fieldMap )
        {
            myBackupName = GetStringValue ( rdr, fieldMap, "BackupName" );
            myBackupDescription = GetStringValue ( rdr, fieldMap, "BackupDescription" );
            myBackupTypeByte = GetIntByteValue ( rdr, fieldMap, "BackupType" );
            myFirstLSN = GetDecimalValue ( rdr, fieldMap, "FirstLSN" );
            myDatabaseBackupLSN = GetDecimalValue ( rdr, fieldMap, "DatabaseBackupLSN" );
            myDifferentialBaseLSN = GetDecimalValue ( rdr, fieldMap, "DifferentialBaseLSN" );
            myDifferentialBaseGUID = GetGuidValue ( rdr, fieldMap, "DifferentialBaseGUID" );
            myPositionFile = GetIntValue ( rdr, fieldMap, "Position" );
        }

        /// <summary>
        /// Leaves every field at its default: null strings, zero numbers and Guid.Empty.
        /// </summary>
        public BackupListEntry ()
        {
        }

        #endregion
    }
}
