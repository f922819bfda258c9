/*
 * Registers a new user on the declaration platform, or changes an existing user's password,
 * through the same form. The radio buttons decide whether the enterprise name or the old password
 * can be edited. Submit trims and validates the fields, calls the web service with the configured
 * proxy, and turns its reply into a message. Back returns to the login control.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using iQSAsst.QueryService;

namespace iQSAsst
{
    /// <summary>
    /// 在申报平台注册新的用户，或者更改用户密码。
    /// </summary>
    public class UCRegister : System.Windows.Forms.UserControl
    {
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.RadioButton rbRegister;
        private System.Windows.Forms.RadioButton rbChange;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox tbxEntCode;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox tbxEntName;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox tbxUserCode;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox tbxOldPassword;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox tbxPassword;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox tbxPassword2;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.ComponentModel.IContainer components;

        public UCRegister()
        {
            InitializeComponent();

            // Same reparenting as in UCConfig: controls move into pictureBox1, and i advances only
            // past pictureBox1 itself.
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
            this.rbRegister = new System.Windows.Forms.RadioButton();
            this.rbChange = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.tbxEntCode = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tbxEntName = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.tbxUserCode = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.tbxOldPassword = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.tbxPassword = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.tbxPassword2 = new System.Windows.Forms.TextBox();
            this.btnOk = new System.Windows.Forms.Button();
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
            // rbRegister
            // 
            this.rbRegister.BackColor = System.Drawing.Color.Transparent;
            this.rbRegister.Checked = true;
            this.rbRegister.Location = new System.Drawing.Point(16, 16);
            this.rbRegister.Name = "rbRegister";
            this.rbRegister.Size = new System.Drawing.Size(160, 24);
            this.rbRegister.TabIndex = 1;
            this.rbRegister.Text = "注册新用户(&R)";
            this.toolTip1.SetToolTip(this.rbRegister, "在申报平台注册新的用户。");
            this.rbRegister.CheckedChanged += new System.EventHandler(this.rbRegister_CheckedChanged);
            // 
            // rbChange
            // 
            this.rbChange.BackColor = System.Drawing.Color.Transparent;
            this.rbChange.Location = new System.Drawing.Point(200, 16);
            this.rbChange.Name = "rbChange";
            this.rbChange.Size = new System.Drawing.Size(160, 24);
            this.rbChange.TabIndex = 2;
            this.rbChange.Text = "更改用户密码(&M)";
            this.toolTip1.SetToolTip(this.rbChange, "更改已注册用户的登录密码。");
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Location = new System.Drawing.Point(16, 56);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(208, 23);
            this.label1.TabIndex = 3;
            this.label1.Text = "报检注册号/组织机构代码(&E)：";
            // 
            // tbxEntCode
            // 
            this.tbxEntCode.Location = new System.Drawing.Point(232, 52);
            this.tbxEntCode.MaxLength = 11;
            this.tbxEntCode.Name = "tbxEntCode";
            this.tbxEntCode.Size = new System.Drawing.Size(192, 23);
            this.tbxEntCode.TabIndex = 4;
            this.toolTip1.SetToolTip(this.tbxEntCode, "请输入用户所属企业的报检注册号或组织机构代码。");
            // 
            // label2
            // 
            this.label2.BackColor = System.Drawing.Color.Transparent;
            this.label2.Location = new System.Drawing.Point(16, 92);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(208, 23);
            this.label2.TabIndex = 5;
            this.label2.Text = "企业名称(&N)：";
            // 
            // tbxEntName
            // 
            this.tbxEntName.Location = new System.Drawing.Point(232, 88);
            this.tbxEntName.MaxLength = 100;
            this.tbxEntName.Name = "tbxEntName";
            this.tbxEntName.Size = new System.Drawing.Size(264, 23);
            this.tbxEntName.TabIndex = 6;
            this.toolTip1.SetToolTip(this.tbxEntName, "请输入企业名称。");
            // 
            // label3
            // 
            this.label3.BackColor = System.Drawing.Color.Transparent;
            this.label3.Location = new System.Drawing.Point(16, 128);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(208, 23);
            this.label3.TabIndex = 7;
            this.label3.Text = "用户名(&U)：";
            // 
            // tbxUserCode
            // 
            this.tbxUserCode.Location = new System.Drawing.Point(232, 124);
            this.tbxUserCode.MaxLength = 10;
            this.tbxUserCode.Name = "tbxUserCode";
            this.tbxUserCode.Size = new System.Drawing.Size(192, 23);
            this.tbxUserCode.TabIndex = 8;
            this.toolTip1.SetToolTip(this.tbxUserCode, "请输入用户名。");
            // 
            // label4
            // 
            this.label4.BackColor = System.Drawing.Color.Transparent;
            this.label4.Location = new System.Drawing.Point(16, 164);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(208, 23);
            this.label4.TabIndex = 9;
            this.label4.Text = "原密码(&O)：";
            // 
            // tbxOldPassword
            // 
            this.tbxOldPassword.Enabled = false;
            this.tbxOldPassword.Location = new System.Drawing.Point(232, 160);
            this.tbxOldPassword.MaxLength = 20;
            this.tbxOldPassword.Name = "tbxOldPassword";
            this.tbxOldPassword.PasswordChar = '*';
            this.tbxOldPassword.Size = new System.Drawing.Size(192, 23);
            this.tbxOldPassword.TabIndex = 10;
            this.toolTip1.SetToolTip(this.tbxOldPassword, "更改密码时请输入原来的密码。");
            // 
            // label5
            // 
            this.label5.BackColor = System.Drawing.Color.Transparent;
            this.label5.Location = new System.Drawing.Point(16, 200);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(208, 23);
            this.label5.TabIndex = 11;
            this.label5.Text = "密码(&P)：";
            // 
            // tbxPassword
            // 
            this.tbxPassword.Location = new System.Drawing.Point(232, 196);
            this.tbxPassword.MaxLength = 20;
            this.tbxPassword.Name = "tbxPassword";
            this.tbxPassword.PasswordChar = '*';
            this.tbxPassword.Size = new System.Drawing.Size(192, 23);
            this.tbxPassword.TabIndex = 12;
            this.toolTip1.SetToolTip(this.tbxPassword, "请输入登录密码。");
            // 
            // label6
            // 
            this.label6.BackColor = System.Drawing.Color.Transparent;
            this.label6.Location = new System.Drawing.Point(16, 236);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(208, 23);
            this.label6.TabIndex = 13;
            this.label6.Text = "确认密码(&A)：";
            // 
            // tbxPassword2
            // 
            this.tbxPassword2.Location = new System.Drawing.Point(232, 232);
            this.tbxPassword2.MaxLength = 20;
            this.tbxPassword2.Name = "tbxPassword2";
            this.tbxPassword2.PasswordChar = '*';
            this.tbxPassword2.Size = new System.Drawing.Size(192, 23);
            this.tbxPassword2.TabIndex = 14;
            this.toolTip1.SetToolTip(this.tbxPassword2, "请再次输入登录密码。");
            // 
            // btnOk
            // 
            this.btnOk.BackColor = System.Drawing.Color.Transparent;
            this.btnOk.Location = new System.Drawing.Point(280, 348);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(104, 32);
            this.btnOk.TabIndex = 15;
            this.btnOk.Text = "提交(&S)";
            this.toolTip1.SetToolTip(this.btnOk, "提交注册或更改密码的信息。");
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.BackColor = System.Drawing.Color.Transparent;
            this.btnCancel.Location = new System.Drawing.Point(392, 348);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(104, 32);
            this.btnCancel.TabIndex = 16;
            this.btnCancel.Text = "返回(&C)";
            this.toolTip1.SetToolTip(this.btnCancel, "取消当前操作，退出当前窗口。");
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // UCRegister
            // 
            this.Controls.Add(this.rbRegister);
            this.Controls.Add(this.rbChange);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.tbxEntCode);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.tbxEntName);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.tbxUserCode);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.tbxOldPassword);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.tbxPassword);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.tbxPassword2);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.pictureBox1);
            this.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.World, ((System.Byte)(134)));
            this.ForeColor = System.Drawing.Color.White;
            this.Location = new System.Drawing.Point(59, 19);
            this.Name = "UCRegister";
            this.Size = new System.Drawing.Size(512, 392);
            this.Load += new System.EventHandler(this.UCRegister_Load);
            this.ResumeLayout(false);
        }
        #endregion

        private void UCRegister_Load(object sender, System.EventArgs e)
        {
            // Shares the host FrmMain's background image, so this control must be shown inside
            // FrmMain.
            this.pictureBox1.Image = ((FrmMain) this.ParentForm).pictureBox1.Image;
        }

        // 注册时填企业名称，更改密码时填原密码
        private void rbRegister_CheckedChanged(object sender, System.EventArgs e)
        {
            // Only rbRegister has this handler. That is enough, because checking rbChange unchecks
            // rbRegister and fires it too.
            this.tbxEntName.Enabled = this.rbRegister.Checked;
            this.tbxOldPassword.Enabled = !this.rbRegister.Checked;
        }

        private void btnOk_Click(object sender, System.EventArgs e)
        {
            // Passwords are trimmed as well, so spaces at either end are dropped before comparing
            // and sending.
            this.tbxEntCode.Text = this.tbxEntCode.Text.Trim();
            this.tbxEntName.Text = this.tbxEntName.Text.Trim();
            this.tbxUserCode.Text = this.tbxUserCode.Text.Trim();
            this.tbxOldPassword.Text = this.tbxOldPassword.Text.Trim();
            this.tbxPassword.Text = this.tbxPassword.Text.Trim();
            this.tbxPassword2.Text = this.tbxPassword2.Text.Trim();
            // Each failed check appends its own line so all problems show together. For example,
            // an empty user name plus mismatched passwords gives two lines.
            string message = "";
            if (this.tbxEntCode.Text.Length < 1)
            {
                message = "请输入报检单位注册号或组织机构代码！\r\n";
            }
            if (this.rbRegister.Checked && this.tbxEntName.Text.Length < 1)
            {
                message = message + "请输入企业名称！\r\n";
            }
            if (this.tbxUserCode.Text.Length < 1)
            {
                message = message + "请输入用户名！\r\n";
            }
            if (this.rbChange.Checked && this.tbxOldPassword.Text.Length < 1)
            {
                message = message + "请输入原密码！\r\n";
            }
            // The match check runs only when a password was entered, so an empty password reports
            // just that.
            if (this.tbxPassword.Text.Length < 1)
            {
                message = message + "请输入密码！";
            }
            else if (!this.tbxPassword.Text.Equals(this.tbxPassword2.Text))
            {
                message = message + "两次输入的密码不一致！";
            }
            if (message.Length > 0)
            {
                MessageBox.Show(this, message, "提示信息", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            string result = null;
            ISMPServiceService isd = null;
            this.Cursor = Cursors.WaitCursor;
            try
            {
                // A new service client is built for each submit and gets the proxy only when proxy
                // use is switched on.
                isd = new ISMPServiceService();
                if (ClsWebProxy.UseWebProxy())
                {
                    isd.Proxy = ClsWebProxy.myProxy;
                }
                if (this.rbRegister.Checked)
                {
                    // The service receives the array in this order: enterprise code, enterprise
                    // name, user name, password, hardware info and program version.
                    result = isd.registerUser(new string[] { this.tbxEntCode.Text, this.tbxEntName.Text, this.tbxUserCode.Text,
                        this.tbxPassword.Text, commFunction.getHardwareInfo(), SystemInfo.getInstance().SoftVersion });
                }
                else
                {
                    result = isd.changePassword(new string[] { this.tbxEntCode.Text, this.tbxUserCode.Text,
                        this.tbxOldPassword.Text, this.tbxPassword.Text });
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and result stays null, which leads to the cannot-connect
                // message below.
                Logger.error(ex);
            }
            this.Cursor = Cursors.Default;
            // Replies are trimmed before checking, so " 0 " counts as success. Any other non-blank
            // text is shown to the user as returned.
            if (result == null || result.Trim().Length < 1)
            {
                message = "无法连接服务器，请稍后再试！";
            }
            else if (result.Trim().Equals("0"))
            {
                // rbRegister still holds the state it had when the request was sent, because the
                // call blocks this thread.
                message = this.rbRegister.Checked ? "用户注册成功！" : "用户密码更改成功！";
            }
            else
            {
                message = result.Trim();
            }
            MessageBox.Show(this, message, "提示信息", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// SwitchUserControl disposes this control as it shows the login control.
        /// </summary>
        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            ((FrmMain) this.ParentForm).SwitchUserControl(new UCLogin());
        }
    }
}
