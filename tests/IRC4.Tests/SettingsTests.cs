/*
 * Works on a temporary copy of the shipped configuration file through Forms.Settings.AppSettings.
 * The first test saves three keys, reads the appSettings back through System.Configuration and
 * loads them with MainFrm.LoadSettings into the static IRC4Settings. The second checks that a key
 * absent from the file throws and leaves both the object and the file unchanged. The shared
 * collection keeps these tests from running beside SerialLinkTests, which also set
 * IRC4Settings.SerialPort.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using IRC4.Forms;
using IRC4.Settings;
using Xunit;

namespace IRC4.Tests
{
	/// <summary>
	/// The shipped configuration file (a copy of it), as Settings saves it and the start loads it.
	/// </summary>
	[Collection("SerialPort setting")]
	public class SettingsTests
	{
		[Fact]
		public void SavedSettingsAreLoadedAtTheNextStart()
		{
			string File = Path.GetTempFileName();
			// Overwriting the empty temporary file keeps the shipped copy itself untouched.
			System.IO.File.Copy("Data/IRC4Configurator.exe.config", File, true);
			try
			{
				Forms.Settings.AppSettings Config = new Forms.Settings.AppSettings(File);
				Config.Update("MPSDefaultDirectory", "/data/racks");
				Config.Update("SerialPort", "3");
				Config.Update("AdvancedMode", "1");
				Config.Save();

				ExeConfigurationFileMap Map = new ExeConfigurationFileMap();
				Map.ExeConfigFilename = File;
				NameValueCollection AppSettings = new NameValueCollection();
				// Copies every appSettings key into a NameValueCollection, the form that
				// LoadSettings takes.
				foreach (KeyValueConfigurationElement Setting in ConfigurationManager.OpenMappedExeConfiguration(Map, ConfigurationUserLevel.None).AppSettings.Settings)
					AppSettings[Setting.Key] = Setting.Value;
				MainFrm.LoadSettings(AppSettings);
				Assert.Equal("/data/racks", IRC4Settings.DefaultMPSDirectory);
				// DefaultVM600Directory was not updated, so it keeps the value from the shipped
				// file, which is expected to be empty.
				Assert.Equal("", IRC4Settings.DefaultVM600Directory);
				Assert.Equal(3, IRC4Settings.SerialPort);
				Assert.True(IRC4Settings.AdvancedMode);
			}
			finally
			{
				System.IO.File.Delete(File);
			}
		}

		[Fact]
		public void AbsentKeyIsRefusedAndNothingIsSaved()
		{
			string File = Path.GetTempFileName();
			System.IO.File.Copy("Data/IRC4Configurator.exe.config", File, true);
			try
			{
				Forms.Settings.AppSettings Config = new Forms.Settings.AppSettings(File);
				// Update throws for a key the file does not have, before anything is marked dirty.
				Assert.Throws<ArgumentOutOfRangeException>(() => { Config.Update("BaudRate", "9600"); });
				Assert.False(Config.Dirty);
				// A fresh AppSettings on the same file still reads the shipped SerialPort value,
				// so nothing was written.
				Assert.Equal("1", new Forms.Settings.AppSettings(File).Item("SerialPort").Value);
			}
			finally
			{
				System.IO.File.Delete(File);
			}
		}
	}
}
