/*
 * Appends a labelled operation record to log.txt in the application's base directory. Each call
 * writes a separator line, then five lines for date, time, operation, path and message. Append
 * mode creates the file if it does not exist.
 */
using System;
using System.IO;

namespace DBUtility
{
    public class Log
    {
        #region 写入日志操作
        public void WriteLog(string date, string time, string operate, string dir, string content)
        {
            // BaseDirectory normally ends with a path separator, which is why "log.txt" is joined
            // on without one.
            string textpath = System.AppDomain.CurrentDomain.BaseDirectory;
            StreamWriter sr = new StreamWriter(textpath+"log.txt", true);          
            sr.WriteLine("*****************************");
            sr.WriteLine("日期："+date);
            sr.WriteLine("时间："+time);
            sr.WriteLine("操作：" + operate);
            sr.WriteLine("路径："+dir);
            sr.WriteLine("操作信息：" + content );            
            sr.Close();
        }
        #endregion
    }
}
