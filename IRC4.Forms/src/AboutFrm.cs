/*
 * Shows an about dialog whose two version labels are filled once, in the constructor, by reading
 * file version data from the running process. The constructor looks up processes sharing the
 * current process name and uses the first one returned. It takes the product version of one named
 * library module and of the main module, then disposes every process object it obtained. The Close
 * button only closes the form.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;


namespace IRC4.Forms
{	
	/// <summary>
	/// About Form.
	/// </summary>
	public class AboutFrm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label Lbl_HMIVersion;
		private System.Windows.Forms.Label Lbl_LibVersion;
		private System.Windows.Forms.Button BtnClose;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Label _LblPN;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		#region Constructors and Destructors
		/// <summary>
		/// Constructor
		/// Initialisation of the About IHM
		/// </summary>
		public AboutFrm()
		{	
			
			InitializeComponent();

			//Retrieve Version
			Process[] awardproc = Process.GetProcessesByName( Process.GetCurrentProcess().ProcessName );

			// Only the first process in the array is inspected; its module list includes every DLL
			// loaded into it.
			ProcessModuleCollection procmodcoll = awardproc[0].Modules;

			foreach (ProcessModule procmod in procmodcoll)
			{
				// The module name match ignores case; if no module matches, Lbl_LibVersion keeps
				// its designer text.
				if ( string.Equals(procmod.ModuleName, "irc4configuratorlib.dll", StringComparison.OrdinalIgnoreCase) )
				{
					Lbl_LibVersion.Text = procmod.FileVersionInfo.ProductVersion;
				}
			}

			Lbl_HMIVersion.Text = awardproc[0].MainModule.FileVersionInfo.ProductVersion;

			// Each Process object from GetProcessesByName is disposed here, after both labels have
			// been set from the first one.
			foreach (Process proc in awardproc)
				proc.Dispose();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The container is disposed only when disposing is true and it exists; the base call
			// runs in both cases.
			if( disposing )
			if(components != null)
				components.Dispose();
			
			base.Dispose( disposing );
		}
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AboutFrm));
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.Lbl_HMIVersion = new System.Windows.Forms.Label();
			this.Lbl_LibVersion = new System.Windows.Forms.Label();
			this.BtnClose = new System.Windows.Forms.Button();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this._LblPN = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(200, 40);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(168, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "IRC4 Configurator HMI Version :";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(200, 64);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(200, 16);
			this.label2.TabIndex = 1;
			this.label2.Text = "IRC4 Configurator Library Version :";
			// 
			// Lbl_HMIVersion
			// 
			this.Lbl_HMIVersion.Location = new System.Drawing.Point(360, 40);
			this.Lbl_HMIVersion.Name = "Lbl_HMIVersion";
			this.Lbl_HMIVersion.Size = new System.Drawing.Size(112, 16);
			this.Lbl_HMIVersion.TabIndex = 2;
			this.Lbl_HMIVersion.Text = "label3";
			// 
			// Lbl_LibVersion
			// 
			this.Lbl_LibVersion.Location = new System.Drawing.Point(376, 64);
			this.Lbl_LibVersion.Name = "Lbl_LibVersion";
			this.Lbl_LibVersion.Size = new System.Drawing.Size(96, 16);
			this.Lbl_LibVersion.TabIndex = 3;
			this.Lbl_LibVersion.Text = "label3";
			// 
			// BtnClose
			// 
			this.BtnClose.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.BtnClose.Location = new System.Drawing.Point(416, 120);
			this.BtnClose.Name = "BtnClose";
			this.BtnClose.Size = new System.Drawing.Size(96, 24);
			this.BtnClose.TabIndex = 4;
			this.BtnClose.Text = "Close";
			this.BtnClose.Click += new System.EventHandler(this.BtnClose_Click);
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(16, 8);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(176, 136);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBox1.TabIndex = 5;
			this.pictureBox1.TabStop = false;
			// 
			// _LblPN
			// 
			this._LblPN.Location = new System.Drawing.Point(200, 16);
			this._LblPN.Name = "_LblPN";
			this._LblPN.Size = new System.Drawing.Size(184, 16);
			this._LblPN.TabIndex = 6;
			this._LblPN.Text = "Part Number : 650-001-001-001";
			this._LblPN.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// AboutFrm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.LightGray;
			this.ClientSize = new System.Drawing.Size(522, 152);
			this.Controls.Add(this._LblPN);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.BtnClose);
			this.Controls.Add(this.Lbl_LibVersion);
			this.Controls.Add(this.Lbl_HMIVersion);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "AboutFrm";
			this.Opacity = 0.999;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "About IRC4 Configurator";
			this.ResumeLayout(false);

		}
		#endregion

		#region User Event functions
		/// <summary>
		/// User Function
		/// Close the form
		/// </summary>
		private void BtnClose_Click(object sender, System.EventArgs e)
		{
			Close();
		}
		#endregion
	}
}
