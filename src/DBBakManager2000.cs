/*
 * Backs up and restores one SQL Server database through the SQL-DMO library, using the server,
 * database and login given to the constructor. Each public method opens its own SQL-DMO
 * connection, does one operation, and closes that connection in a finally block. Each reports any
 * failure as false instead of throwing. Before a restore, every process using the target database
 * is killed, so that the database can be replaced.
 */
using System;
using System.Windows.Forms;
using System.Data.SqlClient;
using SQLDMO;

namespace DBUtility
{
    public class DBBakManager2000
    {
        private string _serverName;
        private string _dbName;
        private string _userName;
        private string _password;

        public DBBakManager2000(string serverName, string dbName, string userName, string password)
        {
            this._serverName = serverName;
            this._userName = userName;
            this._password = password;
            this._dbName = dbName;
        }

        public bool BackUpDB(string saveFileName)
        {
            SQLDMO.SQLServer sqlServer = new SQLServerClass();
            try
            {
                // The connection is made inside the try, so a failed login also ends in the catch
                // and returns false.
                sqlServer.Connect(_serverName, _userName, _password);
                SQLDMO.Backup backupDB = new BackupClass();
                backupDB.Action = SQLDMO_BACKUP_TYPE.SQLDMOBackup_Database;
                // Initialize = true makes SQL-DMO overwrite any backup sets already in the file,
                // so the file ends up holding only this backup.
                backupDB.Initialize = true;
                backupDB.Database = _dbName;
                backupDB.Files = saveFileName;
                backupDB.SQLBackup(sqlServer);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
            finally
            {
                sqlServer.Close();
            }
        }
        public bool RestoreDB(string fileName)
        {
            SQLDMO.SQLServer sqlServer = new SQLServerClass();
            try
            {
                sqlServer.Connect(_serverName, _userName, _password);                
                // -1 asks for the processes of every login. The result is a grid with 1-based row
                // and column indexes whose column order is not fixed, so the columns are looked up
                // by name below.
                SQLDMO.QueryResults svrRs = sqlServer.EnumProcesses(-1);
                int spiCol = -1, dbCol = -1;
                for (int i = 1; i <= svrRs.Columns; i++)
                {
                    string colName = svrRs.get_ColumnName(i);
                    // Names are compared after trimming and upper-casing, so " spid" and "SpId"
                    // both match. The loop stops as soon as both columns are found.
                    if (colName.ToUpper().Trim() == "SPID")
                    {
                        spiCol = i;
                    }
                    else if (colName.ToUpper().Trim() == "DBNAME")
                    {
                        dbCol = i;
                    }
                    if (spiCol != -1 && dbCol != -1)
                    {
                        break;
                    }
                }

                for (int r = 1; r <= svrRs.Rows; r++)
                {
                    int spId = svrRs.GetColumnLong(r, spiCol);
                    string dbName = svrRs.GetColumnString(r, dbCol);
                    // Process database names are matched without regard to case, so a process on
                    // "SHOP" is killed when _dbName is "shop".
                    if (string.Equals(dbName, _dbName, StringComparison.OrdinalIgnoreCase))
                    {
                        sqlServer.KillProcess(spId);
                    }
                }
                SQLDMO.Restore restoreDB = new RestoreClass();
                restoreDB.Action = SQLDMO_RESTORE_TYPE.SQLDMORestore_Database;
                restoreDB.Files = fileName;
                restoreDB.Database = _dbName;
                // FileNumber 1 restores the first backup set in the file. BackUpDB writes only one
                // set per file.
                restoreDB.FileNumber = 1;
                // This lets the restore overwrite an existing database of the same name instead of
                // failing.
                restoreDB.ReplaceDatabase = true;
                restoreDB.SQLRestore(sqlServer);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
            finally
            {
                sqlServer.Close();
            }
        }
    }
}
