/*
 * The main window of the configurator. Main loads four application settings into IRC4Settings,
 * then runs the form. Menu handlers replace the slot array pConfigIRC through SetConfiguration.
 * That method enables the Save, Check, Download and Test Pattern items and refills the slot combo,
 * whose selection change redraws the slot through ShowSlot. The check handler runs
 * SyntaxicAnalyser over all slots, then LIGenerator slot by slot. Every worker reports through
 * MessageIHM into the status list.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Configuration;
using System.Collections.Specialized;

using IRC4.Structures;
using IRC4.Analyser;
using IRC4.LIManager;
using IRC4.FileManager;
using IRC4.Settings;

namespace IRC4.Forms
{
	/// <summary>
	/// Main window: its menu reaches each job; the selected slot is shown with its relays, its LI
	/// code and its MPS symbols, and the messages of every step are listed below.
	/// </summary>
	public class MainFrm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MainMenu MainMenu;
		private System.Windows.Forms.MenuItem MnuFile;
		private System.Windows.Forms.MenuItem MnuImportFiles;
		private System.Windows.Forms.MenuItem MnuOpen;
		private System.Windows.Forms.MenuItem MnuSave;
		private System.Windows.Forms.MenuItem MnuExit;
		private System.Windows.Forms.MenuItem MnuTools;
		private System.Windows.Forms.MenuItem MnuCheck;
		private System.Windows.Forms.MenuItem MnuDownload;
		private System.Windows.Forms.MenuItem MnuImportBoard;
		private System.Windows.Forms.MenuItem MnuTestPattern;
		private System.Windows.Forms.MenuItem MnuSettings;
		private System.Windows.Forms.MenuItem MnuHelp;
		private System.Windows.Forms.MenuItem MnuAbout;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox CmbSlot;
		private System.Windows.Forms.ListView LstVM600;
		private System.Windows.Forms.TreeView TvLICode;
		private System.Windows.Forms.TreeView TvMPS;
		private System.Windows.Forms.ListView LstStatus;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		///Configuration of every IRC4 slot
		private IRC_Config[] pConfigIRC;

		public MainFrm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The program's start: the settings file is loaded into IRC4Settings first.
		/// </summary>
		[STAThread]
		static void Main()
		{
			// The settings are loaded before Application.Run, so IRC4Settings is already filled
			// when any dialog opened from the menu reads it.
			LoadSettings(ConfigurationSettings.AppSettings);
			Application.Run(new MainFrm());
		}

		/// <summary>
		/// Loads the four keys of the configuration file into IRC4Settings.
		/// </summary>
		public static void LoadSettings(NameValueCollection AppSettings)
		{
			IRC4Settings.DefaultMPSDirectory = AppSettings["MPSDefaultDirectory"];
			IRC4Settings.DefaultVM600Directory = AppSettings["VM600DefaultDirectory"];
			// Convert.ToByte turns a missing key (null) into 0. It throws when the text is not a
			// number from 0 to 255.
			IRC4Settings.SerialPort = Convert.ToByte(AppSettings["SerialPort"]);
			// Any value other than exactly "1", including a missing key, leaves advanced mode off.
			IRC4Settings.AdvancedMode = AppSettings["AdvancedMode"] == "1";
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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.MainMenu = new System.Windows.Forms.MainMenu();
			this.MnuFile = new System.Windows.Forms.MenuItem();
			this.MnuImportFiles = new System.Windows.Forms.MenuItem();
			this.MnuOpen = new System.Windows.Forms.MenuItem();
			this.MnuSave = new System.Windows.Forms.MenuItem();
			this.MnuExit = new System.Windows.Forms.MenuItem();
			this.MnuTools = new System.Windows.Forms.MenuItem();
			this.MnuCheck = new System.Windows.Forms.MenuItem();
			this.MnuDownload = new System.Windows.Forms.MenuItem();
			this.MnuImportBoard = new System.Windows.Forms.MenuItem();
			this.MnuTestPattern = new System.Windows.Forms.MenuItem();
			this.MnuSettings = new System.Windows.Forms.MenuItem();
			this.MnuHelp = new System.Windows.Forms.MenuItem();
			this.MnuAbout = new System.Windows.Forms.MenuItem();
			this.label1 = new System.Windows.Forms.Label();
			this.CmbSlot = new System.Windows.Forms.ComboBox();
			this.LstVM600 = new System.Windows.Forms.ListView();
			this.TvLICode = new System.Windows.Forms.TreeView();
			this.TvMPS = new System.Windows.Forms.TreeView();
			this.LstStatus = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.SuspendLayout();
			// 
			// MainMenu
			// 
			this.MainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.MnuFile,
																					 this.MnuTools,
																					 this.MnuHelp});
			// 
			// MnuFile
			// 
			this.MnuFile.Index = 0;
			this.MnuFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					this.MnuImportFiles,
																					this.MnuOpen,
																					this.MnuSave,
																					this.MnuExit});
			this.MnuFile.Text = "File";
			// 
			// MnuImportFiles
			// 
			this.MnuImportFiles.Index = 0;
			this.MnuImportFiles.Text = "Import Configuration Files...";
			this.MnuImportFiles.Click += new System.EventHandler(this.MnuImportFiles_Click);
			// 
			// MnuOpen
			// 
			this.MnuOpen.Index = 1;
			this.MnuOpen.Text = "Open Configuration...";
			this.MnuOpen.Click += new System.EventHandler(this.MnuOpen_Click);
			// 
			// MnuSave
			// 
			this.MnuSave.Enabled = false;
			this.MnuSave.Index = 2;
			this.MnuSave.Text = "Save Configuration...";
			this.MnuSave.Click += new System.EventHandler(this.MnuSave_Click);
			// 
			// MnuExit
			// 
			this.MnuExit.Index = 3;
			this.MnuExit.Text = "Exit";
			this.MnuExit.Click += new System.EventHandler(this.MnuExit_Click);
			// 
			// MnuTools
			// 
			this.MnuTools.Index = 1;
			this.MnuTools.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.MnuCheck,
																					 this.MnuDownload,
																					 this.MnuImportBoard,
																					 this.MnuTestPattern,
																					 this.MnuSettings});
			this.MnuTools.Text = "Tools";
			// 
			// MnuCheck
			// 
			this.MnuCheck.Enabled = false;
			this.MnuCheck.Index = 0;
			this.MnuCheck.Text = "Check Syntax and Generate LI Code";
			this.MnuCheck.Click += new System.EventHandler(this.MnuCheck_Click);
			// 
			// MnuDownload
			// 
			this.MnuDownload.Enabled = false;
			this.MnuDownload.Index = 1;
			this.MnuDownload.Text = "Download To Board...";
			this.MnuDownload.Click += new System.EventHandler(this.MnuDownload_Click);
			// 
			// MnuImportBoard
			// 
			this.MnuImportBoard.Index = 2;
			this.MnuImportBoard.Text = "Import From Board...";
			this.MnuImportBoard.Click += new System.EventHandler(this.MnuImportBoard_Click);
			// 
			// MnuTestPattern
			// 
			this.MnuTestPattern.Enabled = false;
			this.MnuTestPattern.Index = 3;
			this.MnuTestPattern.Text = "Test Pattern...";
			this.MnuTestPattern.Click += new System.EventHandler(this.MnuTestPattern_Click);
			// 
			// MnuSettings
			// 
			this.MnuSettings.Index = 4;
			this.MnuSettings.Text = "Settings...";
			this.MnuSettings.Click += new System.EventHandler(this.MnuSettings_Click);
			// 
			// MnuHelp
			// 
			this.MnuHelp.Index = 2;
			this.MnuHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					this.MnuAbout});
			this.MnuHelp.Text = "Help";
			// 
			// MnuAbout
			// 
			this.MnuAbout.Index = 0;
			this.MnuAbout.Text = "About...";
			this.MnuAbout.Click += new System.EventHandler(this.MnuAbout_Click);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(88, 21);
			this.label1.TabIndex = 0;
			this.label1.Text = "IRC4 Slot :";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// CmbSlot
			// 
			this.CmbSlot.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.CmbSlot.Location = new System.Drawing.Point(104, 8);
			this.CmbSlot.Name = "CmbSlot";
			this.CmbSlot.Size = new System.Drawing.Size(136, 21);
			this.CmbSlot.TabIndex = 1;
			this.CmbSlot.SelectedIndexChanged += new System.EventHandler(this.CmbSlot_SelectedIndexChanged);
			// 
			// LstVM600
			// 
			this.LstVM600.FullRowSelect = true;
			this.LstVM600.GridLines = true;
			this.LstVM600.Location = new System.Drawing.Point(8, 40);
			this.LstVM600.Name = "LstVM600";
			this.LstVM600.Size = new System.Drawing.Size(400, 264);
			this.LstVM600.TabIndex = 2;
			this.LstVM600.View = System.Windows.Forms.View.Details;
			// 
			// TvLICode
			// 
			this.TvLICode.Location = new System.Drawing.Point(416, 40);
			this.TvLICode.Name = "TvLICode";
			this.TvLICode.Size = new System.Drawing.Size(184, 264);
			this.TvLICode.TabIndex = 3;
			// 
			// TvMPS
			// 
			this.TvMPS.Location = new System.Drawing.Point(608, 40);
			this.TvMPS.Name = "TvMPS";
			this.TvMPS.Size = new System.Drawing.Size(176, 264);
			this.TvMPS.TabIndex = 4;
			// 
			// LstStatus
			// 
			this.LstStatus.BackColor = System.Drawing.Color.Black;
			this.LstStatus.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						this.columnHeader1});
			this.LstStatus.ForeColor = System.Drawing.Color.Lime;
			this.LstStatus.Location = new System.Drawing.Point(8, 312);
			this.LstStatus.Name = "LstStatus";
			this.LstStatus.Size = new System.Drawing.Size(776, 136);
			this.LstStatus.TabIndex = 5;
			this.LstStatus.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Messages";
			this.columnHeader1.Width = 771;
			// 
			// MainFrm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.DarkGray;
			this.ClientSize = new System.Drawing.Size(792, 456);
			this.Controls.Add(this.LstStatus);
			this.Controls.Add(this.TvMPS);
			this.Controls.Add(this.TvLICode);
			this.Controls.Add(this.LstVM600);
			this.Controls.Add(this.CmbSlot);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Menu = this.MainMenu;
			this.Name = "MainFrm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "IRC4 Configurator";
			this.ResumeLayout(false);

		}
		#endregion

		#region User Event function
		private void MnuImportFiles_Click(object sender, System.EventArgs e)
		{
			// pConfigIRC is null here until a configuration has been loaded. The form takes the
			// dialog's configuration only when the dialog returns OK.
			ImportFiles Dlg = new ImportFiles(pConfigIRC);
			if (Dlg.ShowDialog(this) == DialogResult.OK)
				SetConfiguration(Dlg.GetIRCConfig);
		}

		private void MnuOpen_Click(object sender, System.EventArgs e)
		{
			ConfFileManager FileManager = new ConfFileManager();
			FileManager.MessageIHMEvent += new MessageIHMManager(MessageIHM);
			// Opened starts as the current array and is passed by ref. pConfigIRC is reassigned
			// only when ImportConfiguration returns true.
			IRC_Config[] Opened = pConfigIRC;
			if (FileManager.ImportConfiguration(ref Opened))
				SetConfiguration(Opened);
		}

		private void MnuSave_Click(object sender, System.EventArgs e)
		{
			ConfFileManager FileManager = new ConfFileManager();
			FileManager.MessageIHMEvent += new MessageIHMManager(MessageIHM);
			// Save is enabled only by SetConfiguration, so pConfigIRC is set by the time this
			// runs.
			FileManager.SaveConfiguration(pConfigIRC);
		}

		private void MnuExit_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Checks the equations of every slot, then generates the LI code of each slot.
		/// </summary>
		private void MnuCheck_Click(object sender, System.EventArgs e)
		{
			SyntaxicAnalyser Analyser = new SyntaxicAnalyser(pConfigIRC);
			Analyser.MessageIHMEvent += new MessageIHMManager(MessageIHM);
			Analyser.MessageToRelay += new SyntaxicAnalyser.DlgMessageIHMAnalyser(MessageToRelay);
			Analyser.Analyse();
			// pConfigIRC takes the analyser's array whatever Analyse returns, so every slot goes
			// on to generation.
			pConfigIRC = Analyser.GetIRCConfig;

			LIGenerator Generator = new LIGenerator();
			Generator.MessageIHMEvent += new MessageIHMManager(MessageIHM);
			for (int i = 0; i < pConfigIRC.Length; i++)
				Generator.GenerateLICode(ref pConfigIRC[i]);
			// The selected slot is redrawn so that its new LI code tree appears.
			ShowSlot();
		}

		private void MnuDownload_Click(object sender, System.EventArgs e)
		{
			new DownloadFrm(pConfigIRC).ShowDialog(this);
		}

		private void MnuImportBoard_Click(object sender, System.EventArgs e)
		{
			ImportForm Dlg = new ImportForm(false);
			if (Dlg.ShowDialog(this) == DialogResult.OK)
				SetConfiguration(new IRC_Config[] { Dlg.GetIRCConfigImported });
		}

		private void MnuTestPattern_Click(object sender, System.EventArgs e)
		{
			// This item is enabled only after SetConfiguration has selected index 0, so
			// SelectedIndex is a valid array index.
			new TestPattern(pConfigIRC[CmbSlot.SelectedIndex]).ShowDialog(this);
		}

		private void MnuSettings_Click(object sender, System.EventArgs e)
		{
			new Settings().ShowDialog(this);
		}

		private void MnuAbout_Click(object sender, System.EventArgs e)
		{
			new AboutFrm().ShowDialog(this);
		}

		private void CmbSlot_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			ShowSlot();
		}
		#endregion

		#region Display function
		/// <summary>
		/// Takes a new configuration and lists its slots.
		/// </summary>
		private void SetConfiguration(IRC_Config[] ConfigIRC)
		{
			pConfigIRC = ConfigIRC;
			// The chained assignment enables all four items that need a loaded configuration.
			MnuSave.Enabled = MnuCheck.Enabled = MnuDownload.Enabled = MnuTestPattern.Enabled = true;
			CmbSlot.Items.Clear();
			// The combo is filled in array order, so a combo index is also an index into
			// pConfigIRC.
			for (int i = 0; i < pConfigIRC.Length; i++)
				CmbSlot.Items.Add("Slot " + pConfigIRC[i].VM600.SlotNumber.ToString());
			// Clear leaves the selection at -1, so setting 0 raises SelectedIndexChanged and
			// ShowSlot runs. An empty array makes this line throw, so at least one slot is
			// required.
			CmbSlot.SelectedIndex = 0;
		}

		/// <summary>
		/// Shows the selected slot: its relays, its LI code once generated and its MPS symbols.
		/// </summary>
		private void ShowSlot()
		{
			IRC_Config Slot = pConfigIRC[CmbSlot.SelectedIndex];
			TvLICode.Nodes.Clear();
			TvMPS.Nodes.Clear();
			try
			{
				// An exception from any of the three displays is caught below and listed as an
				// error message, not thrown out of the handler.
				new XCelManager().StructToListView(Slot, LstVM600);
				// Only relay 0 is tested. Its LICodeArray stays null until LIGenerator has
				// produced code for the slot.
				if (Slot.VM600.RelayConfig[0].LICodeArray != null)
				{
					LIGenerator Generator = new LIGenerator();
					Generator.MessageIHMEvent += new MessageIHMManager(MessageIHM);
					Generator.StructToTreeView(Slot, ref TvLICode);
				}
				// The MPS tree is drawn only when both the OC bus and the raw bus are filled.
				if (Slot.MPS.OCBus != null && Slot.MPS.RawBus != null)
					new MPSFileManager().MPSStructToTreeView(Slot, TvMPS);
			}
			catch (Exception Err)
			{
				MessageIHM(Err.Message, true);
			}
		}

		/// <summary>
		/// Adds a message to the list; errors are shown in red.
		/// </summary>
		private void MessageIHM(string Message, bool Error)
		{
			LstStatus.Items.Add(Message);
			if (Error)
				LstStatus.Items[LstStatus.Items.Count - 1].BackColor = Color.Red;
			// Scrolls the list so the newest message is visible.
			LstStatus.EnsureVisible(LstStatus.Items.Count - 1);
		}

		/// <summary>
		/// An analyser error, with the slot and the relay it concerns.
		/// </summary>
		private void MessageToRelay(string Message, bool Error, byte SlotNumber, byte RelayNumber)
		{
			// SlotNumber is an index into pConfigIRC and RelayNumber an index into its
			// RelayConfig, while the text shows the VM600 slot number. For example, index 0
			// holding VM600 slot 5 gives "Slot 5, <output tag> : <message>".
			MessageIHM("Slot " + pConfigIRC[SlotNumber].VM600.SlotNumber.ToString() + ", "
				+ pConfigIRC[SlotNumber].VM600.RelayConfig[RelayNumber].OutputTag + " : " + Message, Error);
		}
		#endregion
	}
}
