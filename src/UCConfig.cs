/*
 * Lets the user pick the installed product and its folder, one of five database connection kinds,
 * and whether web calls use a proxy. Load fills the form from the application settings. Save
 * writes the product name and path, then passes the connection fields to the ClsDBConfig write
 * method for the selected kind and reports whether it returned text. The proxy check box saves its
 * state on every change, and the proxy button opens a separate dialog.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace iQSAsst
{
    /// <summary>
    /// 配置系统参数：产品及其安装目录、数据库连接和访问申报平台的代理服务器。
    /// </summary>
    public class UCConfig : System.Windows.Forms.UserControl
    {
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cbxProductionName;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox tbxProductionPath;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox cbxConnectType;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox tbxServer;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox tbxDatabase;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox tbxUser;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox tbxPassword;
        private System.Windows.Forms.CheckBox cbxProxyUsed;
        private System.Windows.Forms.Button btnProxy;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.ComponentModel.IContainer components;

        public UCConfig()
        {
            InitializeComponent();

            // Moves every control except pictureBox1 into pictureBox1 so their transparent
            // backgrounds show its image. Reparenting removes a control from this.Controls, so i
            // advances only past pictureBox1. Because pictureBox1 was added last, the loop keeps
            // taking index 0 until only it remains; then i becomes 1 and the loop ends.
            int i = 0;
            Control ctrl = null;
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
            this.label1 = new System.Windows.Forms.Label();
            this.cbxProductionName = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tbxProductionPath = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.cbxConnectType = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.tbxServer = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.tbxDatabase = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.tbxUser = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.tbxPassword = new System.Windows.Forms.TextBox();
            this.cbxProxyUsed = new System.Windows.Forms.CheckBox();
            this.btnProxy = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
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
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Location = new System.Drawing.Point(16, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(128, 23);
            this.label1.TabIndex = 1;
            this.label1.Text = "产品名称(&N)：";
            // 
            // cbxProductionName
            // 
            this.cbxProductionName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxProductionName.Items.AddRange(new object[] {
                                                                   "iQS",
                                                                   "iEQM"});
            this.cbxProductionName.Location = new System.Drawing.Point(152, 12);
            this.cbxProductionName.Name = "cbxProductionName";
            this.cbxProductionName.Size = new System.Drawing.Size(120, 22);
            this.cbxProductionName.TabIndex = 2;
            this.toolTip1.SetToolTip(this.cbxProductionName, "请选择本机安装的企业端产品。");
            // 
            // label2
            // 
            this.label2.BackColor = System.Drawing.Color.Transparent;
            this.label2.Location = new System.Drawing.Point(16, 52);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(128, 23);
            this.label2.TabIndex = 3;
            this.label2.Text = "安装目录(&D)：";
            // 
            // tbxProductionPath
            // 
            this.tbxProductionPath.Location = new System.Drawing.Point(152, 48);
            this.tbxProductionPath.MaxLength = 260;
            this.tbxProductionPath.Name = "tbxProductionPath";
            this.tbxProductionPath.Size = new System.Drawing.Size(344, 23);
            this.tbxProductionPath.TabIndex = 4;
            this.toolTip1.SetToolTip(this.tbxProductionPath, "请输入产品的安装目录，系统在此目录下查找数据库文件和配置文件。");
            // 
            // label3
            // 
            this.label3.BackColor = System.Drawing.Color.Transparent;
            this.label3.Location = new System.Drawing.Point(16, 88);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(128, 23);
            this.label3.TabIndex = 5;
            this.label3.Text = "数据库连接(&T)：";
            // 
            // cbxConnectType
            // 
            this.cbxConnectType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxConnectType.Items.AddRange(new object[] {
                                                                "iQS 数据库（SQL Server）",
                                                                "iQS 数据库（Access）",
                                                                "电子申报数据库（Access）",
                                                                "电子申报数据库（iQS 独立安装，SQL Server）",
                                                                "iEQM 数据库（SQL Server）"});
            this.cbxConnectType.Location = new System.Drawing.Point(152, 84);
            this.cbxConnectType.Name = "cbxConnectType";
            this.cbxConnectType.Size = new System.Drawing.Size(344, 22);
            this.cbxConnectType.TabIndex = 6;
            this.toolTip1.SetToolTip(this.cbxConnectType, "请选择要配置的数据库连接；Access 数据库只需要安装目录。");
            // 
            // label4
            // 
            this.label4.BackColor = System.Drawing.Color.Transparent;
            this.label4.Location = new System.Drawing.Point(16, 124);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(128, 23);
            this.label4.TabIndex = 7;
            this.label4.Text = "服务器(&S)：";
            // 
            // tbxServer
            // 
            this.tbxServer.Location = new System.Drawing.Point(152, 120);
            this.tbxServer.MaxLength = 50;
            this.tbxServer.Name = "tbxServer";
            this.tbxServer.Size = new System.Drawing.Size(200, 23);
            this.tbxServer.TabIndex = 8;
            this.toolTip1.SetToolTip(this.tbxServer, "请输入数据库服务器名称。");
            // 
            // label5
            // 
            this.label5.BackColor = System.Drawing.Color.Transparent;
            this.label5.Location = new System.Drawing.Point(16, 160);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(128, 23);
            this.label5.TabIndex = 9;
            this.label5.Text = "数据库(&B)：";
            // 
            // tbxDatabase
            // 
            this.tbxDatabase.Location = new System.Drawing.Point(152, 156);
            this.tbxDatabase.MaxLength = 50;
            this.tbxDatabase.Name = "tbxDatabase";
            this.tbxDatabase.Size = new System.Drawing.Size(200, 23);
            this.tbxDatabase.TabIndex = 10;
            this.toolTip1.SetToolTip(this.tbxDatabase, "请输入数据库名称。");
            // 
            // label6
            // 
            this.label6.BackColor = System.Drawing.Color.Transparent;
            this.label6.Location = new System.Drawing.Point(16, 196);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(128, 23);
            this.label6.TabIndex = 11;
            this.label6.Text = "用户名(&U)：";
            // 
            // tbxUser
            // 
            this.tbxUser.Location = new System.Drawing.Point(152, 192);
            this.tbxUser.MaxLength = 50;
            this.tbxUser.Name = "tbxUser";
            this.tbxUser.Size = new System.Drawing.Size(200, 23);
            this.tbxUser.TabIndex = 12;
            this.toolTip1.SetToolTip(this.tbxUser, "请输入连接数据库的用户名。");
            // 
            // label7
            // 
            this.label7.BackColor = System.Drawing.Color.Transparent;
            this.label7.Location = new System.Drawing.Point(16, 232);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(128, 23);
            this.label7.TabIndex = 13;
            this.label7.Text = "密码(&P)：";
            // 
            // tbxPassword
            // 
            this.tbxPassword.Location = new System.Drawing.Point(152, 228);
            this.tbxPassword.MaxLength = 50;
            this.tbxPassword.Name = "tbxPassword";
            this.tbxPassword.PasswordChar = '*';
            this.tbxPassword.Size = new System.Drawing.Size(200, 23);
            this.tbxPassword.TabIndex = 14;
            this.toolTip1.SetToolTip(this.tbxPassword, "请输入连接数据库的密码。");
            // 
            // cbxProxyUsed
            // 
            this.cbxProxyUsed.BackColor = System.Drawing.Color.Transparent;
            this.cbxProxyUsed.Location = new System.Drawing.Point(16, 276);
            this.cbxProxyUsed.Name = "cbxProxyUsed";
            this.cbxProxyUsed.Size = new System.Drawing.Size(300, 24);
            this.cbxProxyUsed.TabIndex = 15;
            this.cbxProxyUsed.Text = "通过代理服务器访问申报平台(&W)";
            this.toolTip1.SetToolTip(this.cbxProxyUsed, "选中后，访问申报平台的 Web 服务时使用代理服务器。");
            this.cbxProxyUsed.CheckedChanged += new System.EventHandler(this.cbxProxyUsed_CheckedChanged);
            // 
            // btnProxy
            // 
            this.btnProxy.BackColor = System.Drawing.Color.Transparent;
            this.btnProxy.Location = new System.Drawing.Point(336, 272);
            this.btnProxy.Name = "btnProxy";
            this.btnProxy.Size = new System.Drawing.Size(160, 32);
            this.btnProxy.TabIndex = 16;
            this.btnProxy.Text = "代理服务器设置(&X)";
            this.toolTip1.SetToolTip(this.btnProxy, "配置并测试代理服务器。");
            this.btnProxy.Click += new System.EventHandler(this.btnProxy_Click);
            // 
            // btnSave
            // 
            this.btnSave.BackColor = System.Drawing.Color.Transparent;
            this.btnSave.Location = new System.Drawing.Point(280, 348);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(104, 32);
            this.btnSave.TabIndex = 17;
            this.btnSave.Text = "保存(&O)";
            this.toolTip1.SetToolTip(this.btnSave, "测试数据库连接，成功后保存配置。");
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.BackColor = System.Drawing.Color.Transparent;
            this.btnCancel.Location = new System.Drawing.Point(392, 348);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(104, 32);
            this.btnCancel.TabIndex = 18;
            this.btnCancel.Text = "返回(&C)";
            this.toolTip1.SetToolTip(this.btnCancel, "取消当前操作，退出当前窗口。");
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // UCConfig
            // 
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cbxProductionName);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.tbxProductionPath);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.cbxConnectType);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.tbxServer);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.tbxDatabase);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.tbxUser);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.tbxPassword);
            this.Controls.Add(this.cbxProxyUsed);
            this.Controls.Add(this.btnProxy);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.pictureBox1);
            this.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.World, ((System.Byte)(134)));
            this.ForeColor = System.Drawing.Color.White;
            this.Location = new System.Drawing.Point(59, 19);
            this.Name = "UCConfig";
            this.Size = new System.Drawing.Size(512, 392);
            this.Load += new System.EventHandler(this.UCConfig_Load);
            this.ResumeLayout(false);
        }
        #endregion

        private void UCConfig_Load(object sender, System.EventArgs e)
        {
            // This must run inside FrmMain because ParentForm is cast to it. The form's Image
            // object is shared by reference.
            this.pictureBox1.Image = ((FrmMain) this.ParentForm).pictureBox1.Image;
            ClsAppSetting setting = new ClsAppSetting();
            // Only the exact value iEQM selects the second item; any other or empty value falls
            // back to iQS.
            this.cbxProductionName.SelectedIndex = setting.ReadAppSetting("ProductionName").Equals("iEQM") ? 1 : 0;
            this.tbxProductionPath.Text = setting.ReadAppSetting("ProductionPath");
            this.cbxConnectType.SelectedIndex = 0;
            // If this turns the box on, CheckedChanged fires and writes the same value straight
            // back.
            this.cbxProxyUsed.Checked = setting.ReadAppSetting("WSProxyUsed").Equals("True");
        }

        private void btnSave_Click(object sender, System.EventArgs e)
        {
            // Trimmed values are written back so the text shown matches what is saved and tested.
            // The password is left exactly as typed.
            this.tbxProductionPath.Text = this.tbxProductionPath.Text.Trim();
            this.tbxServer.Text = this.tbxServer.Text.Trim();
            this.tbxDatabase.Text = this.tbxDatabase.Text.Trim();
            this.tbxUser.Text = this.tbxUser.Text.Trim();
            ClsAppSetting setting = new ClsAppSetting();
            // Product name and path are saved before the connection test, so they persist even
            // when the test fails.
            setting.SaveAppSetting("ProductionName", this.cbxProductionName.Text);
            setting.SaveAppSetting("ProductionPath", this.tbxProductionPath.Text);

            // 各写入方法先测试连接，成功才写入连接文件；返回""表示连接失败
            string result = "";
            ClsDBConfig config = new ClsDBConfig();
            this.Cursor = Cursors.WaitCursor;
            // The index follows the item order of cbxConnectType. Items 1 and 2 are the Access
            // kinds and take only the path; the others also take server, user, password and
            // database, in that argument order.
            switch (this.cbxConnectType.SelectedIndex)
            {
                case 0:
                    result = config.writeIwgcX1(this.tbxProductionPath.Text, this.tbxServer.Text, this.tbxUser.Text, this.tbxPassword.Text, this.tbxDatabase.Text);
                    break;
                case 1:
                    result = config.writeIwgcX2(this.tbxProductionPath.Text);
                    break;
                case 2:
                    result = config.writeIwgcX3(this.tbxProductionPath.Text);
                    break;
                case 3:
                    result = config.writeIwgcX4(this.tbxProductionPath.Text, this.tbxServer.Text, this.tbxUser.Text, this.tbxPassword.Text, this.tbxDatabase.Text);
                    break;
                case 4:
                    result = config.writeIwgcX5(this.tbxProductionPath.Text, this.tbxServer.Text, this.tbxUser.Text, this.tbxPassword.Text, this.tbxDatabase.Text);
                    break;
            }
            this.Cursor = Cursors.Default;
            // Null or empty means the write method could not connect; any other text counts as
            // success.
            if (result == null || result.Length < 1)
            {
                MessageBox.Show(this, "无法连接数据库，请检查配置参数！", "提示信息", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                MessageBox.Show(this, "数据库连接配置已保存！", "提示信息", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        private void cbxProxyUsed_CheckedChanged(object sender, System.EventArgs e)
        {
            // Saves "True" or "False", the exact form that UseWebProxy compares against.
            new ClsAppSetting().SaveAppSetting("WSProxyUsed", this.cbxProxyUsed.Checked.ToString());
        }

        private void btnProxy_Click(object sender, System.EventArgs e)
        {
            new FrmProxyConfig().ShowDialog(this);
        }

        /// <summary>
        /// SwitchUserControl disposes this control, so nothing of it may be used after returning to
        /// login.
        /// </summary>
        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            ((FrmMain) this.ParentForm).SwitchUserControl(new UCLogin());
        }
    }
}
