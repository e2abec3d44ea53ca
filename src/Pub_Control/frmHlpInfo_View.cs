/*
 * Lookup dialog with a read-only, whole-row-selecting grid filling the window, a search box above
 * and OK and Cancel buttons below. The caller sets sTitle and fills the grid, then shows the form.
 * Afterwards it reads OKTag to learn whether the user confirmed; within this class only
 * cmdOK_Click sets it.
 */
using System;
using System.Windows.Forms;
using Pub_Class;

namespace Pub_Control
{
    /// <summary>
    /// 选单帮助窗体
    /// </summary>
    public class frmHlpInfo_View : Form
    {
        public string sTitle;
        public string sBill;
        /// <summary>
        /// Starts as cancel, so closing the window any way other than OK reports a cancel.
        /// </summary>
        public ClsPub.Enum_OKTag OKTag = ClsPub.Enum_OKTag.ToolTag_Cancel;
        public TextBox txtFindInfo = new TextBox();
        public DataGridView grdShow = new DataGridView();
        public Button cmdOK = new Button();
        public Button cmdCancel = new Button();

        public frmHlpInfo_View()
        {
            txtFindInfo.Dock = DockStyle.Top;
            grdShow.Dock = DockStyle.Fill;
            grdShow.ReadOnly = true;
            grdShow.AllowUserToAddRows = false;
            grdShow.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            cmdOK.Text = "确定";
            cmdOK.Dock = DockStyle.Bottom;
            cmdOK.Click += new EventHandler(cmdOK_Click);
            cmdCancel.Text = "取消";
            cmdCancel.Dock = DockStyle.Bottom;
            cmdCancel.Click += new EventHandler(cmdCancel_Click);
            // The fill-docked grid is added first, so it is docked last and takes only the space
            // that the search box and the two buttons leave.
            Controls.Add(grdShow);
            Controls.Add(txtFindInfo);
            Controls.Add(cmdOK);
            Controls.Add(cmdCancel);
            // Enter triggers OK and Esc triggers Cancel through these form properties.
            AcceptButton = cmdOK;
            CancelButton = cmdCancel;
            // The title is copied at Load, so sTitle must be set before the form is shown.
            Load += new EventHandler(frmHlpInfo_View_Load);
            // 先建立表格句柄：表格在建立句柄时按数据源重建列，句柄先有，调用者对列的设置才能保留
            IntPtr hGrid = grdShow.Handle;
        }

        private void frmHlpInfo_View_Load(object sender, EventArgs e)
        {
            Text = sTitle;
        }

        private void cmdOK_Click(object sender, EventArgs e)
        {
            OKTag = ClsPub.Enum_OKTag.ToolTag_OK;
            Close();
        }

        private void cmdCancel_Click(object sender, EventArgs e)
        {
            // Leaves OKTag at its cancel default.
            Close();
        }
    }
}
