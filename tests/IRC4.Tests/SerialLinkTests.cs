using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Threading;
using IRC4.SerialLink;
using IRC4.Structures;
using Xunit;

namespace IRC4.Tests
{
	/// <summary>
	/// Layer6Manager (COM7) against the board stand-in on BoardLayer6Simulation (COM8), over a
	/// socat pty pair started by the test.
	/// </summary>
	public class SerialLinkTests : IDisposable
	{
		private Process Socat;

		public SerialLinkTests()
		{
			File.Delete("COM7");
			File.Delete("COM8");
			Socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=COM7 pty,raw,echo=0,link=COM8") { UseShellExecute = false });
			for (int i = 0; i < 50 && !(File.Exists("COM7") && File.Exists("COM8")); i++)
				Thread.Sleep(100);
		}

		public void Dispose()
		{
			Socat.Kill();
			Socat.WaitForExit();
		}

		private static RelayConfiguration Relay(byte Number, LogicalType Type, params byte[] Instructions)
		{
			RelayConfiguration Relay = new RelayConfiguration();
			Relay.RelayNumber = Number;
			Relay.LogicType = Type;
			Relay.LICodeArray = new ArrayList();
			foreach (byte Instruction in Instructions)
			{
				LIWord Word = new LIWord(Instruction);
				Word.Argument = (byte)(Instruction + 0x40);
				Relay.LICodeArray.Add(Word);
			}
			return Relay;
		}

		[Fact]
		public void ConfigurationAndInversionMapAreWrittenThenReadBack()
		{
			IRC4Board Board = new IRC4Board(8, 5);
			Layer6Manager Remote = new Layer6Manager(7);
			try
			{
				Assert.True(Remote.SerialPortOk);
				IRC4Protocol.Result_SystemStatus_Read Status = Remote.Send_ReadStatus_Command();
				Assert.Equal(IRC4Protocol.TxResult.TxOK, Status.TxStatus);
				Assert.Equal(IRC4Protocol.err.NoErrorDone, Status.Status);
				Assert.Equal(5u, Status.StatusWord & 0xFF);

				Assert.Equal(IRC4Protocol.err.NoErrorDone, Remote.Send_ConfWrite_Command(Relay(3, LogicalType.RLY_LOGIC, 0x01, 0x02, 0x0F)).Status);
				Assert.Equal(IRC4Protocol.err.NoErrorDone, Remote.Send_ConfWrite_Command(Relay(3, LogicalType.RLY_RESET, 0x01, 0x0F)).Status);
				IRC4Protocol.Result_Configuration_Read Read = Remote.Send_ConfRead_Command(3, LogicalType.RLY_LOGIC);
				Assert.Equal(IRC4Protocol.TxResult.TxOK, Read.TxStatus);
				Assert.Equal(0x83, Read.RelayConfigurationByte);
				Assert.Equal(new ushort[] { 0x0141, 0x0242, 0x0F4F }, Array.ConvertAll(Read.LICodeData, w => w.Word));
				Assert.Equal(2, Remote.Send_ConfRead_Command(3, LogicalType.RLY_RESET).LICodeData.Length);

				Assert.Equal(IRC4Protocol.err.NoErrorDone, Remote.Send_InversionMapWrite_Command(0x8000000000000009UL, 0x8001).Status);
				IRC4Protocol.Result_InversionMap_Read Map = Remote.Send_InversionMapRead_Command();
				Assert.Equal(IRC4Protocol.TxResult.TxOK, Map.TxStatus);
				Assert.Equal(0x8000000000000009UL, Map.RawBus);
				Assert.Equal(0x8001, Map.OCBus);
			}
			finally
			{
				Remote.KillAll();
				Board.Stop();
			}
		}

		[Fact]
		public void ReplyOfTheWrongFunctionGivesInvalidData()
		{
			BoardLayer6Simulation Board = new BoardLayer6Simulation(8);
			Board.InversionMapReadAsk += delegate { Board.Send_ConfReadResult(IRC4Protocol.err.NoErrorDone, new RelayConfiguration()); };
			Layer6Manager Remote = new Layer6Manager(7);
			try
			{
				IRC4Protocol.Result_InversionMap_Read Map = Remote.Send_InversionMapRead_Command();
				Assert.Equal(IRC4Protocol.TxResult.TxOK, Map.TxStatus);
				Assert.Equal(IRC4Protocol.err.InvalidData, Map.Status);
			}
			finally
			{
				Remote.KillAll();
				Board.KillAll();
			}
		}

		[Fact]
		public void FrameWithBadCrcIsRefusedAndNotPassedUp()
		{
			Layer2Manager Link = new Layer2Manager(7);
			ArrayList Received = new ArrayList();
			Link.DataToUpperLayer += delegate(Layer4Manager.Layer4Frame Frame) { Received.Add(Frame.FrameArray); };
			using (FileStream Cable = new FileStream("COM8", FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1))
			{
				try
				{
					byte[] Frame = { 0x1B, 0xFF, 9, 0x77, 0xA1, 0xB2, 0xC3, 0, 0 };
					byte[] Crc = new IRC4.CRC.Crc16Ccitt().ComputeChecksumBytes(new byte[] { 0x1B, 0xFF, 9, 0x77, 0xA1, 0xB2, 0xC3 });
					Frame[7] = Crc[0];
					Frame[8] = (byte)(Crc[1] ^ 0x01);
					Assert.Equal(new byte[] { 0x1B, 0x00, 0x01 }, Exchange(Cable, Frame));
					Assert.Empty(Received);

					Frame[8] = Crc[1];
					Assert.Equal(new byte[] { 0x1B, 0x00, 0x00 }, Exchange(Cable, Frame));
					Assert.Equal(new byte[] { 0xA1, 0xB2, 0xC3 }, (byte[])Received[0]);
				}
				finally
				{
					Link.Kill();
				}
			}
		}

		/// <summary>Writes a frame on the cable and reads the 3-byte acknowledge.</summary>
		private static byte[] Exchange(FileStream Cable, byte[] Frame)
		{
			Cable.Write(Frame, 0, Frame.Length);
			Cable.Flush();
			byte[] Ack = new byte[3];
			for (int n = 0; n < 3; )
				n += Cable.Read(Ack, n, 3 - n);
			return Ack;
		}
	}
}
