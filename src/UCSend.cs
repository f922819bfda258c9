/*
 * Lets the user look up compose batches in the local database and send the checked ones to a
 * chosen receiving company. On load the control picks a connection string from the ProductionName
 * setting and fills the receiver list from the ISMPServiceService web service. The query button
 * fills the list view with rows from ClsiQS.SearchComposeBatchList. The send button turns the
 * checked rows and the receiver's Id into one XML message via ClsiQS.OutputXMLString, then
 * delivers it by web service or through IrDexProxy depending on SystemInfo.SendType. Both delivery
 * helpers return an empty string for success or a reason for failure, which btnSend_Click shows to
 * the user.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using iQSAsst.QueryService;

namespace iQSAsst
{
    /// <summary>
    /// 查询本地 iQS/iEQM 数据库中的组批，把选中的组批发送给货代公司。
    /// </summary>
    public class UCSend : System.Windows.Forms.UserControl
    {
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox tbxComposeBatchID;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.DateTimePicker dtpBegin;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.DateTimePicker dtpEnd;
        private System.Windows.Forms.Button btnQuery;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox cbxReceiver;
        private System.Windows.Forms.ListView listView1;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.ColumnHeader columnHeader4;
        private System.Windows.Forms.ColumnHeader columnHeader5;
        private System.Windows.Forms.ColumnHeader columnHeader6;
        private System.Windows.Forms.ColumnHeader columnHeader7;
        private System.Windows.Forms.Button btnSend;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Empty until UCSend_Load sets it; btnQuery_Click does nothing while it is blank, but
        /// btnSend_Click passes it on without checking.
        /// </summary>
        private string DBConnectString = "";

        public UCSend()
        {
            InitializeComponent();

            int i = 0;
            Control ctrl = null;
            // Reparents every control except pictureBox1 onto the picture box, so the Transparent
            // backgrounds of the labels and buttons draw over its image. Setting Parent removes
            // the control from this.Controls and the next one shifts into index i, so i only
            // advances past pictureBox1; incrementing after each move would skip every other
            // control.
            while (i < this.Controls.Count)
            {
                ctrl = this.Controls[i];
                if (ctrl.Name.Equals(this.pictureBox1.Name))
                {
                    i++;
                    continue;
                }
                ctrl.Parent = this.pictureBox1;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.label6 = new System.Windows.Forms.Label();
            this.tbxComposeBatchID = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.dtpBegin = new System.Windows.Forms.DateTimePicker();
            this.label2 = new System.Windows.Forms.Label();
            this.dtpEnd = new System.Windows.Forms.DateTimePicker();
            this.btnQuery = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.cbxReceiver = new System.Windows.Forms.ComboBox();
            this.listView1 = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader7 = new System.Windows.Forms.ColumnHeader();
            this.btnSend = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(512, 392);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // label6
            // 
            this.label6.BackColor = System.Drawing.Color.Transparent;
            this.label6.Location = new System.Drawing.Point(16, 12);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(120, 23);
            this.label6.TabIndex = 0;
            this.label6.Text = "组批号(&Z)：";
            // 
            // tbxComposeBatchID
            // 
            this.tbxComposeBatchID.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.tbxComposeBatchID.Location = new System.Drawing.Point(16, 36);
            this.tbxComposeBatchID.MaxLength = 20;
            this.tbxComposeBatchID.Name = "tbxComposeBatchID";
            this.tbxComposeBatchID.Size = new System.Drawing.Size(120, 23);
            this.tbxComposeBatchID.TabIndex = 1;
            this.toolTip1.SetToolTip(this.tbxComposeBatchID, "请输入查询组批号，可只输入开头部分。");
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Location = new System.Drawing.Point(144, 12);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(110, 23);
            this.label1.TabIndex = 2;
            this.label1.Text = "开始日期(&B)：";
            // 
            // dtpBegin
            // 
            this.dtpBegin.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtpBegin.Location = new System.Drawing.Point(144, 36);
            this.dtpBegin.Name = "dtpBegin";
            this.dtpBegin.Size = new System.Drawing.Size(110, 23);
            this.dtpBegin.TabIndex = 3;
            // 
            // label2
            // 
            this.label2.BackColor = System.Drawing.Color.Transparent;
            this.label2.Location = new System.Drawing.Point(262, 12);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(110, 23);
            this.label2.TabIndex = 4;
            this.label2.Text = "结束日期(&E)：";
            // 
            // dtpEnd
            // 
            this.dtpEnd.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtpEnd.Location = new System.Drawing.Point(262, 36);
            this.dtpEnd.Name = "dtpEnd";
            this.dtpEnd.Size = new System.Drawing.Size(110, 23);
            this.dtpEnd.TabIndex = 5;
            // 
            // btnQuery
            // 
            this.btnQuery.BackColor = System.Drawing.Color.Transparent;
            this.btnQuery.Location = new System.Drawing.Point(392, 28);
            this.btnQuery.Name = "btnQuery";
            this.btnQuery.Size = new System.Drawing.Size(104, 32);
            this.btnQuery.TabIndex = 6;
            this.btnQuery.Text = "查询(&Q)";
            this.toolTip1.SetToolTip(this.btnQuery, "查询已上报的组批信息。");
            this.btnQuery.Click += new System.EventHandler(this.btnQuery_Click);
            // 
            // label3
            // 
            this.label3.BackColor = System.Drawing.Color.Transparent;
            this.label3.Location = new System.Drawing.Point(16, 76);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(104, 23);
            this.label3.TabIndex = 7;
            this.label3.Text = "接收企业(&R)：";
            // 
            // cbxReceiver
            // 
            this.cbxReceiver.DisplayMember = "Name";
            this.cbxReceiver.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxReceiver.Location = new System.Drawing.Point(120, 72);
            this.cbxReceiver.Name = "cbxReceiver";
            this.cbxReceiver.Size = new System.Drawing.Size(252, 22);
            this.cbxReceiver.TabIndex = 8;
            this.toolTip1.SetToolTip(this.cbxReceiver, "请选择接收组批信息的货代公司。");
            // 
            // listView1
            // 
            this.listView1.CheckBoxes = true;
            this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                                                                                         this.columnHeader1,
                                                                                         this.columnHeader2,
                                                                                         this.columnHeader3,
                                                                                         this.columnHeader4,
                                                                                         this.columnHeader5,
                                                                                         this.columnHeader6,
                                                                                         this.columnHeader7});
            this.listView1.FullRowSelect = true;
            this.listView1.Location = new System.Drawing.Point(16, 108);
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(480, 228);
            this.listView1.TabIndex = 9;
            this.toolTip1.SetToolTip(this.listView1, "显示查询到的组批信息，请选中需要发送的组批。");
            this.listView1.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "企业代码";
            this.columnHeader1.Width = 90;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "组批号";
            this.columnHeader2.Width = 100;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "组批时间";
            this.columnHeader3.Width = 140;
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "组批类型";
            this.columnHeader4.Width = 70;
            // 
            // columnHeader5
            // 
            this.columnHeader5.Text = "企业名称";
            this.columnHeader5.Width = 120;
            // 
            // columnHeader6
            // 
            this.columnHeader6.Text = "货物名称";
            this.columnHeader6.Width = 80;
            // 
            // columnHeader7
            // 
            this.columnHeader7.Text = "目的国家";
            this.columnHeader7.Width = 120;
            // 
            // btnSend
            // 
            this.btnSend.BackColor = System.Drawing.Color.Transparent;
            this.btnSend.Location = new System.Drawing.Point(280, 348);
            this.btnSend.Name = "btnSend";
            this.btnSend.Size = new System.Drawing.Size(104, 32);
            this.btnSend.TabIndex = 10;
            this.btnSend.Text = "发送信息(&S)";
            this.toolTip1.SetToolTip(this.btnSend, "向选择的货代公司发送选中的组批信息。");
            this.btnSend.Click += new System.EventHandler(this.btnSend_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.BackColor = System.Drawing.Color.Transparent;
            this.btnCancel.Location = new System.Drawing.Point(392, 348);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(104, 32);
            this.btnCancel.TabIndex = 11;
            this.btnCancel.Text = "返回(&C)";
            this.toolTip1.SetToolTip(this.btnCancel, "取消当前操作，退出当前窗口。");
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // UCSend
            // 
            this.Controls.Add(this.label6);
            this.Controls.Add(this.tbxComposeBatchID);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.dtpBegin);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.dtpEnd);
            this.Controls.Add(this.btnQuery);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.cbxReceiver);
            this.Controls.Add(this.listView1);
            this.Controls.Add(this.btnSend);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.pictureBox1);
            this.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.World, ((System.Byte)(134)));
            this.ForeColor = System.Drawing.Color.White;
            this.Location = new System.Drawing.Point(59, 19);
            this.Name = "UCSend";
            this.Size = new System.Drawing.Size(512, 392);
            this.Load += new System.EventHandler(this.UCSend_Load);
            this.ResumeLayout(false);
        }
        #endregion

        private void UCSend_Load(object sender, System.EventArgs e)
        {
            this.pictureBox1.Image = ((FrmMain) this.ParentForm).pictureBox1.Image;
            this.dtpBegin.Value = DateTime.Today.AddMonths(-1);
            this.dtpEnd.Value = DateTime.Today;
            // iEQM 读连接串 3，其余读 iQS 的连接串 0
            if (new ClsAppSetting().ReadAppSetting("ProductionName").Equals("iEQM"))
            {
                this.DBConnectString = new ClsDBConfig().getConnectString(3);
            }
            else
            {
                this.DBConnectString = new ClsDBConfig().getConnectString(0);
            }
            // Without a connection string the receiver list is never loaded and the query button
            // stays inert.
            if (DBConnectString == null || DBConnectString.Trim().Length < 1)
            {
                MessageBox.Show(this, "无法连接示例电子申报系统数据库，请首先配置系统参数！", "提示信息", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            InitReceiverList();
        }

        // 从服务端取可以接收组批的企业
        private void InitReceiverList()
        {
            SystemInfo info = SystemInfo.getInstance();
            string[] listTemp = null;
            string[] listFind = null;
            ISMPServiceService isd = null;
            try
            {
                isd = new ISMPServiceService();
                if (ClsWebProxy.UseWebProxy())
                {
                    isd.Proxy = ClsWebProxy.myProxy;
                }
                listTemp = isd.searchZcEntInfo(new string[] { info.EntCode, info.UserCode, info.PassWD }, info.EnterpriseID);
                if (listTemp != null)
                {
                    for (int i = 0; i < listTemp.Length; i++)
                    {   //企业代码|企业名称
                        // A record like "A001|Foo Co" gives the code "A001" from the first field
                        // and the name "Foo Co" from the last; a record with no '|' uses the whole
                        // string for both. The combo box displays the pair's Name property.
                        listFind = listTemp[i].Split('|');
                        this.cbxReceiver.Items.Add(new NameCodePair(listFind[listFind.Length - 1], listFind[0]));
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the receivers added before the failure stay in the list; an empty list
                // makes btnSend_Click ask for a receiver.
                Logger.error(ex);
            }
        }

        private void btnQuery_Click(object sender, System.EventArgs e)
        {
            if (this.DBConnectString == null || this.DBConnectString.Trim().Length < 1)
                return;
            // Writes the trimmed prefix back so the box shows exactly what is searched.
            this.tbxComposeBatchID.Text = this.tbxComposeBatchID.Text.Trim();
            this.listView1.Items.Clear();
            this.Cursor = Cursors.WaitCursor;
            // Dates are passed as culture-dependent short date strings. Each returned string[]
            // becomes one row whose fields follow the column order: enterprise code, batch number,
            // time, type, enterprise name, goods name, destination country.
            ArrayList paramList = new ClsiQS().SearchComposeBatchList(this.DBConnectString, this.tbxComposeBatchID.Text,
                this.dtpBegin.Value.ToShortDateString(), this.dtpEnd.Value.ToShortDateString());
            this.Cursor = Cursors.Default;
            if (paramList == null || paramList.Count < 1)
            {
                MessageBox.Show(this, "没有查询到符合条件的组批信息！", "提示信息", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            foreach (string[] arrParam in paramList)
            {
                this.listView1.Items.Add(new ListViewItem(arrParam));
            }
        }

        private void btnSend_Click(object sender, System.EventArgs e)
        {
            if (this.listView1.CheckedItems.Count < 1)
            {
                MessageBox.Show(this, "请选择要发送的组批！", "提示信息", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            NameCodePair receiver = this.cbxReceiver.SelectedItem as NameCodePair;
            if (receiver == null)
            {
                MessageBox.Show(this, "请选择接收企业！", "提示信息", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            SystemInfo info = SystemInfo.getInstance();
            ArrayList bulkParam = new ArrayList();
            foreach (ListViewItem lvi in this.listView1.CheckedItems)
            {   //组批号, 企业代码, 企业名称, 摘要(货物名称)
                // Subitems are picked by column index, so reordering the columns or the arrays
                // from SearchComposeBatchList changes what is sent.
                bulkParam.Add(new string[] { lvi.SubItems[1].Text, lvi.SubItems[0].Text, lvi.SubItems[4].Text, lvi.SubItems[5].Text });
            }
            string message = "";
            this.Cursor = Cursors.WaitCursor;
            try
            {
                // An empty message after this block means success; an empty XML string, a delivery
                // failure or any exception sets it to the reason shown below.
                string xml = new ClsiQS().OutputXMLString(this.DBConnectString, info.EnterpriseID, receiver.Id, info.RegisterNo, bulkParam);
                if (xml.Length < 1)
                {
                    message = "无法生成组批报文！";
                }
                else if (info.SendType.Equals("W"))
                {
                    // SendType "W" selects the web service; any other value goes through IRDex.
                    message = SendByWebService(info, xml);
                }
                else
                {
                    message = SendByIrDex(info, xml);
                }
            }
            catch (Exception ex)
            {
                Logger.error(ex);
                message = ex.Message;
            }
            this.Cursor = Cursors.Default;
            if (message.Length < 1)
            {
                MessageBox.Show(this, "组批信息发送成功！", "提示信息", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                MessageBox.Show(this, "组批信息发送失败：" + message, "提示信息", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        // 通过 Web 服务发送，返回""为成功，否则为失败原因
        private string SendByWebService(SystemInfo info, string xml)
        {
            ISMPServiceService isd = new ISMPServiceService();
            if (ClsWebProxy.UseWebProxy())
            {
                isd.Proxy = ClsWebProxy.myProxy;
            }
            string[] result = isd.receiveXml(new string[] { info.EntCode, info.UserCode, info.PassWD }, new string[] { xml });
            // A result[0] of "0" means accepted. Otherwise the trimmed result[1] is the reason, so
            // {"1", " bad data "} returns "bad data". A null, short or blank reply falls back to a
            // fixed message.
            if (result != null && result.Length > 0 && "0".Equals(result[0]))
            {
                return "";
            }
            if (result != null && result.Length > 1 && result[1] != null && result[1].Trim().Length > 0)
            {
                return result[1].Trim();
            }
            return "服务器没有返回信息！";
        }

        // 通过 IRDex 发送给平台的接收 UID，返回""为成功，否则为失败原因
        private string SendByIrDex(SystemInfo info, string xml)
        {
            IrDexProxy proxy = IrDexProxy.GetInstance();
            // Each IrDexProxy call returns 0 on success, and any other value ends the chain.
            if (proxy.connect(info.iRdexIp, info.iRdexPort, info.iRdexSendUID, info.iRdexSendPWD, "") != 0)
            {
                return "无法连接 IRDex 服务器！";
            }
            string message = "";
            if (proxy.SetTradePartner(info.iRdexRecvUID, info.iRdexName, "ES3000", "to") != 0)
            {
                message = "贸易关系设置失败！";
            }
            else if (proxy.send(info.iRdexRecvUID, "组批信息", xml) != 0)
            {
                message = "没有和 IRDex 服务器建立可用的连接！";
            }
            // Reached on every path after a successful connect, so the connection is stopped
            // whether or not the partner setup or the send failed.
            proxy.Stop();
            return message;
        }

        /// <summary>
        /// Replaces this control with a new UCLogin in the FrmMain host.
        /// </summary>
        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            ((FrmMain) this.ParentForm).SwitchUserControl(new UCLogin());
        }
    }
}
