/*
 * Builds the sign-in dialog: user and masked password text boxes with their labels, a certificate
 * label, a single-select checkbox list view in details view, and OK and Cancel buttons, with text,
 * check, selection, column-width, closing and shown handlers wired; Dispose frees the component
 * container, then the base form.
 */
#pragma warning disable 109
#pragma warning disable 1591

namespace PelvoVo
{
	partial class FormBasicAuth
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			// Skipped when disposing is false, since then only unmanaged cleanup should run.
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.buttonOk = new System.Windows.Forms.Button();
			this.labelUser = new System.Windows.Forms.Label();
			this.labelPassword = new System.Windows.Forms.Label();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.textBoxUser = new System.Windows.Forms.TextBox();
			this.textBoxPassword = new System.Windows.Forms.TextBox();
			this.labelCertificate = new System.Windows.Forms.Label();
			this.listViewCertificate = new System.Windows.Forms.ListView();
			this.SuspendLayout();
			
			// buttonOk
			this.buttonOk.Location = new System.Drawing.Point(369, 585);
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.Size = new System.Drawing.Size(326, 55);
			this.buttonOk.TabIndex = 6;
			this.buttonOk.Text = "&OK";
			this.buttonOk.UseVisualStyleBackColor = true;
			this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
			
			// labelUser
			this.labelUser.AutoSize = true;
			this.labelUser.Location = new System.Drawing.Point(19, 30);
			this.labelUser.Name = "labelUser";
			this.labelUser.Size = new System.Drawing.Size(110, 25);
			this.labelUser.TabIndex = 0;
			this.labelUser.Text = "Username";
			
			// labelPassword
			this.labelPassword.AutoSize = true;
			this.labelPassword.Location = new System.Drawing.Point(19, 126);
			this.labelPassword.Name = "labelPassword";
			this.labelPassword.Size = new System.Drawing.Size(106, 25);
			this.labelPassword.TabIndex = 2;
			this.labelPassword.Text = "Password";
			
			// buttonCancel
			this.buttonCancel.Location = new System.Drawing.Point(24, 585);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(326, 55);
			this.buttonCancel.TabIndex = 7;
			this.buttonCancel.Text = "&Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			
			// textBoxUser
			this.textBoxUser.Location = new System.Drawing.Point(24, 69);
			this.textBoxUser.Name = "textBoxUser";
			this.textBoxUser.Size = new System.Drawing.Size(671, 31);
			this.textBoxUser.TabIndex = 1;
			this.textBoxUser.WordWrap = false;
			this.textBoxUser.TextChanged += new System.EventHandler(this.textBoxUser_TextChanged);
			
			// textBoxPassword
			this.textBoxPassword.Location = new System.Drawing.Point(24, 165);
			this.textBoxPassword.Name = "textBoxPassword";
			this.textBoxPassword.PasswordChar = '*';
			this.textBoxPassword.Size = new System.Drawing.Size(671, 31);
			this.textBoxPassword.TabIndex = 3;
			this.textBoxPassword.WordWrap = false;
			this.textBoxPassword.TextChanged += new System.EventHandler(this.textBoxPassword_TextChanged);
			
			// labelCertificate
			this.labelCertificate.AutoSize = true;
			this.labelCertificate.Location = new System.Drawing.Point(19, 222);
			this.labelCertificate.Name = "labelCertificate";
			this.labelCertificate.Size = new System.Drawing.Size(232, 25);
			this.labelCertificate.TabIndex = 4;
			this.labelCertificate.Text = "Client X.509 Certificate";
			
			// listViewCertificate
			this.listViewCertificate.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.listViewCertificate.CheckBoxes = true;
			this.listViewCertificate.FullRowSelect = true;
			this.listViewCertificate.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.listViewCertificate.HideSelection = false;
			this.listViewCertificate.LabelWrap = false;
			this.listViewCertificate.Location = new System.Drawing.Point(24, 261);
			this.listViewCertificate.MultiSelect = false;
			this.listViewCertificate.Name = "listViewCertificate";
			this.listViewCertificate.ShowGroups = false;
			this.listViewCertificate.Size = new System.Drawing.Size(671, 296);
			this.listViewCertificate.TabIndex = 5;
			this.listViewCertificate.UseCompatibleStateImageBehavior = false;
			this.listViewCertificate.View = System.Windows.Forms.View.Details;
			this.listViewCertificate.ColumnWidthChanging += new System.Windows.Forms.ColumnWidthChangingEventHandler(this.listViewCertificate_ColumnWidthChanging);
			this.listViewCertificate.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.listViewCertificate_ItemCheck);
			this.listViewCertificate.SelectedIndexChanged += new System.EventHandler(this.listViewCertificate_SelectedIndexChanged);
			
			// FormBasicAuth
			this.AutoScaleDimensions = new System.Drawing.SizeF(12F, 25F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(722, 670);
			this.Controls.Add(this.listViewCertificate);
			this.Controls.Add(this.textBoxPassword);
			this.Controls.Add(this.textBoxUser);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.labelCertificate);
			this.Controls.Add(this.labelPassword);
			this.Controls.Add(this.labelUser);
			this.Controls.Add(this.buttonOk);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormBasicAuth";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Basic Auth";
			this.TopMost = true;
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormBasicAuth_FormClosing);
			this.Shown += new System.EventHandler(this.FormBasicAuth_Shown);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		private System.Windows.Forms.Button buttonOk;
		private System.Windows.Forms.Label labelUser;
		private System.Windows.Forms.Label labelPassword;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.TextBox textBoxUser;
		private System.Windows.Forms.TextBox textBoxPassword;
		private System.Windows.Forms.Label labelCertificate;
		private System.Windows.Forms.ListView listViewCertificate;
	}
}
