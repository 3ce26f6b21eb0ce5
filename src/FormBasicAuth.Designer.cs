#pragma warning disable 109
#pragma warning disable 1591

using System;

namespace PelvoVo
{
	public partial class FormBasicAuth : System.Windows.Forms.Form
	{
		private static void SelectListViewItem(System.Windows.Forms.ListView listView, int index, bool selected)
		{
			listView.Items[index].Selected = selected;
			listView.Items[index].Focused = selected;
		}

		private static void AutoResizeColumns(System.Windows.Forms.ListView listView)
		{
			foreach(System.Windows.Forms.ColumnHeader columnHeader in listView.Columns)
			{
				listView.AutoResizeColumn(columnHeader.Index, System.Windows.Forms.ColumnHeaderAutoResizeStyle.ColumnContent);
				var contentWidth = columnHeader.Width;
				listView.AutoResizeColumn(columnHeader.Index, System.Windows.Forms.ColumnHeaderAutoResizeStyle.HeaderSize);
				var headerWidth = columnHeader.Width;
				columnHeader.Width = Math.Max(contentWidth, headerWidth);
			}
		}

		private void LocateCertificate(string thumbprint)
		{
			if (!String.IsNullOrEmpty(thumbprint))
			{
				for (int i = 0; i < listViewCertificate.Items.Count; i++)
				{
					if (listViewCertificate.Items[i].SubItems[3].Text == thumbprint)
					{
						SelectListViewItem(listViewCertificate, i, true);
						listViewCertificate.Items[i].EnsureVisible();
						break;
					}
				}
			}
		}

		private void FillCertificates()
		{
			var currentUserCertificates = Program.GetCertificates(System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser);
			foreach (var cert in currentUserCertificates)
			{
				var item = new System.Windows.Forms.ListViewItem("User");
				item.SubItems.Add(Program.ExtractCertificateCN(cert.Subject));
				item.SubItems.Add(Program.ExtractCertificateCN(cert.Issuer));
				item.SubItems.Add(cert.Thumbprint);
				item.Tag = (int)System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser;
				this.listViewCertificate.Items.Add(item);
			}

			var localMachineCertificates = Program.GetCertificates(System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine);
			foreach (var cert in localMachineCertificates)
			{
				var item = new System.Windows.Forms.ListViewItem("Computer");
				item.SubItems.Add(Program.ExtractCertificateCN(cert.Subject));
				item.SubItems.Add(Program.ExtractCertificateCN(cert.Issuer));
				item.SubItems.Add(cert.Thumbprint);
				item.Tag = (int)System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine;
				this.listViewCertificate.Items.Add(item);
			}
		}
		System.Collections.Generic.Dictionary<string, string> UserCertificates = new System.Collections.Generic.Dictionary<string, string>();
		System.Collections.Generic.Dictionary<string, string> SystemCertificates = new System.Collections.Generic.Dictionary<string, string>();

		public FormBasicAuth()
		{
			this.InitializeComponent();
			this.Icon = PelvoVo.Properties.Resources.logo;

			if (!Program.RequireUsername)
			{
				this.labelUser.Visible = false;
				this.textBoxUser.Visible = false;
				this.labelPassword.Visible = false;
				this.textBoxPassword.Visible = false;
			}
			else
			{
				this.textBoxUser.Text = Program.Username;

				var userImg = new System.Windows.Forms.PictureBox();
				this.Controls.Add(userImg);
				userImg.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
				userImg.Image = PelvoVo.Properties.Resources.user;
				userImg.Location = new System.Drawing.Point(this.labelUser.Left, this.labelUser.Top);
				this.labelUser.Location = new System.Drawing.Point(userImg.Right + 1, userImg.Top + (userImg.Height - this.labelUser.Height) / 2);

				var passwordImg = new System.Windows.Forms.PictureBox();
				this.Controls.Add(passwordImg);
				passwordImg.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
				passwordImg.Image = PelvoVo.Properties.Resources.password;
				passwordImg.Location = new System.Drawing.Point(this.labelPassword.Left, this.labelPassword.Top);
				this.labelPassword.Location = new System.Drawing.Point(passwordImg.Right + 1, passwordImg.Top + (passwordImg.Height - this.labelPassword.Height) / 2);
			}

			if (!Program.RequireCertificate)
			{
				this.labelCertificate.Visible = false;
				this.listViewCertificate.Visible = false;

				var panel = new System.Windows.Forms.Panel
				{
					Top = this.textBoxPassword.Bottom + this.textBoxPassword.Height * 2,
					Height = 1,
					Width = this.Width,
					BackColor = System.Drawing.Color.LightGray,
					Dock = System.Windows.Forms.DockStyle.None,
				};
				this.Controls.Add(panel);
				var buttonOkTop = buttonOk.Top;
				this.buttonOk.Top = panel.Top + this.textBoxPassword.Height/2;
				this.buttonCancel.Top = panel.Top + this.textBoxPassword.Height/2;
				this.Height += this.buttonOk.Top - buttonOkTop;
			}
			else
			{
				if(!Program.RequireUsername)
				{
					this.labelCertificate.Top = this.labelUser.Top;

					var bottom = this.listViewCertificate.Bottom;
					this.listViewCertificate.Top = this.textBoxUser.Top;
					this.listViewCertificate.Height = bottom - this.listViewCertificate.Top;
				}

				var certificateImg = new System.Windows.Forms.PictureBox();
				this.Controls.Add(certificateImg);
				certificateImg.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
				certificateImg.Image = PelvoVo.Properties.Resources.certificate;
				certificateImg.Location = new System.Drawing.Point(this.labelCertificate.Left, this.labelCertificate.Top);
				this.labelCertificate.Location = new System.Drawing.Point(certificateImg.Right + 1, certificateImg.Top + (certificateImg.Height - this.labelCertificate.Height) / 2);

				this.ButtonViewCertificate = new FlatButton();
				this.Controls.Add(this.ButtonViewCertificate);
				this.ButtonViewCertificate.Click += new System.EventHandler(this.ButtonViewCertificate_Click);
				this.ButtonViewCertificate.Enabled = false;
				this.ButtonViewCertificate.Cursor = System.Windows.Forms.Cursors.Hand;
				this.ButtonViewCertificate.Image = PelvoVo.Properties.Resources.viewcert;
				this.ButtonViewCertificate.Location = new System.Drawing.Point(this.listViewCertificate.Right - this.ButtonViewCertificate.Image.Width - 1,
					this.labelCertificate.Top);
				this.ButtonViewCertificate.Size = new System.Drawing.Size(this.ButtonViewCertificate.Image.Width + 1, this.ButtonViewCertificate.Image.Height);

				this.listViewCertificate.Columns.Insert(0, "Store", 1);
				this.listViewCertificate.Columns.Insert(1, "Issued To", 1);
				this.listViewCertificate.Columns.Insert(2, "Issued By", 1);
				this.listViewCertificate.Columns.Insert(3, "", 1);

				this.FillCertificates();
				this.LocateCertificate(Program.CertificateThumbprint);
				AutoResizeColumns(this.listViewCertificate);
				this.listViewCertificate.Columns[3].Width = 1;
			}

			this.AcceptButton = this.buttonOk;
			this.buttonOk.Enabled = false;
			this.UpdateWindowText();
			this.CountdownTimer = new System.Windows.Forms.Timer {
				Interval = 1000
			};
			this.CountdownTimer.Tick += new System.EventHandler(this.CountdownTimer_Tick);
			this.CountdownTimer.Start();
		}

		bool AllowChangeCheckStatus;
		private System.Windows.Forms.Timer CountdownTimer;
		private FlatButton ButtonViewCertificate;

		private void ButtonViewCertificate_Click(object sender, System.EventArgs e)
		{
			if(this.listViewCertificate.SelectedIndices.Count == 1)
			{
				var idx = this.listViewCertificate.SelectedIndices[0];
				this.listViewCertificate.EnsureVisible(idx);
				this.listViewCertificate.Update();
				var item = this.listViewCertificate.Items[idx];
				var storeLocation = (int)item.Tag == (int)System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser ?
					System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser :
					System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine;
				Program.ShowCertificateDetail(this.Handle, storeLocation, item.SubItems[1].Text, item.SubItems[2].Text);
			}
		}

		private void UpdateWindowText()
		{
			string text = Program.Description + " ";
			string s = Program.Timeout > 1 ? "s" : "";
			text += "(" + System.Convert.ToString(Program.Timeout) + " second" + s + ")";
			this.Text = text;
		}

		private void CountdownTimer_Tick(object sender, EventArgs e)
		{
			Program.Timeout--;
			this.UpdateWindowText();

			if(Program.Timeout == 0)
			{
				Log.Write("Program.FCT_AUTH_TIMEOUT");
				Environment.Exit(Program.FCT_AUTH_TIMEOUT);
			}
		}

		private void buttonOk_Click(object sender, System.EventArgs e)
		{
			var exit_code = Program.FCT_AUTH_SUCCEED;
			var hMap = Win.Api.MapViewOfFile(new IntPtr(uint.Parse(Program.Receiver)),
				Win.Api.FILE_MAP_WRITE,
				0, 0, IntPtr.Zero);
			if (hMap == IntPtr.Zero)
			{
				Log.Write("simple auth, Program.FCT_AUTH_RESPOND_FAILED");
				exit_code = Program.FCT_AUTH_CHANNEL_NOTREADY;
			}
			else
			{
				var data = textBoxUser.Text + "\n" + textBoxPassword.Text + "\n";
				if(Program.RequireCertificate && this.listViewCertificate.SelectedIndices.Count == 1)
				{
					var idx = this.listViewCertificate.SelectedIndices[0];
					var item = this.listViewCertificate.Items[idx];
					var thumbprint = item.SubItems[3].Text;
					var json = string.Format("{{\"source\":{0},\"thumbprint\":\"{1}\"}}", (int)item.Tag, thumbprint);
					data += json;
				}
				var key = System.Text.Encoding.UTF8.GetBytes(Program.Receiver);
				data = Program.EncryptString(data, key);
				var data_buffer = System.Text.Encoding.UTF8.GetBytes(data);
				System.Runtime.InteropServices.Marshal.Copy(data_buffer, 0, hMap, data_buffer.Length);
				Win.Api.UnmapViewOfFile(hMap);
				Log.Write("Program.FCT_AUTH_SUCCEED");
			}
			Environment.Exit(exit_code);
		}

		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			Log.Write("Program.FCT_AUTH_CANCELLED_BY_USER");
			Environment.Exit(Program.FCT_AUTH_CANCELLED_BY_USER);
		}

		private void UpdateButtonOk()
		{
			var userGiven = (!Program.RequireUsername
				|| this.textBoxUser.Text.Length > 0);
			var passwordGiven= (!Program.RequireUsername
				|| this.textBoxPassword.Text.Length > 0);
			var certificateSelected= (!Program.RequireCertificate
				|| this.listViewCertificate.SelectedIndices.Count > 0);
			this.buttonOk.Enabled = userGiven && passwordGiven && certificateSelected;
		}

		private void textBoxUser_TextChanged(object sender, System.EventArgs e)
		{
			UpdateButtonOk();
		}

		private void textBoxPassword_TextChanged(object sender, System.EventArgs e)
		{
			UpdateButtonOk();
		}

		private void listViewCertificate_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			UpdateButtonOk();

			var idx = -1;
			if (this.listViewCertificate.SelectedIndices.Count == 1)
			{
				idx = this.listViewCertificate.SelectedIndices[0];
			}
			this.AllowChangeCheckStatus = true;
			for (int i=0; i< this.listViewCertificate.Items.Count; i++)
			{
				this.listViewCertificate.Items[i].Checked = i == idx;
			}
			this.AllowChangeCheckStatus = false;
			this.ButtonViewCertificate.Enabled = this.listViewCertificate.SelectedIndices.Count > 0;
		}

		private void listViewCertificate_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
		{
			if(AllowChangeCheckStatus)
			{
				return;
			}

			if(this.listViewCertificate.SelectedIndices.Count == 1 && this.listViewCertificate.SelectedIndices[0]== e.Index)
			{
				e.NewValue = e.CurrentValue;
				return;
			}

			for(int i = 0; i < this.listViewCertificate.Items.Count; i++)
			{
				SelectListViewItem(this.listViewCertificate, i, i == e.Index);
			}
			this.ButtonViewCertificate.Enabled = this.listViewCertificate.SelectedIndices.Count > 0;
		}

		private void FormBasicAuth_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			if (e.CloseReason == System.Windows.Forms.CloseReason.UserClosing)
			{
				Log.Write("Program.FCT_AUTH_CANCELLED_BY_USER");
				Environment.Exit(Program.FCT_AUTH_CANCELLED_BY_USER);
			}
		}

		private void listViewCertificate_ColumnWidthChanging(object sender, System.Windows.Forms.ColumnWidthChangingEventArgs e)
		{
			e.Cancel = true;
			e.NewWidth = this.listViewCertificate.Columns[e.ColumnIndex].Width;
		}

		private void FormBasicAuth_Shown(object sender, System.EventArgs e)
		{
			this.Activate();
			if(Program.RequireUsername)
			{
				if(this.textBoxUser.Text.Length > 0)
				{
					this.textBoxPassword.Focus();
				}
				else
				{
					this.textBoxUser.Focus();
				}
			}
			else
			{
				this.listViewCertificate.Focus();
			}
		}
	}

	public class FlatButton : System.Windows.Forms.Button
	{
		public FlatButton()
		{
			this.TabStop = false;
			this.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.FlatAppearance.BorderSize = 0;
			this.FlatAppearance.MouseOverBackColor = this.BackColor;
			this.FlatAppearance.MouseDownBackColor = this.BackColor;
		}
		protected override void OnMouseEnter(EventArgs e)
		{
		}

		protected override void OnMouseLeave(EventArgs e)
		{
		}
	}
}
