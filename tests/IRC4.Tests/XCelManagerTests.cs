/*
 * Loads spreadsheets from Data through XCelManager.LoadExcelFile and checks the IRC_Config entries
 * it builds or the messages it reports. Load adds every MessageIHMEvent message to the Messages
 * list, which is shared by all loads in one test. Because of that, a later assertion can look for
 * a message from either of two files loaded in turn. Relay entries come in pairs, a LOGIC entry
 * followed by a RESET entry, so RLn's logic is at index 2n - 2.
 */
using System.Collections.Generic;
using IRC4.FileManager;
using IRC4.Structures;
using Xunit;

namespace IRC4.Tests
{
	/// <summary>
	/// The VM600 spreadsheet through XCelManager.LoadExcelFile (Data/*.xls).
	/// </summary>
	public class XCelManagerTests
	{
		private List<string> Messages = new List<string>();

		private XCelManager Load(string File, bool Expected)
		{
			XCelManager Manager = new XCelManager();
			Manager.MessageIHMEvent += delegate(string Message, bool Error) { Messages.Add(Message); };
			// The result is checked against Expected here, so a test that expects failure still
			// gets the manager and the messages.
			Assert.Equal(Expected, Manager.LoadExcelFile("Data/" + File));
			return Manager;
		}

		[Fact]
		public void TwoSlotFileImportsItsRelays()
		{
			IRC_Config[] Configs = Load("vm600.xls", true).GetIRC4ConfigArray;
			Assert.Equal(new byte[] { 5, 6 }, new byte[] { Configs[0].VM600.SlotNumber, Configs[1].VM600.SlotNumber });
			Assert.Equal("SIGNALs LOGIC", Configs[0].VM600.HeaderExcel.GetValue(1, 6));
			RelayConfiguration[] Relays = Configs[0].VM600.RelayConfig;
			// Eight relays give sixteen entries, one LOGIC and one RESET for each.
			Assert.Equal(16, Relays.Length);
			Assert.Equal(1, Relays[0].RelayNumber);
			Assert.Equal(LogicalType.RLY_LOGIC, Relays[0].LogicType);
			Assert.Equal(LogicalType.RLY_RESET, Relays[1].LogicType);
			Assert.Equal("K1", Relays[0].OutputTag);
			Assert.True(Relays[0].Latch);
			// ConfTime is in hundredths of a second, so 50 stands for 0.5 s.
			Assert.Equal(50, Relays[0].ConfTime);
			Assert.True(Relays[0].RLY_INV);
			Assert.Equal(" ( AMC1_OC0 AND RAW_1 ) ", Relays[0].LogicExpression);
			Assert.Equal(25, Relays[6].ConfTime);
			Assert.Equal(" ( DB ) ", Relays[5].LogicExpression);
			Assert.Equal(" ( RAW_12 OR RAW_13 ) ", Configs[1].VM600.RelayConfig[0].LogicExpression);
			// 0.29 s, whose product by 100 falls just below 29 in double.
			Assert.Equal(29, Configs[1].VM600.RelayConfig[2].ConfTime);
		}

		[Fact]
		public void LinkedRowsTakeTheirPairsValues()
		{
			RelayConfiguration[] Relays = Load("vm600.xls", true).GetIRC4ConfigArray[0].VM600.RelayConfig;
			// RL2_LOGIC is empty: it takes RL1_LOGIC's values and equation.
			Assert.True(Relays[2].IsLinked);
			Assert.Equal(Relays[0].LogicExpression, Relays[2].LogicExpression);
			Assert.True(Relays[2].Latch);
			Assert.Equal(50, Relays[2].ConfTime);
			Assert.True(Relays[2].RLY_INV);
			// An empty RESET beside a LOGIC equation of its own becomes (AR).
			Assert.False(Relays[1].IsLinked);
			Assert.Equal("(AR)", Relays[1].LogicExpression);
			// RL7 and RL8 are both empty: neither is used.
			Assert.True(Relays[12].NotUsed);
			Assert.True(Relays[14].NotUsed);
			Assert.Equal("Not Used.", Relays[14].LogicExpression);
		}

		[Fact]
		public void BadCellsAreReportedWithTheirRow()
		{
			Load("errors.xls", false);
			// Each message names the faulty field and the spreadsheet row where it was found.
			Assert.Contains("Latch Format Error (must be ON or OFF), Row 3", Messages);
			Assert.Contains("CONF TIME Range Error (must be from 0 to 1s), Row 22", Messages);
			Assert.Contains("NE/NDE Format Incorrect (Must be NE or NDE), Row 41", Messages);
			Assert.Contains("Invalid Relay Number, Row 60", Messages);
		}

		[Fact]
		public void DuplicatedSlotAndWrongTitleAreRefused()
		{
			Load("duplicated.xls", false);
			// Messages still holds the first file's message when the second file is loaded.
			Assert.Contains("IRC4 Slot Number Duplicated, Slot Number :5", Messages);
			Load("badtitle.xls", false);
			Assert.Contains("Excel Header doesn't equal to Relay configuration IRC SLOT !", Messages);
		}
	}
}
