/*
 * Builds the token dialog: a code text box, a label, and OK and Cancel buttons, with click,
 * text-change, closing and shown handlers wired on a fixed, topmost, centred window; Dispose frees
 * the component container, then the base form.
 */
#pragma warning disable 109
#pragma warning disable 1591

namespace PelvoVo
{
	partial class Form2FactorAuth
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
			// Only managed disposal touches the container; a finalizer-driven call (disposing
			// false) skips it.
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
			this.labelToken = new System.Windows.Forms.Label();
			this.Cancel = new System.Windows.Forms.Button();
			this.textBoxToken = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			
			// buttonOk
			this.buttonOk.Location = new System.Drawing.Point(302, 245);
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.Size = new System.Drawing.Size(262, 55);
			this.buttonOk.TabIndex = 1;
			this.buttonOk.Text = "&OK";
			this.buttonOk.UseVisualStyleBackColor = true;
			this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
			
			// labelToken
			this.labelToken.AutoSize = true;
			this.labelToken.Location = new System.Drawing.Point(19, 29);
			this.labelToken.Name = "labelToken";
			this.labelToken.Size = new System.Drawing.Size(129, 25);
			this.labelToken.TabIndex = 3;
			this.labelToken.Text = "Token Code";
			
			// Cancel
			this.Cancel.Location = new System.Drawing.Point(24, 245);
			this.Cancel.Name = "Cancel";
			this.Cancel.Size = new System.Drawing.Size(262, 55);
			this.Cancel.TabIndex = 2;
			this.Cancel.Text = "&Cancel";
			this.Cancel.UseVisualStyleBackColor = true;
			this.Cancel.Click += new System.EventHandler(this.Cancel_Click);
			
			// textBoxToken
			this.textBoxToken.Location = new System.Drawing.Point(24, 69);
			this.textBoxToken.Name = "textBoxToken";
			this.textBoxToken.Size = new System.Drawing.Size(540, 31);
			this.textBoxToken.TabIndex = 0;
			this.textBoxToken.WordWrap = false;
			this.textBoxToken.TextChanged += new System.EventHandler(this.textBoxToken_TextChanged);
			
			// Form2FactorAuth
			this.AutoScaleDimensions = new System.Drawing.SizeF(12F, 25F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(589, 325);
			this.Controls.Add(this.textBoxToken);
			this.Controls.Add(this.Cancel);
			this.Controls.Add(this.labelToken);
			this.Controls.Add(this.buttonOk);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Form2FactorAuth";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "2Factor Auth";
			this.TopMost = true;
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form2FactorAuth_FormClosing);
			this.Shown += new System.EventHandler(this.Form2FactorAuth_Shown);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		private System.Windows.Forms.Button buttonOk;
		private System.Windows.Forms.Label labelToken;
		private System.Windows.Forms.Button Cancel;
		private System.Windows.Forms.TextBox textBoxToken;
	}
}
