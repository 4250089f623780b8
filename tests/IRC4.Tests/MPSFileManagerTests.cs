/*
 * Builds a rack image in the Rack byte array, writes it to a temporary file and checks what
 * MPSFileManager.ExtractRackData and GetMPSConfigStruct make of it. xUnit creates a new instance
 * for each test, so the constructor rebuilds the same image every time and a test may overwrite
 * parts of it before calling Extract. One test checks symbolic names and normal states on both
 * buses and the inversion map built from them. The other checks the return codes for a missing
 * file, an empty slot and images with parts cleared.
 */
using System;
using System.IO;
using System.Text;
using IRC4.FileManager;
using IRC4.Structures;
using Xunit;

namespace IRC4.Tests
{
	/// <summary>
	/// Rack images written here, read through MPSFileManager.ExtractRackData: one AMC8 (rack slot
	/// 3), one MPC4 (rack slot 4) and the IRC4 (rack slot 5).
	/// </summary>
	public class MPSFileManagerTests
	{
		/// <summary>
		/// A 10518-byte head followed by 15 blocks of 65536 bytes, so Block gives offsets inside
		/// the array for slots 0 through 14.
		/// </summary>
		private byte[] Rack = new byte[10518 + 15 * 65536];

		private void Int(int Offset, int Value)
		{
			// The four bytes come in BitConverter's machine byte order and overwrite whatever was
			// at Offset.
			BitConverter.GetBytes(Value).CopyTo(Rack, Offset);
		}

		private int Block(int RackSlot)
		{
			// For example, slot 3 starts at 10518 + 196608 = 207126.
			return 10518 + 65536 * RackSlot;
		}

		private void Module(int RackSlot, int Type, string Name)
		{
			// Each module has a 72-byte record counted from slot 3: slot 3 uses offsets 500 and
			// 504, and slot 4 uses 572 and 576.
			Int(500 + 72 * (RackSlot - 3), 1);
			Int(504 + 72 * (RackSlot - 3), Type);
			Encoding.ASCII.GetBytes(Name).CopyTo(Rack, Block(RackSlot));
		}

		/// <summary>Raw line Line is used and driven by the module of RackSlot.</summary>
		private void RawLine(int Line, int RackSlot)
		{
			Int(1796 + 4 * Line, 1);
			if (RackSlot != 0)
				Rack[8214 + 36 * Line + RackSlot - 3] = 1;
		}

		public MPSFileManagerTests()
		{
			Module(3, 10, "AMC1");
			Int(Block(3) + 16 + 4 * 0, unchecked((int)0x80000001));	// OC line 0, inverted
			Int(Block(3) + 16 + 4 * 2, int.MinValue);				// OC line 2
			Int(Block(3) + 80 + 4 * 5, 1);							// raw line 10 (output 5), inverted
			RawLine(10, 3);
			Module(4, 19, "MPC1");
			Int(Block(4) + 4692 + 4 * 3, 4 + 9);					// alarm 3 drives OC line 9
			Int(Block(4) + 5088 + 4 * 11, 1);						// raw line 5 (state 11), inverted
			RawLine(5, 4);
			RawLine(40, 4);
			RawLine(20, 0);
			Module(5, 99, "IRC4");
		}

		/// <summary>
		/// Writes the array as it stands at this call; the finally deletes the file even when
		/// ExtractRackData throws, and the manager keeps the extracted data for GetMPSConfigStruct.
		/// </summary>
		private int Extract(MPSFileManager Manager, int Slot)
		{
			string Path = System.IO.Path.GetTempFileName();
			File.WriteAllBytes(Path, Rack);
			try { return Manager.ExtractRackData(Path, Slot); }
			finally { File.Delete(Path); }
		}

		[Fact]
		public void BothBusesGetTheModulesSymbolsAndNormalStates()
		{
			MPSFileManager Manager = new MPSFileManager();
			// A return of 0 means the rack data for slot 5 was extracted.
			Assert.Equal(0, Extract(Manager, 5));
			IRC_Config Config = new IRC_Config();
			Config.MPS = Manager.GetMPSConfigStruct;
			InputLine[] OC = Config.MPS.OCBus, Raw = Config.MPS.RawBus;
			Assert.Equal(16, OC.Length);
			Assert.Equal(new string[] { "AMC1_OC0", "OC_1", "AMC1_OC2", "MPC1_OC9" },
				new string[] { OC[0].SymbolicName, OC[1].SymbolicName, OC[2].SymbolicName, OC[9].SymbolicName });
			Assert.Equal(new byte[] { 1, 0, 0, 0 }, new byte[] { OC[0].NormalState, OC[1].NormalState, OC[2].NormalState, OC[9].NormalState });
			Assert.Equal(64, Raw.Length);
			Assert.Equal(new string[] { "RAW_0", "MPC1_5", "AMC1_10", "RAW_20", "MPC1_40" },
				new string[] { Raw[0].SymbolicName, Raw[5].SymbolicName, Raw[10].SymbolicName, Raw[20].SymbolicName, Raw[40].SymbolicName });
			Assert.Equal(new byte[] { 0, 1, 1, 0, 0 }, new byte[] { Raw[0].NormalState, Raw[5].NormalState, Raw[10].NormalState, Raw[20].NormalState, Raw[40].NormalState });

			Assert.True(Config.FillInversionMAP());
			Assert.Equal(0x0001, Config.InversionMAP.OCBus);
			// 0x0420 = 0x400 + 0x20 = bits 10 and 5, the two raw lines set up as inverted.
			Assert.Equal(0x0420UL, Config.InversionMAP.RawBus);
		}

		[Fact]
		public void EmptyOrMissingPartsGiveTheirCodes()
		{
			MPSFileManager Manager = new MPSFileManager();
			// No file gives 1, before any rack data is read.
			Assert.Equal(1, Manager.ExtractRackData("missing.rck", 5));
			// Slot 6 has no module record, and slot 15 lies past the blocks the image holds; both
			// give 2.
			Assert.Equal(2, Extract(Manager, 6));
			Assert.Equal(2, Extract(Manager, 15));

			Int(Block(3) + 16, 1);
			Int(Block(3) + 24, 0);
			Int(Block(4) + 4692 + 12, 0);
			Assert.Equal(3, Extract(Manager, 5));
			Assert.Equal("OC_0", Manager.GetMPSConfigStruct.OCBus[0].SymbolicName);
			Assert.Equal(16, Manager.GetMPSConfigStruct.OCBus.Length);

			Int(Block(3) + 16, int.MinValue);
			for (int Line = 0; Line < 64; Line++)
				Int(1796 + 4 * Line, 0);
			Assert.Equal(4, Extract(Manager, 5));
		}
	}
}
