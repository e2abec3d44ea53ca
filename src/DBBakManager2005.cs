/*
 * Backs up, restores and creates a SQL Server database through SMO and ADO.NET. The target is
 * always a "sqlexpress" named instance. The constructor stores the server, database and login.
 * Each public method then opens its own connection, does one job and disconnects in finally. Most
 * methods turn failures into a false result. The overloads that take a ProgressBar store it in
 * _pbBar and attach Step to the operation's PercentComplete event, so the bar tracks the backup or
 * restore. Database creation has two paths. CreateDb copies a bundled data file into the server's
 * data folder and attaches it. CreateDbNew creates an empty database and restores a bundled backup
 * over it with the sa login.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.IO;
using Microsoft.SqlServer.Management.Smo;
using Microsoft.SqlServer.Management.Common;

namespace DBUtility
{
    public class DBBakManager2005
    {
        private string _serverName;
        private string _dbName;
        private string _userName;
        private string _password;
        /// <summary>
        /// Holds the bar that Step updates. It is set only by the progress overloads, which must
        /// assign it before attaching Step.
        /// </summary>
        private ProgressBar _pbBar;

        public DBBakManager2005(string serverName, string dbName, string userName, string password)
        {
            // The match ignores case. For example, "PC01" becomes "PC01\sqlexpress", while
            // "PC01\SQLEXPRESS" is kept as given.
            if (serverName.ToLower().IndexOf("sqlexpress") < 0)
            {
                this._serverName = serverName + "\\sqlexpress";
            }
            else
            {
                this._serverName = serverName;
            }
            this._userName = userName;
            this._password = password;
            this._dbName = dbName;
        }

        /// <summary>
        /// 备份数据库(不带进度条)
        /// </summary>
        /// <param name="saveFileName">文件路径</param>
        /// <returns></returns>
        public bool BackUpDB(string saveFileName)
        {
            ServerConnection connect = new ServerConnection(_serverName, _userName, _password);
            // Connect runs outside the try, so a failed connection here throws to the caller
            // instead of returning false.
            connect.Connect();
            Server server = new Server(connect);
            try
            {
                // An existing file is deleted first, so the file holds only this new backup set.
                if (File.Exists(saveFileName))
                {
                    File.Delete(saveFileName);
                }
                Backup bp = new Backup();
                bp.Action = BackupActionType.Database;//备份类型：数据备份
                bp.BackupSetDescription = this._dbName + "完全备份";
                bp.BackupSetName = this._dbName + "备份";
                bp.Database = this._dbName;

                BackupDeviceItem deviceItem = new BackupDeviceItem(saveFileName, DeviceType.File);
                bp.Devices.Add(deviceItem);
                bp.Incremental = false;
                // Truncate lets the server truncate the transaction log as part of this full
                // backup.
                bp.LogTruncation = BackupTruncateLogType.Truncate;
                bp.SqlBackup(server);
                // Removing the device after the backup leaves the Backup object without the file.
                // Each call creates its own Backup object anyway.
                bp.Devices.Remove(deviceItem);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
            finally
            {
                connect.Disconnect();
            }
        }

        /// <summary>
        /// 备份数据库(带进度条)
        /// </summary>
        /// <param name="saveFileName">文件名</param>
        /// <param name="pbBar">进度条名称</param>
        /// <returns></returns>
        public bool BackUpDB(string saveFileName, ProgressBar pbBar)
        {
            this._pbBar = pbBar;
            ServerConnection connect = new ServerConnection(_serverName, _userName, _password);
            try
            {
                // Unlike the overload without a bar, a failed connection here returns false
                // instead of throwing.
                connect.Connect();
            }
            catch (Exception ex)
            {
                return false;
            }
            Server server = new Server(connect);
            
            try
            {
                if (File.Exists(saveFileName))
                {
                    File.Delete(saveFileName);
                }
                Backup bp = new Backup();
                //百分比执行方法
                bp.PercentComplete += new PercentCompleteEventHandler(Step);
                bp.Action = BackupActionType.Database;//备份类型：数据备份
                bp.BackupSetDescription = this._dbName + "完全备份";
                bp.BackupSetName = this._dbName + "备份";
                bp.Database = this._dbName;
                //备份到文件，指定文件路径
                BackupDeviceItem deviceItem = new BackupDeviceItem(saveFileName, DeviceType.File);
                bp.Devices.Add(deviceItem);
                bp.Incremental = false;
                bp.LogTruncation = BackupTruncateLogType.Truncate;                
                bp.SqlBackup(server);

                bp.Devices.Remove(deviceItem);
                
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
            finally
            {
                connect.Disconnect();
            }
        }      

        /// <summary>
        /// 恢复数据库(不带进度条)
        /// </summary>
        /// <param name="fileName">文件路径</param>
        /// <returns></returns>
        public bool RestoreDB(string fileName)
        {
            ServerConnection connect = new ServerConnection(_serverName, _userName, _password);
            // A failed connection throws to the caller. Only failures after connecting reach the
            // catch, which shows a message box.
            connect.Connect();
            Server server = new Server(connect);
            try
            {
                //kill all process
                server.KillAllProcesses(this._dbName);

                Restore restore = new Restore();
                restore.Action = RestoreActionType.Database;
                // ReplaceDatabase overwrites the existing database. NoRecovery = false brings it
                // online right after the restore, so no further log restores can be applied.
                restore.ReplaceDatabase = true;
                restore.NoRecovery = false;
                BackupDeviceItem deviceItem = new BackupDeviceItem(fileName, DeviceType.File);
                restore.Devices.Add(deviceItem);
                restore.Database = this._dbName;
                restore.SqlRestore(server);

                restore.Devices.Remove(deviceItem);
                // Refresh reloads SMO's cached server objects, so later reads of this Server see
                // the restored database.
                server.Refresh();
                return true;
            }
            catch (Exception ex)
            {
                // This overload alone reports its exception to the user before returning false.
                MessageBox.Show(ex.ToString());
                return false;
            }
            finally
            {
                connect.Disconnect();
            }
        }

        /// <summary>
        /// 恢复数据库(带进度条)
        /// </summary>
        /// <param name="fileName">文件路径</param>
        /// <param name="pbBar">进度条名称</param>
        /// <returns></returns>
        public bool RestoreDB(string fileName, ProgressBar pbBar)
        {
            this._pbBar = pbBar;
            ServerConnection connect = new ServerConnection(_serverName, _userName, _password);
            // As in the overload without a bar, Connect is outside the try, so a failed connection
            // throws instead of returning false.
            connect.Connect();
            Server server = new Server(connect);
            try
            {
                //kill all process
                server.KillAllProcesses(this._dbName);

                Restore restore = new Restore();
                //百分比执行方法
                restore.PercentComplete += new PercentCompleteEventHandler(Step);
                restore.Action = RestoreActionType.Database;                
                restore.ReplaceDatabase = true;
                restore.NoRecovery = false;
                BackupDeviceItem deviceItem = new BackupDeviceItem(fileName, DeviceType.File);
                restore.Devices.Add(deviceItem);
                restore.Database = this._dbName;
                restore.SqlRestore(server);
              
                restore.Devices.Remove(deviceItem);
                server.Refresh();
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
            finally
            {
                connect.Disconnect();
            }
        }

        /// <summary>
        /// “图形管理软件 ” 用户创建数据库
        /// </summary>
        /// <returns></returns>
        public bool CreateDbUser()
        {
            ServerConnection connect = new ServerConnection(_serverName, _userName, _password);
            try
            {
                connect.Connect();
                Server server = new Server(connect);
                Database db = server.Databases[_dbName];
                // Makes the constructor's login the owner of the existing database. The true
                // argument asks SMO to override an existing user mapping for that login in the
                // database.
                db.SetOwner(_userName,true);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
            finally
            {
                connect.Disconnect();
            }
        }

        /// <summary>
        /// 创建图形管理  数据库
        /// </summary>
        /// <returns></returns>
        public bool CreateDb()
        {
            try
            {
                //复数据库的文件名
                string dbFileTemplate = "select top 1   filename     from   master.dbo.sysfiles";
                //连接到SQL 
                SqlCommand sqlFilePath = new SqlCommand(dbFileTemplate,
                    new SqlConnection(
                    "server=" + _serverName + ";" +
                    "uid=" + _userName + ";" +
                    "pwd=" + _password + ";" +
                    "database=" + "master"));
                // The query runs against master, and its first returned file name gives the folder
                // the server keeps its data files in.
                sqlFilePath.Connection.Open();

                string dbFileName = Convert.ToString(sqlFilePath.ExecuteScalar());
                sqlFilePath.Connection.Close();
                //复制到的目标目段
                dbFileName = dbFileName.Substring(0, dbFileName.LastIndexOf('\\'));

                string _dbNameSrc = string.Empty;

                //添加文件
                try
                {
                    _dbNameSrc = _dbName;
                    FileInfo myFile = new FileInfo(Application.StartupPath + "\\ccms.mdf");
                    // CopyTo does not overwrite, so it throws if the target file already exists.
                    // The catch below then retries under another name.
                    myFile.CopyTo(dbFileName + "\\" + _dbNameSrc + ".mdf");
                }
                catch (Exception ex)
                {
                    // The fallback name adds year, month, day, hour, minute and second to _dbName,
                    // each without zero padding, and joins them with underscores. If this second
                    // copy also fails, the outer catch returns false.
                    _dbNameSrc = _dbName + "_" + DateTime.Now.Year.ToString() + "_" + DateTime.Now.Month.ToString() + "_" + DateTime.Now.Day.ToString() + "_" + DateTime.Now.Hour.ToString() + "_" + DateTime.Now.Minute.ToString() + "_" + DateTime.Now.Second.ToString();


                    FileInfo myFile = new FileInfo(Application.StartupPath + "\\ccms.mdf");
                    myFile.CopyTo(dbFileName + "\\" + _dbNameSrc + ".mdf");
                }

                //使用SqlConnectionStringBuilder对象的好处：免得我们自己写连接字符串，同时这个对象也会帮您验证语法的正确性
                SqlConnectionStringBuilder connSB = new SqlConnectionStringBuilder();

                //直接创建一个操作已有客户数据库的连接
                connSB.DataSource = _serverName;
                //你可以用User Instance使客户数据库的连接方式变为单用户

                //单用户User Instance=true，多用户（一般用于服务器程序）User Instance=false

                connSB.AttachDBFilename = dbFileName + "\\" + _dbNameSrc + ".mdf";
                connSB.UserID = _userName;
                connSB.Password = _password;
                connSB.UserInstance = false;
                // Opening a connection with AttachDBFilename attaches the copied file under the
                // name in InitialCatalog. The database keeps the name _dbName even when the file
                // was renamed above.
                connSB.InitialCatalog = _dbName;

                //不要忘了open
                try
                {
                    using (SqlConnection conn = new SqlConnection(connSB.ConnectionString))
                    {
                        // The connection is opened only to trigger the attach. A successful open
                        // is taken as the database having been created.
                        conn.Open();
                        conn.Close();
                    }
                }
                catch (Exception ex)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
       
        /// <summary>
        /// SMO's event handler gives EventArgs, which is cast back to PercentCompleteEventArgs to
        /// read the percentage. The bar is shown on each report and hidden again at 100. An
        /// operation that fails before reaching 100 leaves the bar visible.
        /// </summary>
        private void Step(object sender, EventArgs e)
        {            
            this._pbBar.Visible = true;
            PercentCompleteEventArgs ps = (PercentCompleteEventArgs)e;
            this._pbBar.Value = ps.Percent;
            if (ps.Percent == 100)
            {
                this._pbBar.Visible = false;
            }
        }

		/// <summary>
        /// 创建数据库(新)
        /// </summary>
        /// <param name="saPwd"></param>
        /// <returns></returns>
        public bool CreateDbNew(string saPwd)
        {
            ServerConnection connect = new ServerConnection(_serverName, _userName, _password);
            try
            {
                connect.Connect();
                Server server = new Server(connect);
                Database db = new Database(server, _dbName);
                // Creates an empty database under _dbName. The restore below then replaces it,
                // because it sets ReplaceDatabase.
                db.Create();

                // The restore opens its own connection as sa while this one is still open. This
                // connection closes in finally after the restore returns, and the method returns
                // the restore's result.
                return RestoreDBNew(saPwd);
            }
            catch (Exception ex)
            {
                return false;
            }
            finally
            {
                connect.Disconnect();
            }
        }

        public bool RestoreDBNew(string saPwd)
        {
            // The backup restored is always the bundled CCMSDBBAK.BAK in the application folder,
            // not a file chosen by the caller.
            string fileName = Application.StartupPath + "\\CCMSDBBAK.BAK";
            //数据库连接身份
            ServerConnection connect = new ServerConnection(this._serverName, "sa", saPwd);
            connect.Connect();
            Server server = new Server(connect);
            try
            {
                //kill all process
                server.KillAllProcesses(this._dbName);

                Restore restore = new Restore();
                restore.Action = RestoreActionType.Database;
                restore.ReplaceDatabase = true;
                restore.NoRecovery = false;
                BackupDeviceItem deviceItem = new BackupDeviceItem(fileName, DeviceType.File);
                restore.Devices.Add(deviceItem);
                restore.Database = this._dbName;
                restore.SqlRestore(server);

                restore.Devices.Remove(deviceItem);

                server.Refresh();
               
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
            finally
            {
                connect.Disconnect();
            }
        }       

    }
}
