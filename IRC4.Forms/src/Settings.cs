/*
 * Shows the program's current defaults (two folders, a serial port and an advanced-mode flag) in a
 * form, and on Save writes the choices both to the appSettings section of the application's
 * configuration file and to IRC4.Settings.IRC4Settings. The nested AppSettings class loads that
 * XML file once, finds the appSettings node, and looks up add elements by their key attribute with
 * XPath for reading and updating. Changes stay in the loaded document and set Dirty until Save
 * writes the whole document back to the same file. AppSetting is a key/value pair; when created
 * with an AppSettings parent, assigning its Value writes through the parent's Update.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Configuration;

namespace IRC4.Forms
{
	
	/// <summary>
	/// The folder values are held in two string fields rather than read back from the labels, and
	/// only the Browse handlers change them.
	/// </summary>
	public class Settings : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label LblRckDir;
		/// <summary>
		/// One dialog serves both Browse buttons, so it keeps the SelectedPath of the previous
		/// pick.
		/// </summary>
		private System.Windows.Forms.FolderBrowserDialog FBD;
		private System.Windows.Forms.Button BtnRackDir;
		private System.Windows.Forms.Button BtnSave;
		private System.Windows.Forms.Button BtnClose;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Button BtnVM600Dir;
		private System.Windows.Forms.Label LblVM600Dir;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox CmbSerialPort;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.CheckBox ChkAdvMode;

		/// <summary>
		/// These start from the current settings (in the constructor), so Save writes unchanged
		/// folders when the user does not browse.
		/// </summary>
		private string DefaultRackDir = "";
		private string DefaultVM600Dir = "";

		/// <summary>
		/// The constructor throws if the AppDomain's configuration file is missing, unreadable or
		/// has no appSettings element, so the form cannot be built without one.
		/// </summary>
		private Settings.AppSettings ConfManager = new Settings.AppSettings(System.AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);

		private System.ComponentModel.Container components = null;

		/// <summary>
		/// InitializeComponent must run first, because the controls are null until it creates them.
		/// </summary>
		public Settings() {
			InitializeComponent();
			
			LblRckDir.Text = IRC4.Settings.IRC4Settings.DefaultMPSDirectory;
			LblVM600Dir.Text = IRC4.Settings.IRC4Settings.DefaultVM600Directory;
			this.DefaultRackDir = IRC4.Settings.IRC4Settings.DefaultMPSDirectory;
			this.DefaultVM600Dir = IRC4.Settings.IRC4Settings.DefaultVM600Directory;

			// Items are boxed ints, so the save path gets "3" from ToString and 3 from
			// Convert.ToByte.
			for (int i = 1; i < 21; i++)
				CmbSerialPort.Items.Add(i);

			// Items 1 to 20 sit at indices 0 to 19, so port 3 selects index 2. The stored port
			// must be in that range, or the ComboBox rejects the index.
			CmbSerialPort.SelectedIndex = IRC4.Settings.IRC4Settings.SerialPort-1;
			ChkAdvMode.Checked = IRC4.Settings.IRC4Settings.AdvancedMode;
		}
		/// <summary>
		/// components is disposed only on the Dispose() path (disposing true), not from a
		/// finalizer.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (!(components == null))
					components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region "class Appsettings"

		/// <summary>
		/// A key/value pair, optionally bound to an AppSettings parent so that changes are written
		/// to the loaded document.
		/// </summary>
		public class AppSetting
		{

			// Properties
			private Settings.AppSettings mParent;
			public string Key {
				get { return mstrKey; }
				// UpdateParent runs before the field changes, so the parent looks up the old key
				// and rewrites its value; the key attribute itself is not renamed.
				set {
					UpdateParent();
					mstrKey = value;
				}
			}
			private string mstrKey;
			public string Value {
				get { return mstrValue; }
				set {
					// The field is stored before UpdateParent so Update writes the new value under
					// the current key.
					mstrValue = value;
					UpdateParent();
				}
			}
			private string mstrValue;

			/// <summary>
			/// Does nothing for settings without a parent, such as those made by the public
			/// constructors or returned by Item.
			/// </summary>
			private void UpdateParent() {
				if (mParent != null) {
					mParent.Update(this);
				}
			}

			// Constructors
			public AppSetting() :
					this(string.Empty, string.Empty) {
			}
			/// <summary>
			/// Leaves the parent null, so this setting is detached from any document.
			/// </summary>
			public AppSetting(string Key, string Value) :
					this(Key, Value, null) {
			}
			// Constructors
			internal AppSetting(string Key, string Value, Settings.AppSettings Parent) {
				mstrKey = Key;
				mstrValue = Value;
				mParent = Parent;
			}

		}

		/// <summary>
		/// Wraps one configuration file loaded in full into an XmlDocument; no change reaches disk
		/// until Save runs, either called directly, through AutoSave or through Dispose.
		/// </summary>
		public class AppSettings : System.Collections.IEnumerable, IDisposable
		{

			// Constants
			private const string APPSETTINGS_ELEMENT = "configuration//appSettings";
			private const string NEWELEMENT = "add";
			/// <summary>
			/// A path starting with // searches the whole document even from xAS, so add elements
			/// in other sections also match.
			/// </summary>
			private const string XPATH_KEY_ADD = "//add";
			private const string XPATH_KEY_ADD_KEY = "//add[@key='{0}']";

			// Member Variables
			private XmlNode xAS;
			private string mstrFileName;
			/// <summary>
			/// When true, each Add, Update and RemoveByKey saves the file at once.
			/// </summary>
			private bool mblnAutoSave;
			/// <summary>
			/// Set by each change and cleared by Save.
			/// </summary>
			private bool mblnDirty;
			/// <summary>
			/// Holds the snapshot built by the latest GetEnumerator call.
			/// </summary>
			private Settings.AppSetting[] maItems;
			private bool mblnDisposing;
			private bool mblnDisposed;

			public AppSettings(string ConfigFile) :
					this(ConfigFile, false) {
			}

			/// <summary>
			/// The field initializer runs before the constructor body, so cfg exists when Load is
			/// called.
			/// </summary>
			private XmlDocument cfg = new XmlDocument();

			public AppSettings(string ConfigFile, bool AutoSave) {
				// An empty name is rejected before any file access.
				if (ConfigFile.Length == 0) {
					throw new ArgumentNullException("You must pass in a valid file name.");
				}
				// Existence is checked first, so a missing file gives FileNotFoundException rather
				// than a load error.
				if (System.IO.File.Exists(ConfigFile)) {
					try {
						cfg.Load(ConfigFile);
					}
					catch (Exception Ex) {
						throw new System.IO.FileLoadException("The file name specified could not be loaded. Please see InnerException for more information", Ex);
					}
					// Check for a valid AppSettings Element
					xAS = cfg.SelectSingleNode(APPSETTINGS_ELEMENT);
					if (xAS == null) {
						throw new System.Configuration.ConfigurationException("The file specified, while a valid XML document, is not a valid configuration file.");
					}
					// The name is stored only after the file has loaded and passed the appSettings
					// check; Save writes back to it.
					mstrFileName = ConfigFile;
					this.AutoSave = AutoSave;
				}
				else {
					throw new System.IO.FileNotFoundException(string.Format("The file name specified {0} does not exist.", ConfigFile));
				}
			}

			/// <summary>
			/// Unsaved changes are written here, so disposing can hit the file even without a Save
			/// call.
			/// </summary>
			public void Dispose() {
				mblnDisposing = true;
				if (Dirty) {
					Save();
				}
				mblnDisposed = true;
				mblnDisposing = false;
				GC.SuppressFinalize(this);
			}
			/// <summary>
			/// The flags stop the finalizer from saving again after or during an explicit Dispose.
			/// </summary>
			~AppSettings()
			{
				if (Dirty && ! mblnDisposed && ! mblnDisposing) {
					Dispose();
				}
			}
			public bool AutoSave {
				get { return mblnAutoSave; }
				set { mblnAutoSave = value; }
			}
			public bool Dirty {
				get { return mblnDirty; }
			}
			/// <summary>
			/// No duplicate check: adding an existing key appends a second element, and later
			/// lookups with SelectSingleNode find only the first in document order.
			/// </summary>
			public void Add(Settings.AppSetting newSetting) {
				XmlElement xAddKey = cfg.CreateElement(NEWELEMENT);
				XmlAttribute xAKey = cfg.CreateAttribute("key");
				xAKey.Value = newSetting.Key;
				xAddKey.Attributes.Append(xAKey);
				xAKey = cfg.CreateAttribute("value");
				xAKey.Value = newSetting.Value;
				xAddKey.Attributes.Append(xAKey);
				xAS.AppendChild(xAddKey);
				mblnDirty = true;
				if (AutoSave) {
					Save();
				}
			}
			/// <summary>
			/// Appends the element like Add(AppSetting) does, then returns the bound setting.
			/// </summary>
			public Settings.AppSetting Add(string Key, string Value) {
				// The parent is this collection, so a later change to the returned setting's Value
				// is written through Update.
				Settings.AppSetting newSetting = new Settings.AppSetting(Key, Value, this);
				Add(newSetting);
				return newSetting;
			}
			/// <summary>
			/// Returns a detached copy of the stored value, or throws ArgumentOutOfRangeException
			/// if no add element has that key.
			/// </summary>
			public Settings.AppSetting Item(string Key) {
				XmlNode xFind;
				string strKey = XPATH_KEY_ADD_KEY;
				xFind = xAS.SelectSingleNode(string.Format(strKey, Key));
				if (xFind == null) {
					throw new ArgumentOutOfRangeException("Key", Key, "The item you wanted to update does not exists.");
				}
				// This setting has no parent, so setting Key or Value on it, here or by the
				// caller, never writes back to the document.
				Settings.AppSetting newSetting = new Settings.AppSetting();

				newSetting.Key = Key;
				// Reads the second attribute, relying on the same key-then-value order as Update.
				newSetting.Value = xFind.Attributes.Item(1).Value;
				return newSetting;
			}
			public void RemoveByKey(Settings.AppSetting Setting) {
				XmlNode xFind;
				string strKey = XPATH_KEY_ADD_KEY;
				xFind = xAS.SelectSingleNode(string.Format(strKey, Setting.Key));
				mblnDirty = true;
				if (AutoSave) {
					Save();
				}
			}
			public void RemoveByKey(string Key) {

			}
			/// <summary>
			/// Writes the value under an existing key and returns a setting bound to this
			/// collection.
			/// </summary>
			public Settings.AppSetting Update(string Key, string Value) {
				Settings.AppSetting newSetting = new Settings.AppSetting(Key, Value, this);
				Update(newSetting);
				return newSetting;
			}
			public void Update(Settings.AppSetting newSetting) {
				XmlNode xFind;
				string strKey = XPATH_KEY_ADD_KEY;
				xFind = xAS.SelectSingleNode(string.Format(strKey, newSetting.Key));
				if (xFind == null) {
					throw new ArgumentOutOfRangeException("Key", newSetting.Key, "The item you wanted to update does not exists.");
				}
				// Item(1) is the second attribute. This relies on each add element having key
				// first and value second, the order Add writes them.
				xFind.Attributes.Item(1).Value = newSetting.Value;
				mblnDirty = true;
				if (AutoSave) {
					Save();
				}
			}
			/// <summary>
			/// Writes the whole document whether or not Dirty is set.
			/// </summary>
			public void Save() {
				cfg.Save(mstrFileName);
				mblnDirty = false;
			}

			/// <summary>
			/// Get an array of AppSetting items.
			/// </summary>
			private Settings.AppSetting[] GetAllItems() {
				XmlNodeList xServers = xAS.SelectNodes(XPATH_KEY_ADD);
				XmlAttributeCollection attribs;
				// The array is sized to the match count, so an empty section yields an empty
				// array.
				Settings.AppSetting[] newSetting = new Settings.AppSetting[xServers.Count];
				Settings.AppSetting thisSetting;
				// i starts at -1 and is incremented before each store, so the first element goes
				// to index 0.
				int i = -1;
				foreach (XmlNode xServer in xServers) {
					i++;
					attribs = xServer.Attributes;
					// The same key-then-value attribute order is assumed here.
					thisSetting = new Settings.AppSetting(attribs.Item(0).Value, attribs.Item(1).Value, this);
					newSetting[i] = thisSetting;
				}
				return newSetting;
			}

			/// <summary>
			/// Walks a fixed array; changes to the document after GetEnumerator are not seen by
			/// this iterator.
			/// </summary>
			private class Iterator : IEnumerator
			{
				private Settings.AppSetting[] mData;
				private int Index = -1;
				public Iterator(Settings.AppSetting[] Keys)
				{
					mData = Keys;
				}
				#region IEnumerator Members

				public object Current
				{
					// Reading Current before the first MoveNext, or after MoveNext has returned
					// false, indexes outside the array and throws IndexOutOfRangeException.
					get { return mData[Index]; }
				}

				public bool MoveNext()
				{
					Index += 1;
					// With three items, MoveNext returns true for Index 0, 1 and 2, then false;
					// with an empty array the first call returns false.
					if (Index <= mData.Length - 1) {
						return true;
					}
					else {
						return false;
					}
				}

				public void Reset()
				{
					Index = -1;
				}
				#endregion
			}

			#region IEnumerable Members

			/// <summary>
			/// Each enumeration reads the document again, so it reflects adds made since the
			/// previous one.
			/// </summary>
			public System.Collections.IEnumerator GetEnumerator()
			{
				maItems = GetAllItems();
				return new Iterator(maItems);
			}

			#endregion
		}

		#endregion


		#region "Windows Form Designer generated code "
		/// <summary>
		/// Builds the controls, sets their layout and wires the three button handlers and the Load
		/// handler.
		/// </summary>
		private void InitializeComponent() {
            this.label1 = new System.Windows.Forms.Label();
            this.LblRckDir = new System.Windows.Forms.Label();
            this.FBD = new System.Windows.Forms.FolderBrowserDialog();
            this.BtnRackDir = new System.Windows.Forms.Button();
            this.BtnSave = new System.Windows.Forms.Button();
            this.BtnClose = new System.Windows.Forms.Button();
            this.LblVM600Dir = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.BtnVM600Dir = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.CmbSerialPort = new System.Windows.Forms.ComboBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.ChkAdvMode = new System.Windows.Forms.CheckBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(16, 24);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(216, 24);
            this.label1.TabIndex = 0;
            this.label1.Text = "MPS Rack Files Default Directory (*.rck) :";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // LblRckDir
            // 
            this.LblRckDir.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.LblRckDir.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.LblRckDir.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LblRckDir.Location = new System.Drawing.Point(232, 16);
            this.LblRckDir.Name = "LblRckDir";
            this.LblRckDir.Size = new System.Drawing.Size(440, 32);
            this.LblRckDir.TabIndex = 1;
            // 
            // BtnRackDir
            // 
            this.BtnRackDir.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BtnRackDir.Location = new System.Drawing.Point(680, 24);
            this.BtnRackDir.Name = "BtnRackDir";
            this.BtnRackDir.Size = new System.Drawing.Size(80, 24);
            this.BtnRackDir.TabIndex = 2;
            this.BtnRackDir.Text = "Browse";
            this.BtnRackDir.Click += new System.EventHandler(this.BtnRackDir_Click);
            // 
            // BtnSave
            // 
            this.BtnSave.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.BtnSave.Location = new System.Drawing.Point(205, 152);
            this.BtnSave.Name = "BtnSave";
            this.BtnSave.Size = new System.Drawing.Size(112, 24);
            this.BtnSave.TabIndex = 3;
            this.BtnSave.Text = "Save";
            this.BtnSave.Click += new System.EventHandler(this.BtnSave_Click);
            // 
            // BtnClose
            // 
            this.BtnClose.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.BtnClose.Location = new System.Drawing.Point(445, 152);
            this.BtnClose.Name = "BtnClose";
            this.BtnClose.Size = new System.Drawing.Size(104, 24);
            this.BtnClose.TabIndex = 4;
            this.BtnClose.Text = "Close";
            this.BtnClose.Click += new System.EventHandler(this.BtnClose_Click);
            // 
            // LblVM600Dir
            // 
            this.LblVM600Dir.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.LblVM600Dir.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LblVM600Dir.Location = new System.Drawing.Point(232, 56);
            this.LblVM600Dir.Name = "LblVM600Dir";
            this.LblVM600Dir.Size = new System.Drawing.Size(440, 32);
            this.LblVM600Dir.TabIndex = 5;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(32, 56);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(200, 24);
            this.label3.TabIndex = 6;
            this.label3.Text = "VM600 Files Default Directory (*.xls) :";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // BtnVM600Dir
            // 
            this.BtnVM600Dir.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BtnVM600Dir.Location = new System.Drawing.Point(680, 56);
            this.BtnVM600Dir.Name = "BtnVM600Dir";
            this.BtnVM600Dir.Size = new System.Drawing.Size(80, 24);
            this.BtnVM600Dir.TabIndex = 7;
            this.BtnVM600Dir.Text = "Browse";
            this.BtnVM600Dir.Click += new System.EventHandler(this.BtnVM600Dir_Click);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(112, 104);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(120, 24);
            this.label2.TabIndex = 8;
            this.label2.Text = "Serial Port Number :";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // CmbSerialPort
            // 
            this.CmbSerialPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.CmbSerialPort.Location = new System.Drawing.Point(240, 104);
            this.CmbSerialPort.Name = "CmbSerialPort";
            this.CmbSerialPort.Size = new System.Drawing.Size(64, 21);
            this.CmbSerialPort.TabIndex = 9;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.ChkAdvMode);
            this.groupBox1.Location = new System.Drawing.Point(3, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(765, 144);
            this.groupBox1.TabIndex = 10;
            this.groupBox1.TabStop = false;
            // 
            // ChkAdvMode
            // 
            this.ChkAdvMode.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.ChkAdvMode.Location = new System.Drawing.Point(512, 104);
            this.ChkAdvMode.Name = "ChkAdvMode";
            this.ChkAdvMode.Size = new System.Drawing.Size(128, 24);
            this.ChkAdvMode.TabIndex = 0;
            this.ChkAdvMode.Text = "Advanced Mode :";
            this.ChkAdvMode.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // Settings
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.Color.DarkGray;
            this.ClientSize = new System.Drawing.Size(778, 184);
            this.Controls.Add(this.CmbSerialPort);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.BtnVM600Dir);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.LblVM600Dir);
            this.Controls.Add(this.BtnClose);
            this.Controls.Add(this.BtnSave);
            this.Controls.Add(this.BtnRackDir);
            this.Controls.Add(this.LblRckDir);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "Settings";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Settings";
            this.Load += new System.EventHandler(this.Settings_Load);
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion


		/// <summary>
		/// A cancelled dialog leaves the stored folder and its label unchanged.
		/// </summary>
		private void BtnRackDir_Click(object sender, System.EventArgs e) {
			if (this.FBD.ShowDialog() == DialogResult.OK) {
				this.DefaultRackDir = this.FBD.SelectedPath;
				LblRckDir.Text = DefaultRackDir;
			}
		}

		private void BtnSave_Click(object sender, System.EventArgs e) {
			// Update throws ArgumentOutOfRangeException when a key is absent, so the configuration
			// file must already hold all four keys. Because the throw comes before the in-memory
			// assignments and Save, a missing key leaves both the file and the running settings
			// unchanged. Item throws the same way, so every key is looked up before the first
			// Update changes the document.
			foreach (string Key in new string[] { "MPSDefaultDirectory", "VM600DefaultDirectory", "SerialPort", "AdvancedMode" })
				ConfManager.Item(Key);
			ConfManager.Update("MPSDefaultDirectory", this.DefaultRackDir);
			ConfManager.Update("VM600DefaultDirectory", this.DefaultVM600Dir);

			// The selected boxed int gives its number as text, so port 7 is stored as "7".
			ConfManager.Update("SerialPort", CmbSerialPort.Items[CmbSerialPort.SelectedIndex].ToString());
			string tempMode = "";
			if (this.ChkAdvMode.Checked)
				tempMode = "1";
			else
				tempMode = "0";
            
			// Advanced mode is stored as "1" or "0".
			ConfManager.Update("AdvancedMode", tempMode);

			// Saving the file alone does not affect the running program; these assignments apply
			// the choices immediately.
			IRC4.Settings.IRC4Settings.DefaultMPSDirectory = this.DefaultRackDir;
			IRC4.Settings.IRC4Settings.DefaultVM600Directory = this.DefaultVM600Dir;
			// The items run from 1 to 20, so the conversion always fits in a byte.
			IRC4.Settings.IRC4Settings.SerialPort = Convert.ToByte(CmbSerialPort.Items[CmbSerialPort.SelectedIndex]);
			IRC4.Settings.IRC4Settings.AdvancedMode = this.ChkAdvMode.Checked;

			// AutoSave is off, so the Update calls only change the loaded document and set Dirty;
			// nothing reaches disk until this call.
			ConfManager.Save();
			// The form closes only after the file is written; an exception above leaves it open.
			this.Close();
		}

		private void BtnVM600Dir_Click(object sender, System.EventArgs e) {
			if (this.FBD.ShowDialog() == DialogResult.OK) {
				this.DefaultVM600Dir = this.FBD.SelectedPath;
				LblVM600Dir.Text = DefaultVM600Dir;
			}
		}

		private void Settings_Load(object sender, System.EventArgs e) {

		}

		/// <summary>
		/// Closes without writing anything, so Browse picks and port or mode changes are discarded.
		/// </summary>
		private void BtnClose_Click(object sender, System.EventArgs e) {
			this.Close();
		}

	}
}
