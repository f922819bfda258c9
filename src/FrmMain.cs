/*
 * Hosts one task control at a time over a full-window background picture, starting with the login
 * control. Each task control replaces itself by calling SwitchUserControl on this form and copies
 * the form's background image into its own picture box in its Load handler.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;

namespace iQSAsst
{
    /// <summary>
    /// 主窗口：背景图 pictureBox1 上每次显示一个任务界面，底部的链接打开申报平台。
    /// </summary>
    public class FrmMain : System.Windows.Forms.Form
    {
        /// <summary>
        /// Public so task controls can borrow its Image. It is also the parent of linkLabel1 and of
        /// every hosted control.
        /// </summary>
        public System.Windows.Forms.PictureBox pictureBox1;
        public System.Windows.Forms.LinkLabel linkLabel1;
        private System.Windows.Forms.UserControl currentControl = null;
        private System.ComponentModel.Container components = null;

        public FrmMain()
        {
            InitializeComponent();
            SwitchUserControl(new UCLogin());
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

        #region Windows 窗体设计器生成的代码
        private void InitializeComponent()
        {
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            // 背景图缺失：用纯色空白图代替
            this.pictureBox1.Image = new System.Drawing.Bitmap(630, 460);
            System.Drawing.Graphics.FromImage(this.pictureBox1.Image).Clear(System.Drawing.Color.SteelBlue);
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(630, 460);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // linkLabel1
            // 
            this.linkLabel1.BackColor = System.Drawing.Color.Transparent;
            this.linkLabel1.LinkColor = System.Drawing.Color.White;
            this.linkLabel1.Location = new System.Drawing.Point(16, 432);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(200, 20);
            this.linkLabel1.TabIndex = 1;
            this.linkLabel1.Text = "登录申报平台";
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            this.pictureBox1.Controls.Add(this.linkLabel1);
            // 
            // FrmMain
            // 
            this.ClientSize = new System.Drawing.Size(630, 460);
            this.Controls.Add(this.pictureBox1);
            this.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(134)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "FrmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "iQSAsst 组批助手";
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// 用给定的任务界面替换当前显示的界面
        /// </summary>
        public void SwitchUserControl(System.Windows.Forms.UserControl control)
        {
            // The old control is removed and disposed before the new one is added, so callers must
            // pass a new instance each time rather than the one already shown.
            if (currentControl != null)
            {
                this.pictureBox1.Controls.Remove(currentControl);
                currentControl.Dispose();
            }
            currentControl = control;
            this.pictureBox1.Controls.Add(control);
        }

        private void linkLabel1_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // Launch failures are logged and swallowed, so the form stays open.
                Process.Start((string)e.Link.LinkData);
            }
            catch (Exception ex)
            {
                Logger.error(ex);
            }
        }
    }
}
