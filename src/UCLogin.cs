/*
 * Implements a login panel that sits inside FrmMain, where the user picks one of four tasks,
 * enters an enterprise code, a user name and a password, and is then switched to the control for
 * that task. On load it restores the last task and, if remembering is on, the RC4-decrypted codes
 * from the app settings. On OK, tasks 1 and 2 are verified by the ISMPServiceService web service,
 * while tasks 3 and 4 skip verification. A successful reply fills the shared SystemInfo singleton,
 * the settings are written back, the parent's link is pointed at a login URL, and
 * FrmMain.SwitchUserControl replaces this panel.
 */
using iQSAsst.QueryService;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace iQSAsst
{
    public class UCLogin : UserControl
    {
        /// <summary>
        /// When checked, the enterprise and user codes are restored on load and all three
        /// credentials are saved encrypted on OK; when unchecked, empty strings are saved instead.
        /// </summary>
        private CheckBox cbx_SaveLogin;
        private RadioButton radioButton4;
        private RadioButton radioButton3;
        private RadioButton radioButton2;
        private RadioButton radioButton1;
        private Label label4;
        private Button btnOk;
        private Button btnCancel;
        private TextBox tbx_PASSWD;
        private TextBox tbx_USER_CODE;
        private TextBox tbx_ENT_CODE;
        private Label label3;
        private Label label2;
        private Label label1;
        private PictureBox pictureBox1;
        private ToolTip toolTip1;
        /// <summary>
        /// Despite its prefix this is a Label; it shows the stored RegisterNo setting, which OK
        /// overwrites with the current hardware info.
        /// </summary>
        private Label tbx_hardware;
        private IContainer components;

        public UCLogin()
        {
            this.InitializeComponent();
            int index = 0;
            Control child = null;
            // Setting Parent removes the child from this.Controls, so the index only advances when
            // pictureBox1 itself is skipped; the loop ends once pictureBox1 is the last child,
            // leaving every other control drawn on top of its image.
            while (index < this.Controls.Count)
            {
                child = this.Controls[index];
                if (child.Name.Equals(this.pictureBox1.Name))
                {
                    index += 1;
                }
                else
                {
                    child.Parent = this.pictureBox1;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            this.pictureBox1 = new PictureBox();
            this.cbx_SaveLogin = new CheckBox();
            this.radioButton4 = new RadioButton();
            this.radioButton3 = new RadioButton();
            this.radioButton2 = new RadioButton();
            this.radioButton1 = new RadioButton();
            this.label4 = new Label();
            this.btnOk = new Button();
            this.btnCancel = new Button();
            this.tbx_PASSWD = new TextBox();
            this.tbx_USER_CODE = new TextBox();
            this.tbx_ENT_CODE = new TextBox();
            this.label3 = new Label();
            this.label2 = new Label();
            this.label1 = new Label();
            this.tbx_hardware = new Label();
            this.toolTip1 = new ToolTip(this.components);
            base.SuspendLayout();
            this.pictureBox1.Dock = DockStyle.Fill;
            this.pictureBox1.Location = new Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(0x160, 320);
            this.pictureBox1.SizeMode = PictureBoxSizeMode.CenterImage;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            this.cbx_SaveLogin.BackColor = Color.Transparent;
            this.cbx_SaveLogin.Checked = true;
            this.cbx_SaveLogin.CheckState = CheckState.Checked;
            this.cbx_SaveLogin.Font = new Font("宋体", 10.5f, FontStyle.Regular, GraphicsUnit.Point, 0x86);
            this.cbx_SaveLogin.ForeColor = Color.White;
            this.cbx_SaveLogin.Location = new Point(30, 0xdd);
            this.cbx_SaveLogin.Name = "cbx_SaveLogin";
            this.cbx_SaveLogin.Size = new Size(0x95, 0x20);
            this.cbx_SaveLogin.TabIndex = 11;
            this.cbx_SaveLogin.Tag = "";
            this.cbx_SaveLogin.Text = "记住登录信息(&L)";
            this.toolTip1.SetToolTip(this.cbx_SaveLogin, "请指定是否让系统记住当前选择任务和登录信息，用户下次登录时可避免重复输入。");
            this.radioButton4.BackColor = Color.Transparent;
            this.radioButton4.Font = new Font("宋体", 10.5f, FontStyle.Regular, GraphicsUnit.Point, 0x86);
            this.radioButton4.ForeColor = Color.White;
            this.radioButton4.Location = new Point(190, 0x43);
            this.radioButton4.Name = "radioButton4";
            this.radioButton4.Size = new Size(0x90, 0x18);
            this.radioButton4.TabIndex = 4;
            this.radioButton4.Tag = "";
            this.radioButton4.Text = "我要配置系统参数";
            this.toolTip1.SetToolTip(this.radioButton4, "配置数据库连接。");
            this.radioButton3.BackColor = Color.Transparent;
            this.radioButton3.Font = new Font("宋体", 10.5f, FontStyle.Regular, GraphicsUnit.Point, 0x86);
            this.radioButton3.ForeColor = Color.White;
            this.radioButton3.Location = new Point(190, 0x23);
            this.radioButton3.Name = "radioButton3";
            this.radioButton3.Size = new Size(0x90, 0x18);
            this.radioButton3.TabIndex = 3;
            this.radioButton3.Tag = "";
            this.radioButton3.Text = "我要注册新用户";
            this.toolTip1.SetToolTip(this.radioButton3, "注册新的用户或者更改用户密码。");
            this.radioButton2.BackColor = Color.Transparent;
            this.radioButton2.Font = new Font("宋体", 10.5f, FontStyle.Regular, GraphicsUnit.Point, 0x86);
            this.radioButton2.ForeColor = Color.White;
            this.radioButton2.Location = new Point(30, 0x43);
            this.radioButton2.Name = "radioButton2";
            this.radioButton2.Size = new Size(0x90, 0x18);
            this.radioButton2.TabIndex = 2;
            this.radioButton2.Tag = "";
            this.radioButton2.Text = "我要接收组批信息";
            this.toolTip1.SetToolTip(this.radioButton2, "接收生产企业或货代公司发送过来的组批信息，导入九城电子申报系统。");
            this.radioButton1.BackColor = Color.Transparent;
            this.radioButton1.Font = new Font("宋体", 10.5f, FontStyle.Regular, GraphicsUnit.Point, 0x86);
            this.radioButton1.ForeColor = Color.White;
            this.radioButton1.Location = new Point(30, 0x23);
            this.radioButton1.Name = "radioButton1";
            this.radioButton1.Size = new Size(0x90, 0x18);
            this.radioButton1.TabIndex = 1;
            this.radioButton1.Tag = "";
            this.radioButton1.Text = "我要发送组批信息";
            this.toolTip1.SetToolTip(this.radioButton1, "连接九城电子监管企业端，向货代公司发送已上报组批信息。");
            this.label4.BackColor = Color.Transparent;
            this.label4.Font = new Font("宋体", 10.5f, FontStyle.Regular, GraphicsUnit.Point, 0x86);
            this.label4.ForeColor = Color.White;
            this.label4.Location = new Point(14, 11);
            this.label4.Name = "label4";
            this.label4.Size = new Size(0xf2, 0x17);
            this.label4.TabIndex = 0;
            this.label4.Text = "你要做什么(&S)：";
            this.btnOk.BackColor = Color.Transparent;
            this.btnOk.Font = new Font("宋体", 10.5f, FontStyle.Regular, GraphicsUnit.Point, 0x86);
            this.btnOk.ForeColor = Color.White;
            this.btnOk.Location = new Point(0x66, 0x11a);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new Size(0x68, 0x20);
            this.btnOk.TabIndex = 12;
            this.btnOk.Tag = "";
            this.btnOk.Text = "确定(&O)";
            this.toolTip1.SetToolTip(this.btnOk, "根据选择任务进行下一步操作。");
            this.btnOk.Click += new EventHandler(this.btnOk_Click);
            this.btnCancel.BackColor = Color.Transparent;
            this.btnCancel.Font = new Font("宋体", 10.5f, FontStyle.Regular, GraphicsUnit.Point, 0x86);
            this.btnCancel.ForeColor = Color.White;
            this.btnCancel.Location = new Point(230, 0x11a);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(0x68, 0x20);
            this.btnCancel.TabIndex = 13;
            this.btnCancel.Tag = "";
            this.btnCancel.Text = "退出(&C)";
            this.toolTip1.SetToolTip(this.btnCancel, "关闭客户端窗口。");
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            this.tbx_PASSWD.Font = new Font("宋体", 10.5f, FontStyle.Regular, GraphicsUnit.Point, 0x86);
            this.tbx_PASSWD.Location = new Point(0x8e, 190);
            this.tbx_PASSWD.MaxLength = 20;
            this.tbx_PASSWD.Name = "tbx_PASSWD";
            this.tbx_PASSWD.PasswordChar = '*';
            this.tbx_PASSWD.Size = new Size(0xc0, 0x17);
            this.tbx_PASSWD.TabIndex = 10;
            this.tbx_PASSWD.Tag = "";
            this.tbx_PASSWD.Text = "";
            this.toolTip1.SetToolTip(this.tbx_PASSWD, "请输入登录密码。");
            this.tbx_USER_CODE.Font = new Font("宋体", 10.5f, FontStyle.Regular, GraphicsUnit.Point, 0x86);
            this.tbx_USER_CODE.Location = new Point(0x8e, 0x9e);
            this.tbx_USER_CODE.MaxLength = 10;
            this.tbx_USER_CODE.Name = "tbx_USER_CODE";
            this.tbx_USER_CODE.Size = new Size(0xc0, 0x17);
            this.tbx_USER_CODE.TabIndex = 8;
            this.tbx_USER_CODE.Tag = "";
            this.tbx_USER_CODE.Text = "";
            this.toolTip1.SetToolTip(this.tbx_USER_CODE, "请输入登录用户名。");
            this.tbx_ENT_CODE.Font = new Font("宋体", 10.5f, FontStyle.Regular, GraphicsUnit.Point, 0x86);
            this.tbx_ENT_CODE.Location = new Point(0x8e, 0x6f);
            this.tbx_ENT_CODE.MaxLength = 11;
            this.tbx_ENT_CODE.Name = "tbx_ENT_CODE";
            this.tbx_ENT_CODE.Size = new Size(0xc0, 0x17);
            this.tbx_ENT_CODE.TabIndex = 6;
            this.tbx_ENT_CODE.Tag = "";
            this.tbx_ENT_CODE.Text = "";
            this.toolTip1.SetToolTip(this.tbx_ENT_CODE, "请输入当前登录用户所属企业的报检注册号或组织机构代码。");
            this.label3.BackColor = Color.Transparent;
            this.label3.Font = new Font("宋体", 10.5f, FontStyle.Regular, GraphicsUnit.Point, 0x86);
            this.label3.ForeColor = Color.White;
            this.label3.Location = new Point(0x16, 0xc2);
            this.label3.Name = "label3";
            this.label3.Size = new Size(0x70, 0x17);
            this.label3.TabIndex = 9;
            this.label3.Text = "登录密码(&P)：";
            this.label2.BackColor = Color.Transparent;
            this.label2.Font = new Font("宋体", 10.5f, FontStyle.Regular, GraphicsUnit.Point, 0x86);
            this.label2.ForeColor = Color.White;
            this.label2.Location = new Point(0x16, 0xa1);
            this.label2.Name = "label2";
            this.label2.Size = new Size(0x72, 0x17);
            this.label2.TabIndex = 7;
            this.label2.Text = "登录用户名(&U)：";
            this.label1.BackColor = Color.Transparent;
            this.label1.Font = new Font("宋体", 10.5f, FontStyle.Regular, GraphicsUnit.Point, 0x86);
            this.label1.ForeColor = Color.White;
            this.label1.Location = new Point(0x16, 110);
            this.label1.Name = "label1";
            this.label1.Size = new Size(120, 0x23);
            this.label1.TabIndex = 5;
            this.label1.Text = "报检注册号/组织机构代码(&E)：";
            this.tbx_hardware.BackColor = Color.Transparent;
            this.tbx_hardware.Location = new Point(0xa8, 0xe0);
            this.tbx_hardware.Name = "tbx_hardware";
            this.tbx_hardware.Size = new Size(160, 0x18);
            this.tbx_hardware.TabIndex = 14;
            this.tbx_hardware.TextAlign = ContentAlignment.MiddleRight;
            base.Controls.Add(this.tbx_hardware);
            base.Controls.Add(this.cbx_SaveLogin);
            base.Controls.Add(this.radioButton4);
            base.Controls.Add(this.radioButton3);
            base.Controls.Add(this.radioButton2);
            base.Controls.Add(this.radioButton1);
            base.Controls.Add(this.label4);
            base.Controls.Add(this.btnOk);
            base.Controls.Add(this.btnCancel);
            base.Controls.Add(this.tbx_PASSWD);
            base.Controls.Add(this.tbx_USER_CODE);
            base.Controls.Add(this.tbx_ENT_CODE);
            base.Controls.Add(this.label3);
            base.Controls.Add(this.label2);
            base.Controls.Add(this.label1);
            base.Controls.Add(this.pictureBox1);
            this.Font = new Font("宋体", 10.5f, FontStyle.Regular, GraphicsUnit.Point, 0x86);
            this.ForeColor = Color.White;
            base.Location = new Point(0x8b, 0x2f);
            base.Name = "UCLogin";
            base.Size = new Size(0x160, 320);
            base.Load += new EventHandler(this.UCLogin_Load);
            base.ResumeLayout(false);
        }

        private void UCLogin_Load(object sender, EventArgs e)
        {
            // Borrows the parent's background image; this cast runs outside the try, so the
            // control must be hosted in a FrmMain by the time it loads.
            this.pictureBox1.Image = ((FrmMain)this.ParentForm).pictureBox1.Image;
            string decrypt = "";
            RC4 rc = null;
            ClsAppSetting setting = null;
            try
            {
                setting = new ClsAppSetting();
                string task = setting.ReadAppSetting("Task");
                // Any stored value other than "1", "2" or "4", including a first run, selects task
                // 3.
                if (task == "1")
                {
                    this.radioButton1.Checked = true;
                }
                else if (task == "2")
                {
                    this.radioButton2.Checked = true;
                }
                else if (task == "4")
                {
                    this.radioButton4.Checked = true;
                }
                else
                {
                    this.radioButton3.Checked = true;
                }
                // Remembering stays on unless the setting is exactly "False", matching the
                // bool.ToString() value written by btnOk_Click.
                this.cbx_SaveLogin.Checked = !setting.ReadAppSetting("SaveLogin").Equals("False");
                if (this.cbx_SaveLogin.Checked)
                {
                    rc = new RC4();
                    decrypt = setting.ReadAppSetting("ENT_CODE");
                    // Decrypts with the same SystemInfo SEEDKEY that btnOk_Click uses to encrypt;
                    // the saved password is never restored here, so it must be typed each time.
                    this.tbx_ENT_CODE.Text = rc.decrypt(decrypt, SystemInfo.getInstance().SEEDKEY);
                    decrypt = setting.ReadAppSetting("USER_CODE");
                    this.tbx_USER_CODE.Text = rc.decrypt(decrypt, SystemInfo.getInstance().SEEDKEY);
                }
                this.tbx_hardware.Text = setting.ReadAppSetting("RegisterNo");
            }
            catch (Exception exception)
            {
                // Any failure is only logged, and the steps after the failing read are skipped, so
                // the form may open partly filled.
                Logger.error(exception);
            }
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // Trimmed values are written back into the boxes, so the later checks, the service
            // call and the saved settings all use the trimmed text.
            this.tbx_ENT_CODE.Text = this.tbx_ENT_CODE.Text.Trim();
            this.tbx_USER_CODE.Text = this.tbx_USER_CODE.Text.Trim();
            this.tbx_PASSWD.Text = this.tbx_PASSWD.Text.Trim();
            string message = "";
            // Credentials are required only for tasks 1 and 2; the three missing-field messages
            // build up in one string, so the user sees every gap in a single box.
            if ((this.radioButton1.Checked || this.radioButton2.Checked) && (this.tbx_ENT_CODE.Text.Length < 1))
            {
                message = "请输入报检单位注册号或组织机构代码！\r\n";
            }
            if ((this.radioButton1.Checked || this.radioButton2.Checked) && (this.tbx_USER_CODE.Text.Length < 1))
            {
                message = message + "请输入登录用户名！\r\n";
            }
            if ((this.radioButton1.Checked || this.radioButton2.Checked) && (this.tbx_PASSWD.Text.Length < 1))
            {
                message = message + "请输入登录密码！";
            }
            if (message.Length > 0)
            {
                MessageBox.Show(this, message, "提示信息", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                string[] result = null;
                string[] parts = null;
                RC4 rc = null;
                UserControl control = null;
                FrmMain parentForm = null;
                SystemInfo info = null;
                ClsAppSetting setting = null;
                ISMPServiceService service = null;
                string hardwareInfo = commFunction.getHardwareInfo();
                // Stays 0 only if no radio button is checked.
                int task = 0;
                if (this.radioButton1.Checked)
                {
                    task = 1;
                }
                else if (this.radioButton2.Checked)
                {
                    task = 2;
                }
                else if (this.radioButton3.Checked)
                {
                    task = 3;
                }
                else if (this.radioButton4.Checked)
                {
                    task = 4;
                }
                this.Cursor = Cursors.WaitCursor;
                try
                {
                    rc = new RC4();
                    setting = new ClsAppSetting();
                    info = SystemInfo.getInstance();
                    // Pre-sized with null entries so that, if the service call throws, the null
                    // check below still reports that verification failed.
                    result = new string[2];
                    if ((task == 1) || (task == 2))
                    {
                        service = new ISMPServiceService();
                        if (ClsWebProxy.UseWebProxy())
                        {
                            service.Proxy = ClsWebProxy.myProxy;
                        }
                        result = service.verifyLogUser(new string[] { task.ToString(), this.tbx_ENT_CODE.Text, this.tbx_USER_CODE.Text, this.tbx_PASSWD.Text, hardwareInfo, info.SoftVersion });
                    }
                    else
                    {
                        // Tasks 3 and 4 are treated as verified without contacting the server.
                        result[0] = "0";
                    }
                }
                catch (Exception exception)
                {
                    Logger.error(exception);
                }
                this.Cursor = Cursors.Default;
                message = "";
                // An empty or missing status counts as a verification failure; any status other
                // than "0" is a rejection, shown with the server's text from result[1] or a
                // generic message.
                if ((result == null) || (result.GetUpperBound(0) < 0) || (result[0] == null) || (result[0].Trim().Length < 1))
                {
                    message = "无法验证用户信息，请稍后再试！";
                }
                else if (!result[0].Equals("0"))
                {
                    if ((result.GetUpperBound(0) < 1) || ((result[1] == null) || (result[1].Trim().Length < 1)))
                    {
                        message = "登录用户信息无效！";
                    }
                    else
                    {
                        message = result[1].Trim();
                    }
                }
                if (message.Length > 0)
                {
                    MessageBox.Show(this, message, "返回信息", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    message = "";
                    // On success result[1] is a pipe-separated list in a fixed order: enterprise
                    // ID, send type, iRdex IP, name, port, send UID, send password, receive UID
                    // and a notice. For example, "E1|X" sets EnterpriseID to "E1" and SendType to
                    // "X" and leaves the rest unchanged; each later field is read only if the
                    // reply has that many parts.
                    if ((result.GetUpperBound(0) > 0) && (result[1] != null) && (result[1].Trim().Length > 0))
                    {
                        parts = result[1].Split('|');
                        info.EnterpriseID = parts[0].Trim();
                        if (parts.GetUpperBound(0) > 0)
                        {
                            info.SendType = commFunction.ChangeNull(parts[1]).Trim();
                        }
                        if (parts.GetUpperBound(0) > 1)
                        {
                            info.iRdexIp = commFunction.ChangeNull(parts[2]).Trim();
                        }
                        if (parts.GetUpperBound(0) > 2)
                        {
                            info.iRdexName = commFunction.ChangeNull(parts[3]).Trim();
                        }
                        if (parts.GetUpperBound(0) > 3)
                        {
                            info.iRdexPort = commFunction.ChangeNull(parts[4]).Trim();
                        }
                        if (parts.GetUpperBound(0) > 4)
                        {
                            info.iRdexSendUID = commFunction.ChangeNull(parts[5]).Trim();
                        }
                        if (parts.GetUpperBound(0) > 5)
                        {
                            info.iRdexSendPWD = commFunction.ChangeNull(parts[6]).Trim();
                        }
                        if (parts.GetUpperBound(0) > 6)
                        {
                            info.iRdexRecvUID = commFunction.ChangeNull(parts[7]).Trim();
                        }
                        if (parts.GetUpperBound(0) > 7)
                        {
                            message = commFunction.ChangeNull(parts[8]).Trim();
                        }
                    }
                    if (info.SendType.Length < 1)
                    {
                        // An empty send type defaults to "W".
                        info.SendType = "W";
                    }
                    if (info.iRdexName.Length > 0)
                    {
                        // User IDs without a domain get the iRdex name appended, e.g. send UID
                        // "u1" with name "host" becomes "u1@host"; IDs that already contain "@"
                        // are kept.
                        if (info.iRdexSendUID.IndexOf("@") < 0)
                        {
                            info.iRdexSendUID = info.iRdexSendUID + "@" + info.iRdexName;
                        }
                        if (info.iRdexRecvUID.IndexOf("@") < 0)
                        {
                            info.iRdexRecvUID = info.iRdexRecvUID + "@" + info.iRdexName;
                        }
                    }
                    info.EntCode = this.tbx_ENT_CODE.Text;
                    info.UserCode = this.tbx_USER_CODE.Text;
                    info.PassWD = this.tbx_PASSWD.Text;
                    info.RegisterNo = hardwareInfo;
                    // The optional ninth field is shown as a notice and does not stop the login.
                    if (message.Length > 0)
                    {
                        MessageBox.Show(this, message, "提示信息", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    setting.SaveAppSetting("SaveLogin", this.cbx_SaveLogin.Checked.ToString());
                    setting.SaveAppSetting("Task", task.ToString());
                    setting.SaveAppSetting("RegisterNo", hardwareInfo);
                    // All three keys are always rewritten, so turning remembering off clears
                    // earlier saved values.
                    parts = new string[] { "", "", "" };
                    if (this.cbx_SaveLogin.Checked)
                    {
                        parts[0] = rc.encrypt(info.EntCode, info.SEEDKEY);
                        parts[1] = rc.encrypt(info.UserCode, info.SEEDKEY);
                        parts[2] = rc.encrypt(info.PassWD, info.SEEDKEY);
                    }
                    setting.SaveAppSetting("ENT_CODE", parts[0]);
                    setting.SaveAppSetting("USER_CODE", parts[1]);
                    setting.SaveAppSetting("PASSWD", parts[2]);
                    parentForm = (FrmMain)base.ParentForm;
                    parentForm.linkLabel1.Links.Clear();
                    // The link target carries the three credentials, each encoded by myencode and
                    // joined with "%20", as the iqsasstsession query value.
                    parentForm.linkLabel1.Links.Add(0, parentForm.linkLabel1.Text.Length, info.HOME_PAGE + "/login.do?iqsasstsession=" + this.myencode(info.EntCode) + "%20" + this.myencode(info.UserCode) + "%20" + this.myencode(info.PassWD));
                    if (task == 1)
                    {
                        control = new UCSend();
                    }
                    else if (task == 2)
                    {
                        control = new UCReceive();
                    }
                    else if (task == 3)
                    {
                        control = new UCRegister();
                    }
                    else if (task == 4)
                    {
                        control = new UCConfig();
                    }
                    // The chosen task's control replaces this panel inside FrmMain.
                    parentForm.SwitchUserControl(control);
                }
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Closes the whole host form, not just this panel.
            base.ParentForm.Close();
        }

        /// <summary>
        /// Turns each character into its numeric code plus 3, left-padded with zeros to six digits.
        /// For "AB", 'A' (65) becomes "000068" and 'B' (66) becomes "000069", giving
        /// "000068000069"; null input is passed through commFunction.ChangeNull first.
        /// </summary>
        private string myencode(string instring)
        {
            char paddingChar = '0';
            int totalWidth = 6;
            int offset = 3;
            StringBuilder builder = new StringBuilder(100);
            foreach (char ch in commFunction.ChangeNull(instring).ToCharArray())
            {
                // Adding an int to a char gives an int, so ToString yields decimal digits rather
                // than a character.
                builder.Append((ch + offset).ToString().PadLeft(totalWidth, paddingChar));
            }
            return builder.ToString();
        }
    }
}
