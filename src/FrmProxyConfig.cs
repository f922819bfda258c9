/*
 * Edits and saves the web-service proxy settings (host, port, user, password, domain) through
 * ClsAppSetting. The form loads the stored values when it opens. On save it trims the input,
 * requires a host and builds a WebProxy with ClsWebProxy.CreateProxy. It then calls
 * testcommunicate through that proxy and writes the settings back only when the server echoes the
 * product version. With KeyPreview on, the form sees key presses before the focused control and
 * turns Enter into Tab.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace iQSAsst
{
	public class FrmProxyConfig : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnSave;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox tbx_Port;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.TextBox tbx_Pass;
		private System.Windows.Forms.TextBox tbx_User;
		private System.Windows.Forms.TextBox tbx_Domain;
		private System.Windows.Forms.TextBox tbx_Host;
		/// <summary>
		/// 必需的设计器变量。
		/// </summary>
		private System.ComponentModel.Container components = null;

		public FrmProxyConfig()
		{
			//
			// Windows 窗体设计器支持所必需的
			//
			InitializeComponent();
		}
		/// <summary>
		/// 清理所有正在使用的资源。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows 窗体设计器生成的代码
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnSave = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.tbx_Host = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.tbx_Port = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.tbx_Pass = new System.Windows.Forms.TextBox();
			this.tbx_User = new System.Windows.Forms.TextBox();
			this.tbx_Domain = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// btnCancel
			// 
			this.btnCancel.BackColor = System.Drawing.Color.Transparent;
			this.btnCancel.ForeColor = System.Drawing.Color.White;
			this.btnCancel.Location = new System.Drawing.Point(240, 192);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(104, 32);
			this.btnCancel.TabIndex = 11;
			this.btnCancel.Tag = "";
			this.btnCancel.Text = "取消(&C)";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// btnSave
			// 
			this.btnSave.BackColor = System.Drawing.Color.Transparent;
			this.btnSave.ForeColor = System.Drawing.Color.White;
			this.btnSave.Location = new System.Drawing.Point(128, 192);
			this.btnSave.Name = "btnSave";
			this.btnSave.Size = new System.Drawing.Size(104, 32);
			this.btnSave.TabIndex = 10;
			this.btnSave.Tag = "";
			this.btnSave.Text = "保存(&O)";
			this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
			// 
			// label1
			// 
			this.label1.ForeColor = System.Drawing.SystemColors.Window;
			this.label1.Location = new System.Drawing.Point(13, 7);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(136, 23);
			this.label1.TabIndex = 0;
			this.label1.Text = "代理服务器地址(&H)";
			// 
			// tbx_Host
			// 
			this.tbx_Host.Location = new System.Drawing.Point(13, 32);
			this.tbx_Host.MaxLength = 50;
			this.tbx_Host.Name = "tbx_Host";
			this.tbx_Host.Size = new System.Drawing.Size(151, 23);
			this.tbx_Host.TabIndex = 1;
			this.tbx_Host.Tag = "";
			this.tbx_Host.Text = "";
			// 
			// label2
			// 
			this.label2.ForeColor = System.Drawing.SystemColors.Window;
			this.label2.Location = new System.Drawing.Point(192, 7);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(136, 23);
			this.label2.TabIndex = 2;
			this.label2.Text = "端口(&D)";
			// 
			// tbx_Port
			// 
			this.tbx_Port.Location = new System.Drawing.Point(192, 32);
			this.tbx_Port.MaxLength = 20;
			this.tbx_Port.Name = "tbx_Port";
			this.tbx_Port.Size = new System.Drawing.Size(151, 23);
			this.tbx_Port.TabIndex = 3;
			this.tbx_Port.Tag = "";
			this.tbx_Port.Text = "";
			// 
			// label3
			// 
			this.label3.ForeColor = System.Drawing.SystemColors.Window;
			this.label3.Location = new System.Drawing.Point(13, 120);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(136, 23);
			this.label3.TabIndex = 8;
			this.label3.Text = "域名或计算机名(&N)";
			// 
			// label4
			// 
			this.label4.ForeColor = System.Drawing.SystemColors.Window;
			this.label4.Location = new System.Drawing.Point(13, 64);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(136, 23);
			this.label4.TabIndex = 4;
			this.label4.Text = "用户名(&U)";
			// 
			// label5
			// 
			this.label5.ForeColor = System.Drawing.SystemColors.Window;
			this.label5.Location = new System.Drawing.Point(192, 64);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(136, 23);
			this.label5.TabIndex = 6;
			this.label5.Text = "用户密码(&P)";
			// 
			// tbx_Pass
			// 
			this.tbx_Pass.Location = new System.Drawing.Point(192, 88);
			this.tbx_Pass.MaxLength = 20;
			this.tbx_Pass.Name = "tbx_Pass";
			this.tbx_Pass.PasswordChar = '*';
			this.tbx_Pass.Size = new System.Drawing.Size(151, 23);
			this.tbx_Pass.TabIndex = 7;
			this.tbx_Pass.Tag = "";
			this.tbx_Pass.Text = "";
			// 
			// tbx_User
			// 
			this.tbx_User.Location = new System.Drawing.Point(13, 88);
			this.tbx_User.MaxLength = 50;
			this.tbx_User.Name = "tbx_User";
			this.tbx_User.Size = new System.Drawing.Size(151, 23);
			this.tbx_User.TabIndex = 5;
			this.tbx_User.Tag = "";
			this.tbx_User.Text = "";
			// 
			// tbx_Domain
			// 
			this.tbx_Domain.Location = new System.Drawing.Point(13, 144);
			this.tbx_Domain.MaxLength = 50;
			this.tbx_Domain.Name = "tbx_Domain";
			this.tbx_Domain.Size = new System.Drawing.Size(331, 23);
			this.tbx_Domain.TabIndex = 9;
			this.tbx_Domain.Tag = "";
			this.tbx_Domain.Text = "";
			// 
			// FrmProxyConfig
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(7, 16);
			this.BackColor = System.Drawing.Color.DarkKhaki;
			this.ClientSize = new System.Drawing.Size(359, 239);
			this.Controls.Add(this.tbx_Domain);
			this.Controls.Add(this.tbx_Pass);
			this.Controls.Add(this.tbx_User);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.tbx_Port);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.tbx_Host);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnSave);
			this.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(134)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FrmProxyConfig";
			this.ShowInTaskbar = false;
			this.Text = "代理服务器配置";
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FrmProxyConfig_KeyDown);
			this.Load += new System.EventHandler(this.FrmProxyConfig_Load);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Because KeyPreview is true this runs before the focused control sees the key; Enter is
		/// replaced by a Tab keystroke so it moves focus to the next control, and Handled keeps the
		/// Enter from reaching the control.
		/// </summary>
		private void FrmProxyConfig_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(e.KeyCode == Keys.Return)
			{
				SendKeys.Send("{tab}");
				e.Handled = true;
			}
		}

		private void FrmProxyConfig_Load(object sender, System.EventArgs e)
		{
			ClsAppSetting clsSetting = new ClsAppSetting();
			
			// Stored values are shown as read, untrimmed; the password box masks its text with
			// '*'.
			tbx_Host.Text = clsSetting.ReadAppSetting("WSProxyHost");
			tbx_Port.Text = clsSetting.ReadAppSetting("WSProxyPort");
			tbx_User.Text = clsSetting.ReadAppSetting("WSProxyUser");
			tbx_Pass.Text = clsSetting.ReadAppSetting("WSProxyPass");
			tbx_Domain.Text = clsSetting.ReadAppSetting("WSProxyDomain");
		}

		private void btnSave_Click(object sender, System.EventArgs e)
		{
			//去除输入字符串的前后空格符
			tbx_Host.Text = tbx_Host.Text.Trim();
			// The trimmed text is written back into the boxes, so the values that are validated,
			// tested and saved are the ones now on screen; the port stays text and is passed
			// unchecked to CreateProxy.
			tbx_Port.Text = tbx_Port.Text.Trim();
			tbx_User.Text = tbx_User.Text.Trim();
			tbx_Pass.Text = tbx_Pass.Text.Trim();
			tbx_Domain.Text = tbx_Domain.Text.Trim();
            if (tbx_Host.Text.Length < 1)
            {
                MessageBox.Show(this, "请输入代理服务器地址！", "提示信息", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            string[] echo = new string[]{Application.ProductVersion};
            string[] rsp = null;
            System.Net.WebProxy myProxy = null;

            QueryService.ISMPServiceService service = null;

            // Any exception from building the proxy or from the call is logged and swallowed,
            // leaving rsp null so the check below reports a configuration error.
            try
            {
                //生成代理服务器
                myProxy = ClsWebProxy.CreateProxy(tbx_Host.Text, tbx_Port.Text, tbx_User.Text, tbx_Pass.Text, tbx_Domain.Text);

                //尝试与服务器通讯
                service = new QueryService.ISMPServiceService();
                service.Proxy = myProxy;
                rsp = service.testcommunicate(echo);
            }
            catch (Exception ex)
            {
                // 地址无效或无法连接时同样按配置错误处理
                Logger.error(ex);
            }
            // Null reply, empty array, null first element or a different string all count as
            // failure; only an exact echo reaches the save.
            if (rsp == null || rsp.Length < 1 || rsp[0] == null || !rsp[0].Equals(echo[0]))
            {
                MessageBox.Show(this, "代理服务器配置错误，请重新配置！", "提示信息", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // Settings are saved only after a successful round trip, so a failed test leaves the
            // stored configuration unchanged.
            ClsAppSetting clsSetting = new ClsAppSetting();

			clsSetting.SaveAppSetting("WSProxyHost",tbx_Host.Text);
			clsSetting.SaveAppSetting("WSProxyPort",tbx_Port.Text);
			clsSetting.SaveAppSetting("WSProxyUser",tbx_User.Text);
			clsSetting.SaveAppSetting("WSProxyPass",tbx_Pass.Text);
			clsSetting.SaveAppSetting("WSProxyDomain",tbx_Domain.Text);

            MessageBox.Show(this, "代理服务器配置成功！", "提示信息", MessageBoxButtons.OK, MessageBoxIcon.Information);

			this.Close();
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
    }
}
