/*
 * Sends one board configuration, chosen by slot, over a serial link and logs each step in a list
 * view. The constructor stores the configuration array, and on load the combo gets one "Slot N"
 * entry per element, so combo index and array index match. Start Download runs DownloadToBoard on
 * the UI thread. That method checks the port, reads board status, switches to transfer mode,
 * writes each relay configuration and the inversion map, waits, then rereads status to check the
 * EEPROM CRC bit. Any failed step reports through ShowError and ends the sequence, and
 * Remote.KillAll runs when the form closes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO.Ports;
using System.Xml.Serialization;
using System.Xml.Schema;
using IRC4.SerialLink;
using IRC4.Structures;
using IRC4.Settings;

namespace IRC4.Forms
{
	/// <summary>
	/// Summary description for DownloadFrm.
	/// </summary>
	public class DownloadFrm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button BtnQuit;
		private System.Windows.Forms.ProgressBar PBar;
		private System.Windows.Forms.ListView LstStatus;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.Button BtnStartDownload;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox CmbSlot;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		///Communication Link with VM600IRC4
		private IRC4.SerialLink.Layer6Manager Remote = new IRC4.SerialLink.Layer6Manager((int)IRC4Settings.SerialPort);
		///List of Board To be configured Contain in XML file			
		private IRC_Config[] pConfigIRC;
		/// <summary>
		/// Constructor
		/// Initialise Download IHM
		/// </summary>
		/// <param name="ConfigIRC">XML Config</param>
		public DownloadFrm(IRC_Config[] ConfigIRC)
		{
			InitializeComponent();
			// Later code indexes this array with CmbSlot.SelectedIndex, so its order must stay the
			// same as the combo items.
			pConfigIRC = ConfigIRC;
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
			this.BtnQuit = new System.Windows.Forms.Button();
			this.PBar = new System.Windows.Forms.ProgressBar();
			this.LstStatus = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.BtnStartDownload = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.CmbSlot = new System.Windows.Forms.ComboBox();
			this.SuspendLayout();
			// 
			// BtnQuit
			// 
			this.BtnQuit.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.BtnQuit.Location = new System.Drawing.Point(520, 232);
			this.BtnQuit.Name = "BtnQuit";
			this.BtnQuit.Size = new System.Drawing.Size(88, 24);
			this.BtnQuit.TabIndex = 1;
			this.BtnQuit.Text = "Quit";
			this.BtnQuit.Click += new System.EventHandler(this.BtnQuit_Click);
			// 
			// PBar
			// 
			this.PBar.Location = new System.Drawing.Point(16, 40);
			this.PBar.Name = "PBar";
			this.PBar.Size = new System.Drawing.Size(592, 16);
			this.PBar.TabIndex = 2;
			// 
			// LstStatus
			// 
			this.LstStatus.BackColor = System.Drawing.Color.Black;
			this.LstStatus.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																																									this.columnHeader1});
			this.LstStatus.ForeColor = System.Drawing.Color.Lime;
			this.LstStatus.Location = new System.Drawing.Point(16, 72);
			this.LstStatus.Name = "LstStatus";
			this.LstStatus.Size = new System.Drawing.Size(592, 152);
			this.LstStatus.TabIndex = 3;
			this.LstStatus.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Status";
			this.columnHeader1.Width = 587;
			// 
			// BtnStartDownload
			// 
			this.BtnStartDownload.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.BtnStartDownload.Location = new System.Drawing.Point(16, 232);
			this.BtnStartDownload.Name = "BtnStartDownload";
			this.BtnStartDownload.Size = new System.Drawing.Size(128, 24);
			this.BtnStartDownload.TabIndex = 4;
			this.BtnStartDownload.Text = "Start DownLoad";
			this.BtnStartDownload.Click += new System.EventHandler(this.BtnStartDownload_Click);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(144, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(112, 16);
			this.label1.TabIndex = 5;
			this.label1.Text = "Target Slot Number :";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// CmbSlot
			// 
			this.CmbSlot.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.CmbSlot.Location = new System.Drawing.Point(264, 8);
			this.CmbSlot.Name = "CmbSlot";
			this.CmbSlot.Size = new System.Drawing.Size(136, 21);
			this.CmbSlot.TabIndex = 6;
			this.CmbSlot.Text = "comboBox1";
			// 
			// DownloadFrm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.DarkGray;
			this.ClientSize = new System.Drawing.Size(624, 264);
			this.Controls.Add(this.CmbSlot);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.BtnStartDownload);
			this.Controls.Add(this.LstStatus);
			this.Controls.Add(this.PBar);
			this.Controls.Add(this.BtnQuit);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "DownloadFrm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Download To IRC4 Board";
			this.Load += new System.EventHandler(this.DownloadFrm_Load);
			this.ResumeLayout(false);

		}
		#endregion

		#region User Event function
		/// <summary>
		/// User Function
		/// Close the form and Kill opened thread
		/// </summary>
		private void BtnQuit_Click(object sender, System.EventArgs e)
		{
			// OnClosed also calls KillAll, so closing with this button calls it twice.
			Remote.KillAll();
			Close();
		}

		/// <summary>
		/// User Function
		/// Kill opened thread however the form is closed, the close box included
		/// </summary>
		protected override void OnClosed(EventArgs e)
		{
			Remote.KillAll();
			base.OnClosed(e);
		}

		/// <summary>
		/// User Function
		/// Begin download Command
		/// </summary>
		private void BtnStartDownload_Click(object sender, System.EventArgs e)
		{
			// MessageIHM pumps events during the download, so these controls stay disabled to stop
			// a second start or a slot change mid-sequence.
			BtnStartDownload.Enabled	= false;
			CmbSlot.Enabled						= false;
			DownloadToBoard();
			CmbSlot.Enabled						= true;
			BtnStartDownload.Enabled	= true;
		}

		/// <summary>
		/// User Function
		/// Intialise Form
		/// </summary>
		private void DownloadFrm_Load(object sender, System.EventArgs e)
		{
			CmbSlot.Items.Clear();
			
			for (int i=0;i<pConfigIRC.Length;i++){
				CmbSlot.Items.Add(("Slot " + pConfigIRC[i].VM600.SlotNumber.ToString()));
			}
			
			// At least one configuration is required; with an empty array, setting index 0 throws
			// ArgumentOutOfRangeException.
			CmbSlot.SelectedIndex = 0;
		}
		#endregion

		#region Message IHM function
		/// <summary>
		/// Message IHM function
		/// Makes all communication sequences to write
		/// configuration in the IRC4 board
		/// </summary>
		private void DownloadToBoard()
		{
			if (Remote.SerialPortOk==false){
				MessageIHM(("Unable to open com port "
												+IRC4Settings.SerialPort)
											,true);
				return;
			}


			// A configuration whose StatusOK is false is never sent; only an error line is logged.
			if(pConfigIRC[CmbSlot.SelectedIndex].VM600.StatusOK ){

				IRC_Config currentConfig = pConfigIRC[CmbSlot.SelectedIndex];

				//Read Status command ( Poll Board )
				MessageIHM("Attempt To Retrieve Board Status...",false);
				IRC4Protocol.Result_SystemStatus_Read ResultRTx = Remote.Send_ReadStatus_Command();
				if((ResultRTx.Status!=0)||
					(ResultRTx.TxStatus!= IRC4Protocol.TxResult.TxOK)){
					ShowError(ResultRTx.Status,
						ResultRTx.TxStatus);
					return;
				}else{
					// The low byte of StatusWord is compared with the configured slot. For
					// example, 0x00020005 gives 5, which matches slot 5; on a mismatch the user
					// may still continue.
					if(((ResultRTx.StatusWord & 0x000000FF) != 
						currentConfig.VM600.SlotNumber)){
						if (MessageBox.Show(("Invalid Slot Number Detected! \n"+
							" Do you Wish To Continue ?"),
							"Invalid Slot Number",
							MessageBoxButtons.YesNo,
							MessageBoxIcon.Warning) == DialogResult.No) {
							MessageIHM("Aborted.",true);
							return;
							}

					}

					MessageIHM("Board Status Retrieve ok.",false);
				}

				//Transfer Mode command (Switch Board To Program Mode)
				MessageIHM(
					"Attempt To Switch IRC4 Board to Configuration Mode...",false);
				IRC4Protocol.Result_TransferMode_Write ResultTMTx 
					= Remote.Send_TransferMode_Command();
				if((ResultTMTx.Status!=0)||
					(ResultTMTx.TxStatus!= IRC4Protocol.TxResult.TxOK)){
					ShowError(ResultTMTx.Status,
						ResultTMTx.TxStatus);
					return;
				}else{
					MessageIHM("IRC4 Board Ready for download.",false);
				}

				// Configuration Command 

				PBar.Minimum = 0;
				// The maximum is the relay count, and Value becomes k + 1 after each successful
				// write, so with 8 relays the bar reaches 8 only if all succeed.
				PBar.Maximum = currentConfig.VM600.RelayConfig.Length;
				for(int k=0;k<currentConfig.VM600.RelayConfig.Length;k++){
					MessageIHM(("Attempt To Transfer Equation Relay "
						+ k.ToString()),false);
					IRC4Protocol.Result_Configuration_Write ResCfgTx 
						= Remote.Send_ConfWrite_Command(
						currentConfig.VM600.RelayConfig[k]);
					
					if((ResCfgTx.Status!=0)||
						(ResCfgTx.TxStatus!= IRC4Protocol.TxResult.TxOK)){
						ShowError(ResCfgTx.Status,
							ResCfgTx.TxStatus);
						return;
					}else{
						PBar.Value = k + 1;
						MessageIHM("Equation Relay Transfer ok.",false);
					}
				}

				// The inversion map is sent only after every relay configuration has been written.
				IRC4Protocol.Result_InversionMap_Write ResultMAPTx 
					= Remote.Send_InversionMapWrite_Command(
					currentConfig.InversionMAP.RawBus,
					currentConfig.InversionMAP.OCBus);
				if((ResultMAPTx.Status!=0)||
					(ResultMAPTx.TxStatus!= IRC4Protocol.TxResult.TxOK)){
					ShowError(ResultMAPTx.Status,
						ResultMAPTx.TxStatus);
					return;
				}else{
					MessageIHM("Inversion Map Tansfer ok.",false);
				}
						

						
				MessageIHM("Writing EEPROM...",false);
				// This fixed 1.5 s pause blocks the UI thread before the status is read again.
				System.Threading.Thread.Sleep(1500);
				MessageIHM("Check EEPROM CRC32...",false);
				ResultRTx = Remote.Send_ReadStatus_Command();
				if((ResultRTx.Status!=0)||
					(ResultRTx.TxStatus!= IRC4Protocol.TxResult.TxOK)){
					ShowError(ResultRTx.Status,
						ResultRTx.TxStatus);
					return;
				}else{
					// This tests bit 1 of the upper 16 bits. For example, 0x00020005 >> 16 is
					// 0x0002, and 0x0002 & 2 is nonzero, so the CRC is reported bad.
					if (((ResultRTx.StatusWord >> 16) & 0x00000002) != 0){
						MessageIHM("EEPROM write error. Bad CRC32.",true);
						return;
					}else{
						MessageIHM("EEPROM write successfull. CRC32 OK.",false);
					}
				}
			}else{
				MessageIHM((CmbSlot.Text + " Configuration Not Ok."),true);
			}
		}

		/// <summary>
		/// Message IHM function
		/// Add a message to IHM List View
		/// </summary>
		/// <param name="Message">Message to Display</param>
		/// <param name="Error">True if Error</param>
		private void MessageIHM(string Message,bool Error)
		{
			// Each line is prefixed with the current time, and error lines get a red background.
			LstStatus.Items.Add((DateTime.Now + " : " + Message));
			if (Error == true ){
				LstStatus.Items[LstStatus.Items.Count-1].BackColor = Color.Red;
			}
			LstStatus.EnsureVisible(LstStatus.Items.Count - 1);
			// DoEvents lets the list repaint while DownloadToBoard runs synchronously on the UI
			// thread.
			Application.DoEvents();

		}

		/// <summary>
		/// Message IHM function
		/// Display Error return by Transmission function
		/// </summary>
		/// <param name="Error">Status return by Transmission function</param>
		/// <param name="TxStatus">Status return by Transmission function</param>
		private void ShowError(IRC4Protocol.err Error,
			IRC4Protocol.TxResult TxStatus)
		{
			// Transmission results are checked before the protocol error, and only the first match
			// is logged. Any other combination adds no line.
			if(TxStatus== IRC4Protocol.TxResult.TimeOutOccured){
				MessageIHM("TimeOut Occured.",true);
				return;
			}
			if(TxStatus== IRC4Protocol.TxResult.AckWithNoResponse){
				MessageIHM("ACK Receive without Response.",true);
				return;
			}
			if(Error == IRC4Protocol.err.InvalidData){
				MessageIHM(
					"Response doesn't correspond to Command.",true);
				return;
			}
			if(Error == IRC4Protocol.err.WriteError){
				MessageIHM("Command Write Error Receive.",true); 
			}
		}
		#endregion
	}
}
