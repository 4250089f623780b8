/*
 * Loads board configurations from a VM600 Excel spreadsheet through XCelManager, then extracts
 * each board's MPS rack data through MPSFileManager and builds that board's inversion map. Both
 * extractors are created once in the constructor and reused on every click. The spreadsheet step
 * replaces the shared pConfigIRC array, and the rack step then writes into the elements of that
 * array. Messages from the dialog and from XCelManager's MessageIHMEvent all go to one status
 * list. Ok stays disabled until a board's inversion map is built after the latest spreadsheet
 * load.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

using IRC4.Structures;
using IRC4.FileManager;
using IRC4.Settings;

 
namespace IRC4.Forms
{
    /// <summary>
    /// Dialog that imports board settings from a VM600 spreadsheet, then symbols from an MPS rack
    /// file. The rack button stays disabled until a spreadsheet loads, because rack extraction
    /// needs each board's slot number.
    /// </summary>
    public class ImportFiles : System.Windows.Forms.Form
    {
        #region Variable declaration

        private OpenFileDialog OFDialog;
        private System.Windows.Forms.Button BtnRack;
        private System.Windows.Forms.Button BtnVM600;

        /// <summary>
        /// Board configurations shared by both import steps. This holds the caller's array until a
        /// spreadsheet load replaces it, and the rack step stores MPS data into its elements.
        /// </summary>
        private IRC_Config[]       pConfigIRC;
        /// <summary>
        /// Reused across rack runs, so MPSStructToTreeView shows whatever its latest extraction
        /// left.
        /// </summary>
        private MPSFileManager     MpsExtractor;
        private XCelManager        VM600Extractor;
        private ColumnHeader columnHeader1;
        private ListView LstStatus;
        private ImageList IList;
        private Button BtnCancel;
        private Button BtnOk;
        private System.ComponentModel.IContainer components; // Required designer variable.

        #endregion
        
        #region Constructor and Initializers

        public ImportFiles(IRC_Config[] ConfigIRC)
        {
            InitializeComponent();

            pConfigIRC     = ConfigIRC;
            MpsExtractor   = new MPSFileManager();
            VM600Extractor = new XCelManager();

            // Routes spreadsheet progress into the same status list the dialog uses, so all lines
            // appear in the order they happen.
            VM600Extractor.MessageIHMEvent += new MessageIHMManager(VM600Extractor_MessageIHMEvent);

        }

        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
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
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ImportFiles));
            this.OFDialog = new System.Windows.Forms.OpenFileDialog();
            this.BtnRack = new System.Windows.Forms.Button();
            this.IList = new System.Windows.Forms.ImageList(this.components);
            this.BtnVM600 = new System.Windows.Forms.Button();
            this.BtnCancel = new System.Windows.Forms.Button();
            this.LstStatus = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.BtnOk = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // BtnRack
            // 
            this.BtnRack.BackColor = System.Drawing.SystemColors.Control;
            this.BtnRack.Enabled = false;
            this.BtnRack.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.BtnRack.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.BtnRack.ImageIndex = 0;
            this.BtnRack.ImageList = this.IList;
            this.BtnRack.Location = new System.Drawing.Point(288, 8);
            this.BtnRack.Name = "BtnRack";
            this.BtnRack.Size = new System.Drawing.Size(168, 48);
            this.BtnRack.TabIndex = 0;
            this.BtnRack.Text = "Choose MPS Rack File";
            this.BtnRack.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.BtnRack.Click += new System.EventHandler(this.BtnRack_Click);
            // 
            // IList
            // 
            this.IList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.IList.ImageSize = new System.Drawing.Size(32, 32);
            this.IList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("IList.ImageStream")));
            this.IList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // BtnVM600
            // 
            this.BtnVM600.BackColor = System.Drawing.SystemColors.Control;
            this.BtnVM600.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.BtnVM600.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.BtnVM600.ImageIndex = 1;
            this.BtnVM600.ImageList = this.IList;
            this.BtnVM600.Location = new System.Drawing.Point(8, 8);
            this.BtnVM600.Name = "BtnVM600";
            this.BtnVM600.Size = new System.Drawing.Size(168, 48);
            this.BtnVM600.TabIndex = 1;
            this.BtnVM600.Text = "Choose VM600 Excel File";
            this.BtnVM600.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.BtnVM600.Click += new System.EventHandler(this.BtnVM600_Click);
            // 
            // BtnCancel
            // 
            this.BtnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.BtnCancel.Location = new System.Drawing.Point(392, 256);
            this.BtnCancel.Name = "BtnCancel";
            this.BtnCancel.Size = new System.Drawing.Size(64, 24);
            this.BtnCancel.TabIndex = 2;
            this.BtnCancel.Text = "Cancel";
            this.BtnCancel.Click += new System.EventHandler(this.BtnCancel_Click);
            // 
            // LstStatus
            // 
            this.LstStatus.BackColor = System.Drawing.Color.Black;
            this.LstStatus.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                                                                                        this.columnHeader1});
            this.LstStatus.ForeColor = System.Drawing.Color.Lime;
            this.LstStatus.Location = new System.Drawing.Point(8, 72);
            this.LstStatus.Name = "LstStatus";
            this.LstStatus.Size = new System.Drawing.Size(448, 176);
            this.LstStatus.TabIndex = 3;
            this.LstStatus.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "";
            this.columnHeader1.Width = 440;
            // 
            // BtnOk
            // 
            this.BtnOk.Enabled = false;
            this.BtnOk.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.BtnOk.Location = new System.Drawing.Point(8, 256);
            this.BtnOk.Name = "BtnOk";
            this.BtnOk.Size = new System.Drawing.Size(64, 24);
            this.BtnOk.TabIndex = 4;
            this.BtnOk.Text = "Ok";
            this.BtnOk.Click += new System.EventHandler(this.BtnOk_Click);
            // 
            // ImportFiles
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.Color.DarkGray;
            this.ClientSize = new System.Drawing.Size(466, 288);
            this.Controls.Add(this.BtnOk);
            this.Controls.Add(this.LstStatus);
            this.Controls.Add(this.BtnCancel);
            this.Controls.Add(this.BtnVM600);
            this.Controls.Add(this.BtnRack);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "ImportFiles";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Import Configuration Files";
            this.ResumeLayout(false);

        }
		#endregion

        #endregion

        #region Event Handler

        private void BtnRack_Click(object sender, System.EventArgs e)
        {
            OFDialog.Title            = "Choose your MPS Backplane File...";
            OFDialog.Filter           = "Fichiers MPS (*.rck)|*.rck";
            OFDialog.InitialDirectory = IRC4Settings.DefaultMPSDirectory;
            // Clearing the name keeps the previous selection, such as the spreadsheet path, from
            // being offered as the default.
            OFDialog.FileName         = "";
    
            if (OFDialog.ShowDialog() == DialogResult.OK)
            {
                // Each board is extracted separately by its own slot number from the same rack
                // file.
                for (int i = 0; i < pConfigIRC.Length; i++)
				{
                    // The rack button is enabled only after a successful spreadsheet load, so the
                    // slot numbers here come from that spreadsheet's boards.
                    VM600Extractor_MessageIHMEvent("Extracting Symbols for IRC4 Board Slot " + pConfigIRC[i].VM600.SlotNumber.ToString(), false);

                    // The slot number selects which board's data is extracted from the rack file.
                    // The return code decides below whether this board's MPS data is replaced and
                    // whether the loop goes on.
                    int i_MPS_Return = MpsExtractor.ExtractRackData(OFDialog.FileName, (int)pConfigIRC[i].VM600.SlotNumber);
                    switch (i_MPS_Return)
                    {
                        // Codes 0 and 3 are both accepted; 3 only adds a warning that the OC bus
                        // is not defined.
                        case 0:
                        case 3:
                            pConfigIRC[i].MPS = MpsExtractor.GetMPSConfigStruct;
                            if (i_MPS_Return == 3)
                                VM600Extractor_MessageIHMEvent("OC Bus is not defined.", false);
                            VM600Extractor_MessageIHMEvent("Imported Data From MPS Backplane File Ok.", false);
                            VM600Extractor_MessageIHMEvent("Building Inversion MAP...", false);
                            // The inversion map is built from the MPS data assigned just above, so
                            // the assignment must come first.
                            if (pConfigIRC[i].FillInversionMAP())
                            {
                                VM600Extractor_MessageIHMEvent("IRC4 Slot " + pConfigIRC[i].VM600.SlotNumber.ToString() + " Inversion MAP Built successfull", false);
                                // StatusOK is set only after the map is built, so a board whose
                                // map fails keeps its previous StatusOK value.
                                pConfigIRC[i].MPS.StatusOK = true;
        
                                // Ok becomes available once any slot builds its map, even if a
                                // later slot fails.
                                BtnOk.Enabled = true;
                            }
                            else
                                VM600Extractor_MessageIHMEvent("IRC4 Slot " + pConfigIRC[i].VM600.SlotNumber.ToString() + " Inversion MAP Error", true);
                            break;

                        case 1:
                            VM600Extractor_MessageIHMEvent("Error Occured During MPS Backplane File Reading.", true);
                            break;

                        case 2:
                            VM600Extractor_MessageIHMEvent("Invalid IRC4 Slot Number.", true);
                            // Only the invalid slot code clears StatusOK. Codes 1 and 4 leave the
                            // board's previous status as it was.
                            pConfigIRC[i].MPS.StatusOK = false;
                            break;

                        case 4:
                            VM600Extractor_MessageIHMEvent("Unable to Extract Raw Bus.", true);
                            break;
                    }
                    // Any code other than 0 or 3 stops the loop, so later slots keep whatever MPS
                    // data they had. Codes outside 0 to 4 stop it without a message.
                    if (i_MPS_Return != 0 && i_MPS_Return != 3) 
                        return;
				}
            }
        }

        private void BtnVM600_Click(object sender, System.EventArgs e)
        {
            OFDialog.Title            = "Choose your VM600 Excel File...";
            OFDialog.Filter           = "Fichiers Excel (*.xls)|*.xls";
            OFDialog.InitialDirectory = IRC4Settings.DefaultVM600Directory;
            OFDialog.FileName         = "";
    
            if (OFDialog.ShowDialog() == DialogResult.OK)
            {
				Cursor.Current = Cursors.WaitCursor;
                // On a failed load, pConfigIRC and the Ok button are left unchanged, but the rack
                // button is disabled. A rack import therefore needs a successful spreadsheet load
                // first.
                if (VM600Extractor.LoadExcelFile(OFDialog.FileName))
				{
                    // This replaces the array given to the constructor, so callers must read
                    // GetIRCConfig rather than keep their own reference.
                    pConfigIRC = VM600Extractor.GetIRC4ConfigArray;
                    // The new boards have no rack data yet, so Ok waits for the rack file again.
                    BtnOk.Enabled = false;

                    // With an empty board array nothing is logged here, yet the rack button is
                    // still enabled and the rack loop then does nothing.
                    for (int i = 0; i < pConfigIRC.Length; i++)
                        VM600Extractor_MessageIHMEvent("IRC4 Board Slot " + pConfigIRC[i].VM600.SlotNumber.ToString() + " Configuration Imported.", false);

                    BtnRack.Enabled = true;

				}
				else
					BtnRack.Enabled = false;

				// Restores the default cursor after the load, whether it succeeded or not.
				Cursor.Current = Cursors.Default;
			}
        }

        /// <summary>
        /// Also used for the dialog's own messages; error lines are shown with a red background.
        /// </summary>
        private void VM600Extractor_MessageIHMEvent(string Message, bool Error)
        {
            // Items are only appended, never cleared, so the list keeps every run's history while
            // the dialog is open. EnsureVisible below scrolls to the newest line.
            LstStatus.Items.Add(Message);
            
            if(Error)
                LstStatus.Items[LstStatus.Items.Count-1].BackColor = Color.Red;


            LstStatus.EnsureVisible(LstStatus.Items.Count - 1);
            
			// Lets the list repaint while the import runs on the UI thread.
			Application.DoEvents();
        }

        private void BtnOk_Click(object sender, System.EventArgs e)
        {
            // Ok is enabled only once a board's inversion map has been built, so an OK result
            // means at least one board has a map.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void BtnCancel_Click(object sender, System.EventArgs e)
        {
            // Any imports already done stay in pConfigIRC and are still returned by GetIRCConfig;
            // only the dialog result differs from Ok.
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }
        #endregion

        /// <summary>
        /// Returns the spreadsheet array once one has been loaded, otherwise the array passed in.
        /// </summary>
        public IRC_Config[] GetIRCConfig
        {
            get { return pConfigIRC; }
        }

        public void MPSStructToTreeView(TreeView TV)
        {
            // Delegates to the shared extractor, so after a multi-board run the tree reflects the
            // last slot extracted.
            MpsExtractor.MPSStructToTreeView(TV);
        }

        public void VM600ToLstView(ListView LV)
        {
            // Delegates to the shared spreadsheet extractor, so the list shows the data from its
            // most recent load.
            VM600Extractor.StructToListView(LV);
        }
    }
}
