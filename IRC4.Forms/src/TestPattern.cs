/*
 * Runs relay test-pattern generation on a background thread and saves the results as a CSV file.
 * Loading the form starts a worker that, for each relay entry in the configuration, tries every
 * on/off combination of that entry's used symbols, evaluates the relay logic through MC9S12Core
 * and keeps the combinations that qualify in Results. The worker touches the labels and progress
 * bars only through Invoke. When the loop ends it posts the save dialog and the file writing to
 * the UI thread, then closes the form. Cancel, or any other close of the form, aborts the worker.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using IRC4.Structures;
using System.IO;
using System.Threading;
using IRC4.MC9S12;
using IRC4.TestPattern;

namespace IRC4.Forms
{
    /// <summary>
    /// Computes the relay test patterns and saves them to a CSV file.
    /// </summary>
    public class TestPattern : System.Windows.Forms.Form
	{
        /// <summary>
        /// Configuration the worker reads; it is set in the constructor, before Load starts the
        /// thread.
        /// </summary>
        IRC_Config pConfigIRC;
        Thread PatternGeneratorTask;
        MC9S12Core EmbededSW;
        /// <summary>
        /// Eight slots filled by the worker and read by the save delegate once the loop has ended.
        /// </summary>
        PatternResult[] Results;
        private System.Windows.Forms.Label LblStatus;
        private System.Windows.Forms.ProgressBar PbarRelay;
        private System.Windows.Forms.ProgressBar PBarAll;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.SaveFileDialog SFD;
        private System.Windows.Forms.Button BtnCancel;

        private System.ComponentModel.Container components = null;

        public TestPattern(IRC_Config ConfigIRC)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            pConfigIRC = ConfigIRC;

        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if ( components != null )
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
            this.PbarRelay = new System.Windows.Forms.ProgressBar();
            this.LblStatus = new System.Windows.Forms.Label();
            this.PBarAll = new System.Windows.Forms.ProgressBar();
            this.label1 = new System.Windows.Forms.Label();
            this.SFD = new System.Windows.Forms.SaveFileDialog();
            this.BtnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // PbarRelay
            // 
            this.PbarRelay.Location = new System.Drawing.Point(8, 32);
            this.PbarRelay.Name = "PbarRelay";
            this.PbarRelay.Size = new System.Drawing.Size(496, 16);
            this.PbarRelay.TabIndex = 0;
            // 
            // LblStatus
            // 
            this.LblStatus.Location = new System.Drawing.Point(8, 8);
            this.LblStatus.Name = "LblStatus";
            this.LblStatus.Size = new System.Drawing.Size(496, 16);
            this.LblStatus.TabIndex = 2;
            this.LblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // PBarAll
            // 
            this.PBarAll.Location = new System.Drawing.Point(8, 84);
            this.PBarAll.Name = "PBarAll";
            this.PBarAll.Size = new System.Drawing.Size(496, 16);
            this.PBarAll.TabIndex = 3;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(8, 64);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(96, 16);
            this.label1.TabIndex = 4;
            this.label1.Text = "OverAll Progress :";
            // 
            // BtnCancel
            // 
            this.BtnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.BtnCancel.Location = new System.Drawing.Point(208, 112);
            this.BtnCancel.Name = "BtnCancel";
            this.BtnCancel.Size = new System.Drawing.Size(96, 24);
            this.BtnCancel.TabIndex = 5;
            this.BtnCancel.Text = "Cancel";
            this.BtnCancel.Click += new System.EventHandler(this.BtnCancel_Click);
            // 
            // TestPattern
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.Color.DarkGray;
            this.ClientSize = new System.Drawing.Size(512, 144);
            this.Controls.Add(this.BtnCancel);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.PBarAll);
            this.Controls.Add(this.LblStatus);
            this.Controls.Add(this.PbarRelay);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "TestPattern";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Test Pattern Generator";
            this.Load += new System.EventHandler(this.TestPattern_Load);
            this.ResumeLayout(false);

        }
		#endregion

        private void CreatePatternFile()
        {
            String RelayInputBin;
            bool[] TestInput;
            bool FlagPatternFound = false;
            OnePattern PatternOfRelay = new OnePattern();
            // One marker per relay slot: '-' means the relay does not fire for the current
            // combination, 'x' means it does; RelayNumber is used 1-based as the index.
            char[] Relaysymbole = new char[8];
            for (int m = 0; m < Relaysymbole.Length; m++)
            {
                Relaysymbole[m] = '-';
            }
            Results = new PatternResult[8];
            for (int pR = 0; pR < Results.Length; pR++)
            {
                Results[pR].PatternArray = new ArrayList();
                Results[pR].UsedSymbol = new ArrayList();
            }
            // The controls belong to the UI thread, so this worker changes them through Invoke.
            this.Invoke((MethodInvoker)delegate
            {
                PBarAll.Minimum = 0;
                PBarAll.Maximum = pConfigIRC.VM600.RelayConfig.Length;
                PBarAll.Value = 0;
                PbarRelay.Minimum = 0;
                PbarRelay.Value = 0;
            });
            for (int i = 0; i < pConfigIRC.VM600.RelayConfig.Length; i++)
            {
                RelayConfiguration CurrentRelay = pConfigIRC.VM600.RelayConfig[i];
                // A relay with no LI code array ends the whole run here: no file is written and
                // the form closes.
                if (CurrentRelay.LICodeArray == null)
                {
                    System.Windows.Forms.MessageBox.Show("Relay " + CurrentRelay.RelayNumber.ToString() +
                                                " : No LI Code, Generate It First!"
                                                , "Test Pattern", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    this.BeginInvoke((MethodInvoker)delegate { this.Close(); });
                    return;
                }
                // Unused entries, or entries without symbols, count as finished on the overall bar
                // and produce no patterns.
                if (CurrentRelay.NotUsed || CurrentRelay.UsedSymbols == null || CurrentRelay.UsedSymbols.Count == 0)
                {
                    this.Invoke((MethodInvoker)delegate { PBarAll.Value += 1; });
                    continue;
                }
                // More than 32 symbols would give over 2^32 combinations, so the entry is reported
                // and skipped.
                if (CurrentRelay.UsedSymbols.Count > 32)
                {
                    System.Windows.Forms.MessageBox.Show("Relay " + CurrentRelay.RelayNumber.ToString() +
                                                " : The Number Of Symbol Should Not Exceed 32 Per Logic!"
                                                , "Overflow Risk", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    continue;
                }
                // One combination per subset of symbols, e.g. 3 symbols give 2^3 = 8 patterns and
                // 32 symbols give 4294967296.
                long NumberOfPattern = (long)(Math.Pow(2, CurrentRelay.UsedSymbols.Count));
                this.Invoke((MethodInvoker)delegate
                {
                    // ProgressBar.Maximum is an int, so the count is clamped: 4294967296 exceeds
                    // 2147483647 and becomes int.MaxValue.
                    if (NumberOfPattern > int.MaxValue)
                    {
                        PbarRelay.Maximum = int.MaxValue;
                    }
                    else
                    {
                        PbarRelay.Maximum = (int)NumberOfPattern;
                    }
                });
                char[] TestPattern = new char[CurrentRelay.UsedSymbols.Count];

                for (long s = 0; s < NumberOfPattern; s++)
                {
                    this.Invoke((MethodInvoker)delegate
                    {
                        LblStatus.Text = "Relay " + CurrentRelay.RelayNumber.ToString() + " : Compute Pattern " + Convert.ToString(s + 1) + " / " + NumberOfPattern;
                        LblStatus.Refresh();
                    });
                    // Yields the rest of the time slice so the UI thread can process the Invoke
                    // calls.
                    Thread.Sleep(0);
                    // Bit j of s becomes symbol j: for 3 symbols and s = 6, "110" is reversed to
                    // "011", so symbol 0 is off and symbols 1 and 2 are on.
                    RelayInputBin = Convert.ToString(s, 2);
                    RelayInputBin = RelayInputBin.PadLeft(CurrentRelay.UsedSymbols.Count, '0');
                    TestPattern = RelayInputBin.ToCharArray();
                    Array.Reverse(TestPattern);
                    // The input covers every MPS symbol; symbols this relay does not use stay
                    // false.
                    TestInput = new bool[pConfigIRC.MPSSymbol.Count];
                    for (int j = 0; j < TestPattern.Length; j++)
                    {
                        // Maps the relay's own symbol order onto its position in the global
                        // MPSSymbol list.
                        int CurrentSymbolIndex = pConfigIRC.MPSSymbol.IndexOf(CurrentRelay.UsedSymbols[j]);
                        if (TestPattern[j] == '0')
                        {
                            TestInput[CurrentSymbolIndex] = false;
                        }
                        else
                        {
                            TestInput[CurrentSymbolIndex] = true;
                        }
                    }
                    // A combination counts only when this entry's logic is true and the next
                    // entry's logic, where there is one, is false.
                    EmbededSW = new MC9S12Core(CurrentRelay);
                    FlagPatternFound = EmbededSW.ComputeLogic(TestInput);
                    if (i + 1 < pConfigIRC.VM600.RelayConfig.Length && new MC9S12Core(pConfigIRC.VM600.RelayConfig[i + 1]).ComputeLogic(TestInput))
                    {
                        FlagPatternFound = false;
                    }
                    this.Invoke((MethodInvoker)delegate
                    {
                        // Same clamp as the maximum, so Value never exceeds the clamped Maximum.
                        if (s + 1 > int.MaxValue)
                        {
                            PbarRelay.Value = int.MaxValue;
                        }
                        else
                        {
                            PbarRelay.Value = (int)(s + 1);
                        }
                    });
                    if (FlagPatternFound)
                    {
                        // For a qualifying combination, every other used relay is tested with the
                        // same rule (its logic true, the next entry's false) and marked with 'x'
                        // if it fires too.
                        for (int k = 0; k < pConfigIRC.VM600.RelayConfig.Length; k++)
                        {
                            RelayConfiguration OtherRelay = pConfigIRC.VM600.RelayConfig[k];
                            if (OtherRelay.RelayNumber == CurrentRelay.RelayNumber ||
                                OtherRelay.NotUsed ||
                                OtherRelay.UsedSymbols == null ||
                                OtherRelay.UsedSymbols.Count == 0)
                                continue;
                            EmbededSW = new MC9S12Core(OtherRelay);
                            FlagPatternFound = EmbededSW.ComputeLogic(TestInput);
                            if (k + 1 < pConfigIRC.VM600.RelayConfig.Length && new MC9S12Core(pConfigIRC.VM600.RelayConfig[k + 1]).ComputeLogic(TestInput))
                            {
                                FlagPatternFound = false;
                            }
                            if (FlagPatternFound)
                            {
                                Relaysymbole[OtherRelay.RelayNumber - 1] = 'x';
                            }
                        }
                        // Only even entries are stored: entry i goes to Results[i / 2], so entries
                        // 0, 2 and 4 fill slots 0, 1 and 2. Odd entries still serve as the "next
                        // entry" in the check.
                        if (i % 2 == 0)
                        {
                            Relaysymbole[CurrentRelay.RelayNumber - 1] = 'x';

                            // Clones are stored so that the later resets of the marker array and
                            // the reuse of TestPattern do not change the recorded row.
                            PatternOfRelay.InputState = (char[])(TestPattern.Clone());
                            PatternOfRelay.OutputRelay = (char[])(Relaysymbole.Clone());
                            Results[i / 2].PatternArray.Add(PatternOfRelay);
                            // The current relay's own mark is cleared right after it is copied, so
                            // it does not carry into the next combination.
                            Relaysymbole[CurrentRelay.RelayNumber - 1] = '-';
                            // Records which symbols the row's input columns refer to, in the same
                            // order as the bits in InputState.
                            Results[i / 2].UsedSymbol = CurrentRelay.UsedSymbols;
                        }
                        Thread.Sleep(1);
                    }
                    // Clears every mark set by the other-relay pass before the next combination.
                    for (int l = 0; l < Relaysymbole.Length; l++)
                    {
                        Relaysymbole[l] = '-';
                    }
                }
                this.Invoke((MethodInvoker)delegate { PBarAll.Value += 1; });
            }
            // The file dialog needs the UI thread; this worker ends while it is shown.
            this.BeginInvoke((MethodInvoker)delegate
            {
                //**************Generating File***********************
                SaveFileDialog FileDialogBox = new SaveFileDialog();
                FileDialogBox.Filter = "CSV File (*.csv)|*.csv";
                FileDialogBox.Title = "Test Pattern File...";
                // If the dialog is cancelled, no file is written, but the form still closes.
                if (FileDialogBox.ShowDialog() == DialogResult.OK)
                {
                    PatternFileGenerator Generator = new PatternFileGenerator(FileDialogBox.FileName);
                    Generator.CreatePatternFile(Results);
                }
                //****************************************************        
                this.Close();
            });
        }

        private void TestPattern_Load(object sender, System.EventArgs e)
        {
            // The form is shown and painted before the worker starts, so the progress controls are
            // visible when the first Invoke arrives.
            this.Show();
            this.Refresh();
            // The pattern search runs on its own thread, so the UI thread stays free to process
            // the worker's Invoke calls.
            PatternGeneratorTask = new System.Threading.Thread(new ThreadStart(CreatePatternFile));
            PatternGeneratorTask.Name = "IRC4 Pattern Generator";
            PatternGeneratorTask.Start();
        }

        private void BtnCancel_Click(object sender, System.EventArgs e)
        {
            // Abort then Join makes sure the worker has ended before the form closes.
            if (PatternGeneratorTask != null)
            {
                PatternGeneratorTask.Abort();
                PatternGeneratorTask.Join();
            }
            this.Close();
        }

        /// <summary>
        /// However the form is closed, the close box included, the worker stops with it.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            // The IsAlive check skips the abort when the worker has already finished or Cancel has
            // already stopped it.
            if (PatternGeneratorTask != null && PatternGeneratorTask.IsAlive)
            {
                PatternGeneratorTask.Abort();
                PatternGeneratorTask.Join();
            }
            base.OnClosed(e);
        }
	}
}
