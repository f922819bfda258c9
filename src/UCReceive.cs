/*
 * A Windows Forms panel that lists transfer batches from a query web service and downloads the
 * checked ones into a local database. On load it picks a connection string, fills the
 * download-state combo and the refresh-interval spinner, then starts a timer. The Query button,
 * each timer tick and the end of every download all re-query through InitDownloadList, which does
 * nothing until load sets blInitDownloadList. A download fetches each checked batch's packets by
 * flow number, saves each one through BtoBi, and then acknowledges it to the service through
 * SaveBack.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using iQSAsst.QueryService;

namespace iQSAsst
{
	public class UCReceive : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ProgressBar progressBar1;
		private System.Windows.Forms.TextBox tbxComposeBatchID;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Button btnReceive;
		private System.Windows.Forms.ColumnHeader columnHeader4;
		private System.Windows.Forms.ListView listView2;
		private System.Windows.Forms.ComboBox cbx_packets_download;
		private System.Windows.Forms.Button btnQuery;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.Timer timer1;
		private System.Windows.Forms.DomainUpDown domainUpDown1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Set only after load finds a connection string. While it is false, InitDownloadList
		/// returns at once, so the Query button does nothing if load bailed out.
		/// </summary>
		private bool blInitDownloadList = false;
		private string DBConnectString = "";
		public UCReceive()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			int i = 0;
			Control ctrl = null;

			// Moves every control except the picture box onto it, so they draw over its image. The
			// index only advances past the picture box: setting Parent removes the control from
			// this.Controls, which shifts the next control down into slot i.
			while (i<this.Controls.Count)
			{
				ctrl = this.Controls[i];
				if(ctrl.Name.Equals(this.pictureBox1.Name))
				{
					i++;
					continue;
				}
				ctrl.Parent = this.pictureBox1;

			}
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
                    components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.tbxComposeBatchID = new System.Windows.Forms.TextBox();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.btnQuery = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.btnReceive = new System.Windows.Forms.Button();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.listView2 = new System.Windows.Forms.ListView();
            this.cbx_packets_download = new System.Windows.Forms.ComboBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.label1 = new System.Windows.Forms.Label();
            this.domainUpDown1 = new System.Windows.Forms.DomainUpDown();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.label2 = new System.Windows.Forms.Label();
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
            // columnHeader2
            // 
            this.columnHeader2.Text = "生产企业名称";
            this.columnHeader2.Width = 160;
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(216, 76);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(184, 23);
            this.progressBar1.TabIndex = 9;
            this.progressBar1.Tag = "";
            this.toolTip1.SetToolTip(this.progressBar1, "显示组批信息下载进度。");
            // 
            // tbxComposeBatchID
            // 
            this.tbxComposeBatchID.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.tbxComposeBatchID.Location = new System.Drawing.Point(16, 36);
            this.tbxComposeBatchID.MaxLength = 20;
            this.tbxComposeBatchID.Name = "tbxComposeBatchID";
            this.tbxComposeBatchID.Size = new System.Drawing.Size(144, 23);
            this.tbxComposeBatchID.TabIndex = 1;
            this.tbxComposeBatchID.Tag = "";
            this.tbxComposeBatchID.Text = "";
            this.toolTip1.SetToolTip(this.tbxComposeBatchID, "请输入查询组批号。");
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "组批号";
            this.columnHeader1.Width = 100;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "发送企业名称";
            this.columnHeader3.Width = 190;
            // 
            // btnQuery
            // 
            this.btnQuery.BackColor = System.Drawing.Color.Transparent;
            this.btnQuery.Location = new System.Drawing.Point(275, 28);
            this.btnQuery.Name = "btnQuery";
            this.btnQuery.Size = new System.Drawing.Size(104, 32);
            this.btnQuery.TabIndex = 4;
            this.btnQuery.Tag = "";
            this.btnQuery.Text = "查询(&Q)";
            this.toolTip1.SetToolTip(this.btnQuery, "查询组批信息。");
            this.btnQuery.Click += new System.EventHandler(this.btnQuery_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.BackColor = System.Drawing.Color.Transparent;
            this.btnCancel.Location = new System.Drawing.Point(414, 68);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(80, 32);
            this.btnCancel.TabIndex = 6;
            this.btnCancel.Tag = "";
            this.btnCancel.Text = "返回(&C)";
            this.toolTip1.SetToolTip(this.btnCancel, "取消当前操作，退出当前窗口。");
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // label5
            // 
            this.label5.BackColor = System.Drawing.Color.Transparent;
            this.label5.Location = new System.Drawing.Point(168, 12);
            this.label5.Name = "label5";
            this.label5.Text = "选择组批(&X)：";
             this.label5.TabIndex=2;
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
            // btnReceive
            // 
            this.btnReceive.BackColor = System.Drawing.Color.Transparent;
            this.btnReceive.Location = new System.Drawing.Point(392, 28);
            this.btnReceive.Name = "btnReceive";
            this.btnReceive.Size = new System.Drawing.Size(104, 32);
            this.btnReceive.TabIndex = 5;
            this.btnReceive.Tag = "";
            this.btnReceive.Text = "下载信息(&S)";
            this.toolTip1.SetToolTip(this.btnReceive, "下载指定组批信息。");
            this.btnReceive.Click += new System.EventHandler(this.btnReceive_Click);
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "流水号";
            this.columnHeader4.Width = 0;
            // 
            // listView2
            // 
            this.listView2.CheckBoxes = true;
            this.listView2.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                                                                                         this.columnHeader1,
                                                                                         this.columnHeader2,
                                                                                         this.columnHeader3,
                                                                                         this.columnHeader4});
            this.listView2.FullRowSelect = true;
            this.listView2.Location = new System.Drawing.Point(16, 108);
            this.listView2.Name = "listView2";
            this.listView2.Size = new System.Drawing.Size(480, 272);
            this.listView2.TabIndex = 8;
            this.listView2.Tag = "";
            this.toolTip1.SetToolTip(this.listView2, "显示生产企业或货代公司发送过来的组批信息，在本地报检时需要下载信息。");
            this.listView2.View = System.Windows.Forms.View.Details;
            // 
            // cbx_packets_download
            // 
            this.cbx_packets_download.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbx_packets_download.Location = new System.Drawing.Point(168, 36);
            this.cbx_packets_download.Name = "cbx_packets_download";
            this.cbx_packets_download.Size = new System.Drawing.Size(96, 22);
            this.cbx_packets_download.TabIndex = 3;
            this.cbx_packets_download.Tag = "";
            this.toolTip1.SetToolTip(this.cbx_packets_download, "请选择下载范围。");
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Location = new System.Drawing.Point(16, 80);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(80, 23);
            this.label1.TabIndex = 11;
            this.label1.Text = "刷新间隔：";
            this.toolTip1.SetToolTip(this.label1, "间隔单位是分钟，为0是系统就不再自动刷新数据。");
            // 
            // domainUpDown1
            // 
            this.domainUpDown1.Location = new System.Drawing.Point(96, 72);
            this.domainUpDown1.Name = "domainUpDown1";
            this.domainUpDown1.ReadOnly = true;
            this.domainUpDown1.Size = new System.Drawing.Size(40, 23);
            this.domainUpDown1.TabIndex = 10;
            this.domainUpDown1.SelectedItemChanged += new System.EventHandler(this.domainUpDown1_SelectedItemChanged);
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // label2
            // 
            this.label2.BackColor = System.Drawing.Color.Transparent;
            this.label2.Location = new System.Drawing.Point(136, 80);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(80, 23);
            this.label2.TabIndex = 12;
            this.label2.Text = "下载进度：";
            // 
            // UCReceive
            // 
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.domainUpDown1);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.tbxComposeBatchID);
            this.Controls.Add(this.btnQuery);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.btnReceive);
            this.Controls.Add(this.listView2);
            this.Controls.Add(this.cbx_packets_download);
            this.Controls.Add(this.pictureBox1);
            this.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.World, ((System.Byte)(134)));
            this.ForeColor = System.Drawing.Color.White;
            this.Location = new System.Drawing.Point(59, 19);
            this.Name = "UCReceive";
            this.Size = new System.Drawing.Size(512, 392);
            this.Load += new System.EventHandler(this.UCReceive_Load);
            this.ResumeLayout(false);

        }
		#endregion

		private void UCReceive_Load(object sender, System.EventArgs e)
		{
			// Assumes the hosting form is FrmMain; any other parent makes this cast throw.
			this.pictureBox1.Image = ((FrmMain) this.ParentForm).pictureBox1.Image;
			// Tries connection configuration 2 first, then 1. If both are blank, load stops here:
			// the flag stays false, the combo stays empty and the timer never starts.
			this.DBConnectString = new ClsDBConfig().getConnectString(2);
			if(DBConnectString == null || DBConnectString.Trim().Length < 1)      
			{
				this.DBConnectString = new ClsDBConfig().getConnectString(1);
				if(DBConnectString == null || DBConnectString.Trim().Length < 1)
				{
					MessageBox.Show(this,"无法连接示例电子申报系统数据库，请首先配置系统参数！","提示信息",MessageBoxButtons.OK,MessageBoxIcon.Information);
					return;
				}
			}
			
			this.cbx_packets_download.Items.Add("未下载");
			this.cbx_packets_download.Items.Add("已下载");
			// Index 0 is "not downloaded" and index 1 is "downloaded"; InitDownloadList maps them
			// to the service flags "0000" and "1000".
			this.cbx_packets_download.SelectedIndex = 0;
			blInitDownloadList = true;
			InitDownloadList();
			for(int i=5; i<61; i++)
			{
				this.domainUpDown1.Items.Add(i.ToString());
			}
			// The items are now "0", "5" through "60". Index 6 selects "10". Setting the index
			// raises SelectedItemChanged, which already sets the timer to 10 minutes.
			this.domainUpDown1.Items.Insert(0, "0");
			this.domainUpDown1.SelectedIndex = 6;
			timer1.Enabled = true;
			timer1.Interval = 10*60*1000;   // 10分钟刷新一次数据
			timer1.Start();
		}

		private void btnQuery_Click(object sender, System.EventArgs e)
		{
			InitDownloadList();
		}

		private void btnReceive_Click(object sender, System.EventArgs e)
		{
			if(this.listView2.CheckedItems.Count <= 0)
				return;
			if(this.DBConnectString == null || this.DBConnectString.Trim().Length < 1)
				return;
			this.progressBar1.Minimum = 1;
			// Each packet that is both saved and acknowledged steps the bar by 3. For example, 2
			// checked batches give Maximum 6; from 1 the bar goes to 4, then is clamped at 6.
			this.progressBar1.Maximum = this.listView2.CheckedItems.Count*3;
			this.progressBar1.Value = 1;
			this.progressBar1.Step = 3;   // 有三个步骤:1.底层下载 2.入库 3.状态置1

			bool blExistError = false;
			string strErrMsg = "";
			string[] strMessages = null;
			string[] transferXmlLists = null;
			string[] resultList = null;
			ArrayList saveBack = null;
			BtoBi bobj = null;
			ISMPServiceService isd = null;

			this.Cursor = Cursors.WaitCursor;
			try
			{
				saveBack = new ArrayList();
				resultList = new string[1];
				bobj = new BtoBi();
				bobj.SetStrConn = DBConnectString;
				isd = new ISMPServiceService();
				if (ClsWebProxy.UseWebProxy()) {
					isd.Proxy = ClsWebProxy.myProxy;
				}
				foreach(ListViewItem lvi in this.listView2.CheckedItems)
				{
					transferXmlLists = null;
					// Sub-item 3 is the zero-width flow-number column. A blank flow number marks
					// an error and skips the item.
					resultList[0] = commFunction.ChangeNull(lvi.SubItems[3].Text);
					if(resultList[0].Length < 1)
					{
						blExistError = true;
						continue;
					}
					transferXmlLists = isd.downTransFile(resultList);
					// A null or empty array, or a blank first entry, means nothing came back for
					// this batch.
					if(transferXmlLists == null || transferXmlLists.GetUpperBound(0) < 0 || transferXmlLists[0] == null || transferXmlLists[0].Trim().Length<1)
					{
						blExistError = true;
						continue;
					}
					for(int i=0; i<transferXmlLists.Length; i++)
					{
						strMessages = null;
						saveBack.Clear();
						bobj.SetStrXmlMessage = "";
						// Fields are: 0, the packet ID to acknowledge; 1 and 2, the arguments to
						// SaveXmlMessageToData; 3, the XML body. An entry with fewer than four
						// fields throws, which ends the whole loop in the catch below.
						strMessages = transferXmlLists[i].Split('|');
						bobj.SetStrXmlMessage = strMessages[3].Trim();      // 把从底层取出来的信息放入BtoBi.strXmlMessage成员里面
						strErrMsg = bobj.SaveXmlMessageToData(strMessages[1].Trim(), strMessages[2].Trim());     // 入库
						if(strErrMsg.Trim().Length < 1)  // 入库成功
						{
							// saveBack is cleared for every entry, so each packet is acknowledged
							// alone, right after its own save succeeds.
							saveBack.Add(strMessages[0]);
							if(SaveBack(saveBack))  // 发送成功标志
							{
								progressBar1.PerformStep();
							}
							else
							{
								blExistError = true;
							}
						}
						else       // 入库失败
						{
							blExistError = true;
							continue;
						}
					}
										
				}
			}
			catch(Exception ex)
			{
				blExistError = true;
				Logger.error(ex);
			}
			// One error on any item shows the failure message, even though earlier packets may
			// already be saved and acknowledged.
			this.Cursor = Cursors.Default;
			if(!blExistError)
			{
				MessageBox.Show(this,"组批数据下载成功！","提示信息",MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			else
			{
				MessageBox.Show(this,"组批数据下载失败！","错误信息",MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			this.InitDownloadList();
		}
		
		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			((FrmMain) this.ParentForm).SwitchUserControl(new UCLogin());
		}

		private void InitDownloadList()
		{
			if(blInitDownloadList == false)
				return;
			this.tbxComposeBatchID.Text = this.tbxComposeBatchID.Text.Trim();
			string d_flag = "";
			string[] conditions = null;
			string[] listTemp = null;
			string[] listFind = null;

			ISMPServiceService isd = null;
			d_flag = cbx_packets_download.SelectedIndex.ToString();
			if(d_flag.Equals("0"))
			{
				d_flag = "0000";   //查询未下载的
			}
				
			else if(d_flag.Equals("1"))
			{
				d_flag = "1000";  //查询已下载的
				// A downloaded batch can only be looked up by its batch ID. With the timer
				// running, this message box appears on every tick while the box is empty.
				if(this.tbxComposeBatchID.Text.Length < 1)   // 查询已下载的必须输入组批号
				{
					MessageBox.Show(this,"查询已下载组批必须输入组批号！","提示信息",MessageBoxButtons.OK, MessageBoxIcon.Information);
					return;
				}
			}  
			int i;
			try
			{
				// The service expects the enterprise ID, then the state flag, then the batch ID,
				// which may be blank when searching undownloaded batches.
				conditions = new string[3] {"","",""};
				conditions[0] = SystemInfo.getInstance().EnterpriseID;
				conditions[1] = d_flag;   
				conditions[2] = this.tbxComposeBatchID.Text;
				// Cleared before the call, so a failed query leaves the list empty; the exception
				// is only logged.
				this.listView2.Items.Clear();
				isd = new ISMPServiceService();
				if (ClsWebProxy.UseWebProxy()) {
					isd.Proxy = ClsWebProxy.myProxy;
				}
				listTemp = isd.searchTransFile(conditions);

				if(listTemp != null && listTemp.Length > 0)
				{
					for(i=0; i<listTemp.Length; i++)
					{ //生产企业|组批号|发送企业|flowNo
						// Each row is split on '|'; the manufacturer and the batch ID swap places
						// to follow the list's columns: batch ID, manufacturer, sender, flow number.
						listFind = listTemp[i].Split('|');
						string strProducer = listFind[0];
						listFind[0] = listFind[1];
						listFind[1] = strProducer;
						this.listView2.Items.Add(new ListViewItem(listFind));
					}
				}
			}
			catch(Exception ex)
			{
				Logger.error(ex);
			}
			
		}
		/// <summary>
		/// Acknowledges each non-blank packet ID through account, one call per ID. Any reply other
		/// than "0" makes the result false, but the loop keeps going; an exception also gives
		/// false. A null or empty list counts as success.
		/// </summary>
		private bool SaveBack(ArrayList arrl)
		{
			if(arrl == null || arrl.Count < 1)
				return true;
			bool blTest = true;
			string[] saveBackPackets = null;
			string strResult = "";

			ISMPServiceService isd = null;
			try
			{
				isd = new ISMPServiceService();
				if (ClsWebProxy.UseWebProxy())
				{
					isd.Proxy = ClsWebProxy.myProxy;
				}
				for(int i=0; i<arrl.Count; i++)
				{
					if(arrl[i] == null)
						continue;
					saveBackPackets = new string[1];
					saveBackPackets[0] = (string) arrl[i];
					saveBackPackets[0] = saveBackPackets[0].Trim();
					if(saveBackPackets[0].Length < 1)
						continue;
					strResult = isd.account(saveBackPackets);
					if(strResult == null || strResult.Trim()!= "0")
					{
						blTest = false;
						continue;
					}
				} 
			}
			catch(Exception e)
			{
				blTest = false;
				Logger.error(e);
			} 
			return blTest;
		}

		private void timer1_Tick(object sender, System.EventArgs e)
		{
			this.InitDownloadList();
		}

		private void domainUpDown1_SelectedItemChanged(object sender, System.EventArgs e)
		{
			// Index 0 is the inserted "0" item, which turns automatic refresh off.
			if(this.domainUpDown1.SelectedIndex == 0)
			{
				this.timer1.Stop();
				this.timer1.Enabled = false;
			}
			else
			{
				this.timer1.Enabled = true;
				// Minutes are turned into milliseconds. For example, "15" gives 15*60*1000 =
				// 900000. The product is computed as int, so 60 minutes (3600000) does not
				// overflow.
				this.timer1.Interval = System.Convert.ToInt16(this.domainUpDown1.SelectedItem.ToString())*60*1000;
				this.timer1.Start();
			}
		}
	}
}
