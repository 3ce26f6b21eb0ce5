#pragma warning disable 109
#pragma warning disable 1591

namespace PelvoVo
{
	public partial class Form2FactorAuth : System.Windows.Forms.Form
	{
		public Form2FactorAuth()
		{
			this.InitializeComponent();
			this.Icon = PelvoVo.Properties.Resources.logo;

			var tokenCodeImg = new System.Windows.Forms.PictureBox();
			this.Controls.Add(tokenCodeImg);
			tokenCodeImg.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			tokenCodeImg.Image = PelvoVo.Properties.Resources.tokencode;
			tokenCodeImg.Location = new System.Drawing.Point(this.labelToken.Left, this.labelToken.Top);
			this.labelToken.Location = new System.Drawing.Point(tokenCodeImg.Right + 1, tokenCodeImg.Top + (tokenCodeImg.Height - this.labelToken.Height) / 2);

			var panel = new System.Windows.Forms.Panel {
				Top = buttonOk.Top - (ClientSize.Height - buttonOk.Bottom),
				Height = 1,
				Width = this.Width,
				BackColor = System.Drawing.Color.LightGray,
				Dock = System.Windows.Forms.DockStyle.None,
			};
			this.Controls.Add(panel);

			this.AcceptButton = this.buttonOk;
			this.buttonOk.Enabled = false;
			this.textBoxToken.Text = Program.TokenString;
			this.UpdateWindowText();
			this.CountdownTimer = new System.Windows.Forms.Timer
			{
				Interval = 1000
			};
			this.CountdownTimer.Tick += new System.EventHandler(this.CountdownTimer_Tick);
			this.CountdownTimer.Start();
			Program.BringWindowToTop(this.Handle);
		}

		System.Windows.Forms.Timer CountdownTimer;
		private void UpdateWindowText()
		{
			string text = Program.Description + " ";
			string s = Program.Timeout > 1 ? "s" : "";
			text += "(" + System.Convert.ToString(Program.Timeout) + " second" + s + ")";
			this.Text = text;
		}

		private void CountdownTimer_Tick(object sender, System.EventArgs e)
		{
			Program.Timeout--;
			this.UpdateWindowText();

			if(Program.Timeout == 0)
			{
				Log.Write("Program.FCT_AUTH_TIMEOUT");
				System.Environment.Exit(Program.FCT_AUTH_TIMEOUT);
			}
		}

		private void buttonOk_Click(object sender, System.EventArgs e)
		{
			var exit_code = Program.FCT_AUTH_SUCCEED;
			var hMap = Win.Api.MapViewOfFile(new System.IntPtr(uint.Parse(Program.Receiver)),
				Win.Api.FILE_MAP_WRITE,
				0, 0, System.IntPtr.Zero);
			if (hMap == System.IntPtr.Zero)
			{
				Log.Write("2fa auth, Program.FCT_AUTH_RESPOND_FAILED");
				exit_code = Program.FCT_AUTH_CHANNEL_NOTREADY;
			}
			else
			{
				var key = System.Text.Encoding.UTF8.GetBytes(Program.Receiver);
				var data = Program.EncryptString(this.textBoxToken.Text, key);
				var data_buffer = System.Text.Encoding.UTF8.GetBytes(data);
				System.Runtime.InteropServices.Marshal.Copy(data_buffer, 0, hMap, data_buffer.Length);
				Win.Api.UnmapViewOfFile(hMap);
				Log.Write("Program.FCT_AUTH_SUCCEED");
			}
			System.Environment.Exit(exit_code);
		}

		private void Cancel_Click(object sender, System.EventArgs e)
		{
			Log.Write("Program.FCT_AUTH_CANCELLED_BY_USER");
			System.Environment.Exit(Program.FCT_AUTH_CANCELLED_BY_USER);
		}

		private void Form2FactorAuth_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			if (e.CloseReason == System.Windows.Forms.CloseReason.UserClosing)
			{
				Log.Write("Program.FCT_AUTH_CANCELLED_BY_USER");
				System.Environment.Exit(Program.FCT_AUTH_CANCELLED_BY_USER);
			}
		}

		private void textBoxToken_TextChanged(object sender, System.EventArgs e)
		{
			this.buttonOk.Enabled = !string.IsNullOrEmpty(this.textBoxToken.Text);
		}

		private void Form2FactorAuth_Shown(object sender, System.EventArgs e)
		{
			this.Activate();
			this.textBoxToken.Focus();
		}
	}
}
