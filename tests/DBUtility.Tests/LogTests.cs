/*
 * Checks that Log.WriteLog appends an entry to log.txt in the application base directory rather
 * than overwriting it. The entry is a separator line followed by five labelled lines, one per
 * argument, in argument order.
 */
using System;
using System.IO;
using DBUtility;
using Xunit;

namespace DBUtility.Tests
{
    public class LogTests
    {
        [Fact]
        public void WriteLog_AppendsEntryToLogTxtBesideTheProgram()
        {
            string sPath = AppDomain.CurrentDomain.BaseDirectory + "log.txt";
            // Seeding a known first line shows that the file was appended to.
            File.WriteAllText(sPath, "before\n");

            new Log().WriteLog("2026-12-13", "10:00", "备份", "/data", "完成");

            string[] lines = File.ReadAllLines(sPath);
            Assert.Equal(new[] { "before", "*****************************", "日期：2026-12-13", "时间：10:00", "操作：备份", "路径：/data", "操作信息：完成" }, lines);
        }
    }
}
