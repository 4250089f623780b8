/*
 * Reads a relay configuration from a board over a serial link into an IRC_Config, optionally adds
 * symbol names from a rack file, runs reverse generation, and closes with DialogResult.OK on
 * success. The Start button, or the Load handler in auto mode, calls ImportFromBoard. That reads
 * the slot number, then a logic and a reset equation for each of eight relays, then the inversion
 * map. FillRelayConfig places each equation reply into a sixteen-entry array on the shared
 * pConfigIRC. The Quit button is disabled while the link is busy, and every failure path
 * re-enables it.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Configuration;

using IRC4.Structures;
using IRC4.SerialLink;
using IRC4.Settings;
using IRC4.LIManager;
using IRC4.FileManager;

namespace IRC4.Forms
{
	/// <summary>
	/// The Import Form is used to import IRC4 configuration
	/// from an IRC4 connected board through serial link
	/// </summary>
	public class ImportForm : System.Windows.Forms.Form
	{
        private System.Windows.Forms.Button BtnStartImport;
        private System.Windows.Forms.ListView LstStatus;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ProgressBar PBar;
        private System.Windows.Forms.Button BtnQuit;

		/// <summary>
		/// The serial link is opened when the form is created; every path that leaves after an
		/// import calls KillAll to release it, and OnClosed does it however the form is closed.
		/// </summary>
		private Layer6Manager Remote = new Layer6Manager((int)IRC4Settings.SerialPort);
		private IRC_Config pConfigIRC = new IRC_Config();
        private System.Windows.Forms.OpenFileDialog OFD;
        private bool ImportationOK = false;
        private bool pAutoImport = false;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Constructor
		/// </summary>
		public ImportForm(bool AutoImport)
		{
            InitializeComponent();
            
            // The bar counts one step per equation read: eight relays times two equations gives
            // 16.
            PBar.Minimum = 0;
            PBar.Maximum = 16;
            pAutoImport = AutoImport;

            // In auto mode the Start button stays disabled, because ImportForm_Load starts the
            // import itself.
            if (!AutoImport)
            {
                BtnStartImport.Enabled = true;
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
					components.Dispose();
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
            this.BtnStartImport = new System.Windows.Forms.Button();
            this.LstStatus = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.PBar = new System.Windows.Forms.ProgressBar();
            this.BtnQuit = new System.Windows.Forms.Button();
            this.OFD = new System.Windows.Forms.OpenFileDialog();
            this.SuspendLayout();
            // 
            // BtnStartImport
            // 
            this.BtnStartImport.Enabled = false;
            this.BtnStartImport.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.BtnStartImport.Location = new System.Drawing.Point(16, 200);
            this.BtnStartImport.Name = "BtnStartImport";
            this.BtnStartImport.Size = new System.Drawing.Size(120, 24);
            this.BtnStartImport.TabIndex = 8;
            this.BtnStartImport.Text = "Start Import";
            this.BtnStartImport.Click += new System.EventHandler(this.BtnStartImport_Click);
            // 
            // LstStatus
            // 
            this.LstStatus.BackColor = System.Drawing.Color.Black;
            this.LstStatus.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                                                                                        this.columnHeader1});
            this.LstStatus.ForeColor = System.Drawing.Color.Lime;
            this.LstStatus.Location = new System.Drawing.Point(16, 40);
            this.LstStatus.Name = "LstStatus";
            this.LstStatus.Size = new System.Drawing.Size(592, 152);
            this.LstStatus.TabIndex = 7;
            this.LstStatus.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Status";
            this.columnHeader1.Width = 587;
            // 
            // PBar
            // 
            this.PBar.Location = new System.Drawing.Point(16, 8);
            this.PBar.Name = "PBar";
            this.PBar.Size = new System.Drawing.Size(592, 16);
            this.PBar.TabIndex = 6;
            // 
            // BtnQuit
            // 
            this.BtnQuit.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.BtnQuit.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.BtnQuit.Location = new System.Drawing.Point(528, 200);
            this.BtnQuit.Name = "BtnQuit";
            this.BtnQuit.Size = new System.Drawing.Size(80, 24);
            this.BtnQuit.TabIndex = 5;
            this.BtnQuit.Text = "Quit";
            this.BtnQuit.Click += new System.EventHandler(this.BtnQuit_Click);
            // 
            // ImportForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.Color.DarkGray;
            this.ClientSize = new System.Drawing.Size(624, 232);
            this.Controls.Add(this.BtnStartImport);
            this.Controls.Add(this.LstStatus);
            this.Controls.Add(this.PBar);
            this.Controls.Add(this.BtnQuit);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "ImportForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Import Configuration From IRC4 Board";
            this.Load += new System.EventHandler(this.ImportForm_Load);
            this.ResumeLayout(false);

        }
		#endregion

        /// <summary>
        /// Returns the same instance the import fills, so after a failed import it may hold only
        /// part of the configuration.
        /// </summary>
        public IRC_Config GetIRCConfigImported
        {
            get { return pConfigIRC; }
        }

        private void MessageIHM(string Message, bool Error)
        {
            // Each status line is stamped with the local time; error lines are then painted red.
            LstStatus.Items.Add(DateTime.Now + " : " + Message);
            
            if(Error)
                LstStatus.Items[LstStatus.Items.Count-1].BackColor = Color.Red;

            LstStatus.EnsureVisible(LstStatus.Items.Count - 1);
			// The import runs synchronously on the UI thread, so DoEvents is what lets the list
			// and progress bar repaint between serial commands.
			Application.DoEvents();
        }

        private void ShowError(
            IRC4Protocol.err      Error, 
            IRC4Protocol.TxResult TxStatus)
        {
            // Transport failures are checked before protocol error codes, so a timeout is reported
            // even when Error also carries a code. If no branch matches, nothing is logged, but
            // Quit is still re-enabled.
            if (TxStatus == IRC4Protocol.TxResult.TimeOutOccured)
                MessageIHM("TimeOut Occured.",true);	
            else if (TxStatus == IRC4Protocol.TxResult.AckWithNoResponse)
                MessageIHM("ACK Receive without Response.",true);	
            else if (Error == IRC4Protocol.err.InvalidData)
                MessageIHM("Response doesn't correspond to Command.",true);
            else if (Error == IRC4Protocol.err.WriteError)
                MessageIHM("Command Write Error Received.",true);	
            
            this.BtnQuit.Enabled = true;
            return;
        }

        private bool ImportFromBoard()
        {
            // Checked before Quit is disabled, so the user can still leave when the port did not
            // open.
            if (!Remote.SerialPortOk)
            {
                MessageIHM("Unable to open com port " + IRC4Settings.SerialPort, true);
                return false;
            }
            
            // Quit stays disabled during the transfer; each early return below re-enables it,
            // either directly or through ShowError.
            BtnQuit.Enabled = false;

            PBar.Value = 0;
            // A fresh array drops relay data from any earlier import. Index 2n-2 holds relay n's
            // logic equation and 2n-1 its reset equation.
            pConfigIRC.VM600.RelayConfig = new RelayConfiguration[16];
        
            MessageIHM("Retrieving IRC4 Slot Number...",false);
            IRC4Protocol.Result_SystemStatus_Read Res_SysStatus = Remote.Send_ReadStatus_Command();
            if (Res_SysStatus.Status      != IRC4Protocol.err.NoErrorDone || 
                Res_SysStatus.TxStatus != IRC4Protocol.TxResult.TxOK)
            { ShowError(Res_SysStatus.Status, Res_SysStatus.TxStatus); return false; }

            // Only the low byte of the status word is kept as the slot number.
            pConfigIRC.VM600.SlotNumber = (byte)((Res_SysStatus.StatusWord) & 0xFF);
            MessageIHM("IRC4 Slot Number : " + pConfigIRC.VM600.SlotNumber.ToString(), false);
    
            IRC4Protocol.Result_Configuration_Read Result;

            // Relays are numbered 1 to 8. Both equation reads must succeed for each relay, or the
            // whole import stops.
            for (byte i = 1; i < 9; i++)
            {
                MessageIHM("Retrieving LOGIC Equation Relay " + i.ToString() + " ...", false);

                Result = Remote.Send_ConfRead_Command(i, LogicalType.RLY_LOGIC);
                if (Result.Status      != IRC4Protocol.err.NoErrorDone || 
                    Result.TxStatus != IRC4Protocol.TxResult.TxOK)
                { ShowError(Result.Status, Result.TxStatus); return false; }

                MessageIHM("LOGIC Equation " + i.ToString() + " retrieve successfull.", false);

                // The array slot comes from the relay number inside the reply, not from the loop
                // counter i.
                if (!FillRelayConfig(Result))
                { BtnQuit.Enabled = true; return false; }
             
                PBar.Value++;

                MessageIHM("Retrieving RESET Equation Relay " + i.ToString() + " ...", false);

                Result = Remote.Send_ConfRead_Command(i, LogicalType.RLY_RESET);
                if (Result.Status      != IRC4Protocol.err.NoErrorDone || 
                    Result.TxStatus != IRC4Protocol.TxResult.TxOK)
                { ShowError(Result.Status, Result.TxStatus); return false; }

                MessageIHM("RESET Equation " + i.ToString() + " retrieve successfull.", false);

                if (!FillRelayConfig(Result))
                { BtnQuit.Enabled = true; return false; }
             
                PBar.Value++;
            }

            MessageIHM("Retrieving Inversion MAP...", false);
            IRC4Protocol.Result_InversionMap_Read Res_InvMAP = Remote.Send_InversionMapRead_Command();
            if (Res_InvMAP.Status       != IRC4Protocol.err.NoErrorDone || 
                Res_InvMAP.TxStatus  != IRC4Protocol.TxResult.TxOK)
            { ShowError(Res_InvMAP.Status, Res_InvMAP.TxStatus); return false; }

            // Both buses are copied unchanged from the board's reply.
            pConfigIRC.InversionMAP.OCBus = Res_InvMAP.OCBus;
            pConfigIRC.InversionMAP.RawBus = Res_InvMAP.RawBus;           

            MessageIHM("Inversion MAP retrieve successfull.", false);
            BtnQuit.Enabled = true;
            return true;
        }

        private bool FillRelayConfig(IRC4Protocol.Result_Configuration_Read Result)
        {
            byte i = 0;

            try
            {
                // The low nibble of the reply byte is the relay number, and bit 0x80 selects logic
                // (set) or reset (clear).
                i = (byte)(Result.RelayConfigurationByte & 0x0F);
                byte RelayNumber = i;

                LogicalType LogicType;
                if ((Result.RelayConfigurationByte & 0x80) == 0)
                {
                    // Example: byte 0x03 gives relay 3, reset, index 3*2-1 = 5. A relay number of
                    // 0 wraps to 255 in the byte cast, which lands outside the array.
                    i = (byte)(i * 2 - 1);
                    LogicType = LogicalType.RLY_RESET;
                }
                else
                {
                    // Example: byte 0x83 gives relay 3, logic, index 3*2-2 = 4. Relay numbers
                    // above 8 give indices of 16 or more, past the end of the array.
                    i = (byte)(i * 2 - 2);
                    LogicType = LogicalType.RLY_LOGIC;
                }

                this.pConfigIRC.VM600.RelayConfig[i].RelayNumber = RelayNumber;
                this.pConfigIRC.VM600.RelayConfig[i].LogicType   = LogicType;

                // Words are copied into a new list, so this entry does not share the reply's
                // collection.
                this.pConfigIRC.VM600.RelayConfig[i].LICodeArray = new System.Collections.ArrayList();
                foreach (LIWord CurWord in Result.LICodeData)
                {
                    this.pConfigIRC.VM600.RelayConfig[i].LICodeArray.Add(CurWord);                    
                }
                return true;
            }
            catch (Exception e)
            {
                // A reply that fits no relay slot fails the import.
                MessageIHM(e.Message,true);
                return false;
            }
        }

        private void BtnStartImport_Click(object sender, System.EventArgs e)
        {
            // Disabled before importing, so a failed import leaves only Quit available.
            BtnStartImport.Enabled = false;

            if(ImportFromBoard())
            {
                // Default symbols are loaded whether or not a rack file follows.
                FillMPSWithDefaultSymbols();
                if (!pAutoImport)
                {
                    if (MessageBox.Show("Would you like to load a MPS rack File?",
                        "Symbol Name Importation", MessageBoxButtons.YesNo, 
                        MessageBoxIcon.Question)	== DialogResult.Yes)
                    {
                        MPSFileManager MpsExtractor = new MPSFileManager();
				
                        OFD.Title            = "Choose your MPS Backplane File...";
                        OFD.Filter           = "MPS Rack File (*.rck)|*.rck";
                        OFD.InitialDirectory = ConfigurationSettings.AppSettings["MPSDefaultDirectory"];
				
                        if (OFD.ShowDialog() == DialogResult.OK)
                        {
                            int i_MPS_Return = MpsExtractor.ExtractRackData(OFD.FileName, 
                                (int)pConfigIRC.VM600.SlotNumber);
                            // Codes 0 and 3 both count as success. Codes 1 and 2 are logged as
                            // errors, any other code is ignored, and in every case the import
                            // carries on.
                            switch (i_MPS_Return)
                            {
                                case 0 :
                                case 3 :
                                    this.pConfigIRC.MPS = MpsExtractor.GetMPSConfigStruct;
                                    this.pConfigIRC.FillMPSDictionnary();
                                    MessageIHM("Imported Data From MPS Backplane File Ok.", false);
                                    break;

                                case 1:
                                    MessageIHM("Error Occured During MPS Backplane File Reading.", true);
                                    break;

                                case 2:
                                    MessageIHM("Invalid IRC4 Slot Number.", true);
                                    break;
                            }
                        }
                    }
                }

                // Marked OK even when no rack file was loaded or the file failed, so reverse
                // generation always runs after a successful board read.
                pConfigIRC.MPS.StatusOK = true;
                MessageIHM("Reverse Generation In Progress...", false);
                LIGenerator Generator = new LIGenerator();
                // Passed by ref so the generator can update or replace the configuration that the
                // property hands out.
                Generator.ReverseGeneration(ref pConfigIRC);
                MessageIHM("Reverse Generation Done.", false);
                pConfigIRC.FillHeaderWithDefault();  
                // Set before closing so the caller sees DialogResult.OK together with a
                // configuration that has gone through reverse generation.
                ImportationOK = true;
                this.Remote.KillAll();
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        /// <summary>
        /// This function will initialise the MPS Dictionnary
        /// with the list of default symbols used for IRC4 generation
        /// </summary>
        private void FillMPSWithDefaultSymbols()
        {
            MessageIHM("Filling MPS Distionnary With Default Symbols...", false);

            pConfigIRC.FillMPSDicoWithDefaultSymbols();
            
            MessageIHM("MPS Distionnary Initalisation OK.", false);

            return;	
        }

        private void BtnQuit_Click(object sender, System.EventArgs e)
        {
            this.Remote.KillAll();
            // The Quit button's designer result is Cancel; it is raised to OK only once an import
            // has finished.
            if (this.ImportationOK)
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            this.Remote.KillAll();
            base.OnClosed(e);
        }

        private void ImportForm_Load(object sender, System.EventArgs e)
        {
            if (pAutoImport)
            {
                // Shown and refreshed first so the status list is visible while the blocking
                // import runs.
                this.Show();
                this.Refresh();
                // Reuses the button handler with null arguments; in auto mode it skips the
                // rack-file prompt.
                BtnStartImport_Click(null,null);
                this.Remote.KillAll();
                // Closes even after a failed import, in which case DialogResult is never set to
                // OK.
                this.Close();
            }
        }
    }
}
