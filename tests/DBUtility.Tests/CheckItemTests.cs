/*
 * Exercises the check-item record class and its helper against the database. Each test starts from
 * an emptied Xt_CheckItem table and inserts rows through AddItem. It then checks adding, lookup by
 * ID or by number, modifying, deleting and duplicate-number detection. RefreshView waits until its
 * picker dialog closes, so the RefreshView tests drive that dialog from a WinForms timer. The
 * timer finds the visible dialog and acts on it, and the test then checks what the helper's fields
 * hold.
 */
using System.Windows.Forms;
using Pub_Control;
using Xunit;

namespace DBUtility.Tests
{
    public class CheckItemTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this delete runs before every test. Db.Run
        /// also calls Login, which sets the connection settings that the classes under test read.
        /// </summary>
        public CheckItemTests()
        {
            Db.Run("delete from Xt_CheckItem");
        }

        /// <summary>
        /// Inserts one item, then reads it back by number to learn the ID the database assigned. If
        /// either step returns false, the calling test fails. This relies on each number being
        /// unique in the emptied table.
        /// </summary>
        private static long AddItem(string sNumber, string sName, bool bStop = false)
        {
            ClsXt_CheckItem oItem = new ClsXt_CheckItem();
            oItem.HNumber = sNumber;
            oItem.HName = sName;
            oItem.HStopflag = bStop;
            oItem.HRemark = "";
            Assert.True(oItem.AddNew());
            ClsXt_CheckItemHlp oHlp = new ClsXt_CheckItemHlp();
            Assert.True(oHlp.GetInfoByNumber(sNumber));
            return oHlp.HItemID;
        }

        // job 21
        [Fact]
        public void CheckItem_AddModifyDelete_AndHavSameNumber()
        {
            long lngID = AddItem("A01", "主管审批");
            ClsXt_CheckItem oItem = new ClsXt_CheckItem();
            ClsXt_CheckItemHlp oHlp = new ClsXt_CheckItemHlp();

            // With the only row at lngID, asking from lngID + 1 finds "A01" on another row, giving
            // true. Asking from lngID itself excludes that row, giving false.
            Assert.True(oItem.HavSameNumber(lngID + 1, "A01"));
            Assert.False(oItem.HavSameNumber(lngID, "A01"));

            oItem.HNumber = "A02";
            oItem.HName = "经理审批";
            oItem.HStopflag = true;
            oItem.HRemark = "改";
            // ModifyByID writes the four fields set just above onto row lngID, and the helper's
            // reread confirms them.
            Assert.True(oItem.ModifyByID(lngID));
            Assert.True(oHlp.GetInfoByID(lngID));
            Assert.Equal("A02", oHlp.HNumber);
            Assert.Equal("经理审批", oHlp.HName);
            Assert.True(oHlp.HStopflag);

            Assert.True(oItem.DeleteByID(lngID));
            // Once the row is deleted, the lookup reports false.
            Assert.False(oHlp.GetInfoByID(lngID));
        }

        // job 22
        [Fact]
        public void GetInfoByIDAndByNumber_ReadTheItem()
        {
            long lngID = AddItem("B01", "财务审批", true);
            ClsXt_CheckItemHlp oHlp = new ClsXt_CheckItemHlp();

            Assert.True(oHlp.GetInfoByID(lngID));
            Assert.Equal("B01", oHlp.HNumber);
            Assert.True(oHlp.HStopflag);
            Assert.True(oHlp.GetInfoByNumber("B01"));
            Assert.Equal(lngID, oHlp.HItemID);
            Assert.Equal("财务审批", oHlp.HName);
            // An unknown number or ID also gives false.
            Assert.False(oHlp.GetInfoByNumber("B09"));
            Assert.False(oHlp.GetInfoByID(lngID + 100));
        }

        /// <summary>
        /// Runs RefreshView while a timer acts on the dialog it opens: press(form) gets the open
        /// dialog once it shows.
        /// </summary>
        private static bool RefreshWith(ClsXt_CheckItemHlp oHlp, System.Action<frmHlpInfo_View> press)
        {
            // A WinForms timer ticks on the UI thread, so its ticks can still run while
            // RefreshView is waiting on the dialog.
            Timer oTimer = new Timer();
            oTimer.Interval = 100;
            oTimer.Tick += delegate
            {
                foreach (Form oForm in Application.OpenForms)
                {
                    frmHlpInfo_View oView = oForm as frmHlpInfo_View;
                    if (oView != null && oView.Visible)
                    {
                        // Stopping before press keeps a later tick from acting on the same dialog
                        // again.
                        oTimer.Stop();
                        press(oView);
                        return;
                    }
                }
            };
            oTimer.Start();
            try
            {
                // The finally block stops the timer even when no dialog ever appears, as with an
                // empty table, so it cannot fire during a later test.
                return oHlp.RefreshView("");
            }
            finally
            {
                oTimer.Stop();
                oTimer.Dispose();
            }
        }

        // job 23
        [Fact]
        public void RefreshView_OKOnTheSecondRow_FillsTheItem()
        {
            // The rows are inserted out of number order. Row index 1 turning out to be C02 shows
            // the dialog lists them sorted by number: C01, C02, C03.
            long lngID = AddItem("C02", "二号");
            AddItem("C03", "三号");
            AddItem("C01", "一号");
            ClsXt_CheckItemHlp oHlp = new ClsXt_CheckItemHlp();
            string sCaption = null;
            bool bIDVisible = true;

            bool bPicked = RefreshWith(oHlp, delegate (frmHlpInfo_View oView)
            {
                sCaption = oView.Text;
                // The caption and the hidden first column are recorded here and asserted after the
                // dialog closes.
                bIDVisible = oView.grdShow.Columns[0].Visible;
                // Making a cell in row 1 current picks the second row, and OK then copies that row
                // into the helper.
                oView.grdShow.CurrentCell = oView.grdShow.Rows[1].Cells[1];
                oView.cmdOK.PerformClick();
            });

            Assert.True(bPicked);
            Assert.Equal("审批项目设置", sCaption);
            Assert.False(bIDVisible);
            Assert.Equal(lngID, oHlp.HItemID);
            Assert.Equal("C02", oHlp.HNumber);
            Assert.Equal("二号", oHlp.HName);
        }

        [Fact]
        public void RefreshView_CancelOrNoItems_ReturnFalseAndLeaveTheFields()
        {
            ClsXt_CheckItemHlp oHlp = new ClsXt_CheckItemHlp();
            oHlp.HNumber = "keep";
            bool bShown = false;

            // With the table empty, RefreshView returns false without showing the dialog, so press
            // never runs.
            Assert.False(RefreshWith(oHlp, delegate (frmHlpInfo_View oView) { bShown = true; oView.cmdCancel.PerformClick(); }));
            Assert.False(bShown);

            AddItem("D01", "一号");
            // With one row present the dialog shows, but cancelling returns false and leaves
            // HNumber as it was.
            Assert.False(RefreshWith(oHlp, delegate (frmHlpInfo_View oView) { bShown = true; oView.cmdCancel.PerformClick(); }));
            Assert.True(bShown);
            Assert.Equal("keep", oHlp.HNumber);
        }
    }
}
