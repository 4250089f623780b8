/*
 * Runs the serial stack over a pty pair that socat links as the files COM7 and COM8 in the working
 * directory. Layer6Manager on COM7 talks to IRC4Board or BoardLayer6Simulation on COM8, and lower
 * tests drive Layer4Manager or Layer2Manager on COM7 while writing raw frames on COM8 through two
 * FileStreams. Each test instance starts its own socat process in the constructor and kills it in
 * Dispose, and every test releases both ends in a finally. The collection attribute keeps these
 * tests from running alongside SettingsTests, since both set the static IRC4Settings.SerialPort.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using IRC4.Forms;
using IRC4.SerialLink;
using IRC4.Settings;
using IRC4.Structures;
using Xunit;

namespace IRC4.Tests
{
	/// <summary>
	/// Layer6Manager (COM7) against the board stand-in on BoardLayer6Simulation (COM8), over a
	/// socat pty pair started by the test.
	/// </summary>
	[Collection("SerialPort setting")]
	public class SerialLinkTests : IDisposable
	{
		private Process Socat;

		public SerialLinkTests()
		{
			// Removing old links first means the wait loop below sees only the links made by this
			// socat process.
			File.Delete("COM7");
			File.Delete("COM8");
			Socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=COM7 pty,raw,echo=0,link=COM8") { UseShellExecute = false });
			// Waits at most 50 × 100 ms = 5 s for both links, then carries on in either case.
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
				// Each LI word takes its instruction byte plus 0x40 as argument; for example, 0x01
				// gives 0x41, which reads back as the word 0x0141.
				Word.Argument = (byte)(Instruction + 0x40);
				Relay.LICodeArray.Add(Word);
			}
			return Relay;
		}

		[Fact]
		public void ConfigurationAndInversionMapAreWrittenThenReadBack()
		{
			// The second argument is expected back as the low byte of the status word, checked
			// below.
			IRC4Board Board = new IRC4Board(8, 5);
			Layer6Manager Remote = new Layer6Manager(7);
			try
			{
				Assert.True(Remote.SerialPortOk);
				IRC4Protocol.Result_SystemStatus_Read Status = Remote.Send_ReadStatus_Command();
				Assert.Equal(IRC4Protocol.TxResult.TxOK, Status.TxStatus);
				Assert.Equal(IRC4Protocol.err.NoErrorDone, Status.Status);
				Assert.Equal(5u, Status.StatusWord & 0xFF);

				// Logic and reset code for relay 3 are written one after the other and read back
				// apart: three words for logic and two for reset.
				Assert.Equal(IRC4Protocol.err.NoErrorDone, Remote.Send_ConfWrite_Command(Relay(3, LogicalType.RLY_LOGIC, 0x01, 0x02, 0x0F)).Status);
				Assert.Equal(IRC4Protocol.err.NoErrorDone, Remote.Send_ConfWrite_Command(Relay(3, LogicalType.RLY_RESET, 0x01, 0x0F)).Status);
				IRC4Protocol.Result_Configuration_Read Read = Remote.Send_ConfRead_Command(3, LogicalType.RLY_LOGIC);
				Assert.Equal(IRC4Protocol.TxResult.TxOK, Read.TxStatus);
				Assert.Equal(0x83, Read.RelayConfigurationByte);
				Assert.Equal(new ushort[] { 0x0141, 0x0242, 0x0F4F }, Array.ConvertAll(Read.LICodeData, w => w.Word));
				Assert.Equal(2, Remote.Send_ConfRead_Command(3, LogicalType.RLY_RESET).LICodeData.Length);

				// Both maps have their top and low bits set, so a read that lost or moved bytes
				// would not match.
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
		public void ClosingTheSerialDialogsReleasesThePort()
		{
			IRC4Board Board = new IRC4Board(8, 5);
			try
			{
				// Both dialogs take the port from this setting; the Layer6Manager opened after
				// them can reach the board only if closing them left COM7 free.
				IRC4Settings.SerialPort = 7;
				foreach (Form Dialog in new Form[] { new DownloadFrm(new IRC_Config[1]), new ImportForm(false) })
				{
					Dialog.Show();
					Dialog.Close();
				}
				Layer6Manager Remote = new Layer6Manager(7);
				try
				{
					Assert.Equal(IRC4Protocol.TxResult.TxOK, Remote.Send_ReadStatus_Command().TxStatus);
				}
				finally
				{
					Remote.KillAll();
				}
			}
			finally
			{
				Board.Stop();
			}
		}

		[Fact]
		public void ReplyOfTheWrongFunctionOrTooShortGivesInvalidData()
		{
			BoardLayer6Simulation Board = new BoardLayer6Simulation(8);
			bool Short = false;
			// The handler answers an inversion map read either with a configuration-read result
			// (the wrong function) or with an inversion-map frame of only 2 data bytes; the
			// transfer succeeds both times, but the content is refused as InvalidData.
			Board.InversionMapReadAsk += delegate
			{
				if (Short)
					Board.SyncSend(new Layer6Manager.Layer6Frame(IRC4Protocol.typ.Information, IRC4Protocol.di.InversionMap, IRC4Protocol.rw.Read, IRC4Protocol.err.NoErrorDone, new byte[2]));
				else
					Board.Send_ConfReadResult(IRC4Protocol.err.NoErrorDone, new RelayConfiguration());
			};
			Layer6Manager Remote = new Layer6Manager(7);
			try
			{
				IRC4Protocol.Result_InversionMap_Read Map = Remote.Send_InversionMapRead_Command();
				Assert.Equal(IRC4Protocol.TxResult.TxOK, Map.TxStatus);
				Assert.Equal(IRC4Protocol.err.InvalidData, Map.Status);

				Short = true;
				Map = Remote.Send_InversionMapRead_Command();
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
		public void FrameTheHostDidNotAskForIsNotTakenAsTheReply()
		{
			BoardLayer6Simulation Board = new BoardLayer6Simulation(8);
			Board.InversionMapReadAsk += delegate
			{
				// The answer comes 200 ms after the request, while the configuration result queued
				// about 500 ms earlier has already arrived unasked; the host must skip it and
				// return the map values 5 and 3.
				Thread.Sleep(200);
				Board.Send_InversionMAP(IRC4Protocol.err.NoErrorDone, 5, 3);
			};
			Layer6Manager Remote = new Layer6Manager(7);
			try
			{
				ThreadPool.QueueUserWorkItem(delegate { Board.Send_ConfReadResult(IRC4Protocol.err.NoErrorDone, new RelayConfiguration()); });
				Thread.Sleep(500);
				IRC4Protocol.Result_InversionMap_Read Map = Remote.Send_InversionMapRead_Command();
				Assert.Equal(IRC4Protocol.TxResult.TxOK, Map.TxStatus);
				Assert.Equal(IRC4Protocol.err.NoErrorDone, Map.Status);
				Assert.Equal(5UL, Map.RawBus);
				Assert.Equal(3, Map.OCBus);
			}
			finally
			{
				Remote.KillAll();
				Board.KillAll();
			}
		}

		[Fact]
		public void FramesArrivingTogetherMakeOneMessage()
		{
			Layer4Manager Link = new Layer4Manager(7);
			ArrayList Received = new ArrayList();
			Link.DataToUpperLayer += delegate(Layer6Manager.Layer6Frame Frame) { Received.Add(Frame.FrameArray); };
			// The board end is opened twice, once for writing and once for reading, for the reason
			// given on Open.
			using (FileStream Cable = Open(FileAccess.Write), Reply = Open(FileAccess.Read))
			{
				try
				{
					// Frame 0 carries the message size (5 data bytes + 3) and the frame count.
					byte[] Frame0 = DataFrame(0x51, 0, 0, 8, 2, 0x11, 0x22, 0x33), Frame1 = DataFrame(0x52, 1, 0x44, 0x55);
					// Both frames go out in one write, so they arrive together; a length of 0
					// means Exchange reads no acknowledge.
					Exchange(Cable, Reply, Frame0.Concat(Frame1).ToArray(), 0);
					// Polls for at most 50 × 20 ms = 1 s until the assembled message is passed up.
					for (int i = 0; i < 50 && Received.Count == 0; i++)
						Thread.Sleep(20);
					Assert.Equal(new byte[] { 0x11, 0x22, 0x33, 0x44, 0x55 }, (byte[])Received[0]);
				}
				finally
				{
					Link.Kill();
				}
			}
		}

		[Fact]
		public void BothEndsSendingAtOnceAreBothAcknowledged()
		{
			// Two Layer2Managers face each other on the two ends, and each sends a one-byte frame
			// at the same time. Each must acknowledge the other's frame while it waits for its own
			// acknowledge, or TxDone is not raised within 3 s.
			Layer2Manager Host = new Layer2Manager(7), Board = new Layer2Manager(8);
			AutoResetEvent HostDone = new AutoResetEvent(false), BoardDone = new AutoResetEvent(false);
			Host.TxDone += delegate { HostDone.Set(); };
			Board.TxDone += delegate { BoardDone.Set(); };
			foreach (Layer2Manager Link in new Layer2Manager[] { Host, Board })
			{
				Link.TxError += delegate { };
				Link.DataToUpperLayer += delegate { };
			}
			try
			{
				Host.FrameFromUpperLayer = new Layer4Manager.Layer4Frame { FrameArray = new byte[] { 0xA1 } };
				Board.FrameFromUpperLayer = new Layer4Manager.Layer4Frame { FrameArray = new byte[] { 0xB2 } };
				Assert.True(HostDone.WaitOne(3000));
				Assert.True(BoardDone.WaitOne(3000));
			}
			finally
			{
				Host.Kill();
				Board.Kill();
			}
		}

		[Fact]
		public void AcknowledgeWithNoFrameWaitingCompletesNothing()
		{
			Layer2Manager Link = new Layer2Manager(7);
			AutoResetEvent Done = new AutoResetEvent(false);
			Link.TxDone += delegate { Done.Set(); };
			Link.TxError += delegate { };
			Link.DataToUpperLayer += delegate { };
			using (FileStream Cable = Open(FileAccess.Write), Reply = Open(FileAccess.Read))
			{
				try
				{
					// This is the same acknowledge the link itself sends for a good frame, while
					// 0x1B 0x00 0x01 is its refusal.
					byte[] Ack = { 0x1B, 0x00, 0x00 };
					// The acknowledge arrives with nothing waiting, and the pause gives the link
					// time to read it before a frame is queued.
					Exchange(Cable, Reply, Ack, 0);
					Thread.Sleep(300);
					Link.FrameFromUpperLayer = new Layer4Manager.Layer4Frame { FrameArray = new byte[] { 0xA1 } };
					// Reads the link's frame off the cable: 6 bytes of framing plus the one
					// payload byte, as in DataFrame.
					Assert.Equal(7, Exchange(Cable, Reply, new byte[0], 7).Length);
					// The earlier acknowledge must not count for this frame, so TxDone is raised
					// only after the second one.
					Assert.False(Done.WaitOne(500));
					Exchange(Cable, Reply, Ack, 0);
					Assert.True(Done.WaitOne(2000));
				}
				finally
				{
					Link.Kill();
				}
			}
		}

		[Fact]
		public void FrameWithBadCrcIsRefusedAndNotPassedUp()
		{
			Layer2Manager Link = new Layer2Manager(7);
			ArrayList Received = new ArrayList();
			Link.DataToUpperLayer += delegate(Layer4Manager.Layer4Frame Frame) { Received.Add(Frame.FrameArray); };
			using (FileStream Cable = Open(FileAccess.Write), Reply = Open(FileAccess.Read))
			{
				try
				{
					// FS is 9, the whole length including the CRC, which covers the first seven
					// bytes.
					byte[] Frame = { 0x1B, 0xFF, 9, 0x77, 0xA1, 0xB2, 0xC3, 0, 0 };
					byte[] Crc = new IRC4.CRC.Crc16Ccitt().ComputeChecksumBytes(new byte[] { 0x1B, 0xFF, 9, 0x77, 0xA1, 0xB2, 0xC3 });
					Frame[7] = Crc[0];
					// Flipping the low bit of the second CRC byte makes the check fail.
					Frame[8] = (byte)(Crc[1] ^ 0x01);
					// A bad CRC gets the refusing acknowledge, and nothing is passed up.
					Assert.Equal(new byte[] { 0x1B, 0x00, 0x01 }, Exchange(Cable, Reply, Frame));
					Assert.Empty(Received);

					Frame[8] = Crc[1];
					Assert.Equal(new byte[] { 0x1B, 0x00, 0x00 }, Exchange(Cable, Reply, Frame));
					Assert.Equal(new byte[] { 0xA1, 0xB2, 0xC3 }, (byte[])Received[0]);
				}
				finally
				{
					Link.Kill();
				}
			}
		}

		/// <summary>
		/// The board end of the cable (COM8). Writes and reads use two streams: a buffered stream
		/// that reads, then writes a few bytes, sends the bytes it read again.
		/// </summary>
		private static FileStream Open(FileAccess Access)
		{
			// bufferSize 1 keeps each stream close to the pty, with almost no buffering on either
			// side.
			return new FileStream("COM8", FileMode.Open, Access, FileShare.ReadWrite, 1);
		}

		/// <summary>Writes bytes on the cable and reads the reply (a 3-byte acknowledge by default).</summary>
		private static byte[] Exchange(FileStream Cable, FileStream Reply, byte[] Frame, int Length = 3)
		{
			Cable.Write(Frame, 0, Frame.Length);
			// Flush makes sure the bytes reach the pty before waiting for the reply.
			Cable.Flush();
			byte[] Ack = new byte[Length];
			// Read may return fewer bytes than asked, so the loop goes on until Length bytes are
			// in; with Length 0 nothing is read.
			for (int n = 0; n < Length; )
				n += Reply.Read(Ack, n, Length - n);
			return Ack;
		}

		/// <summary>A layer 2 data frame: SC, FA, FS, FN, the payload and its CRC.</summary>
		private static byte[] DataFrame(byte Number, params byte[] Payload)
		{
			// The frame is the payload plus 6 bytes: 4 in front and the 2-byte CRC at the end. For
			// example, 3 payload bytes make FS = 9.
			byte[] Frame = new byte[Payload.Length + 6];
			new byte[] { 0x1B, 0xFF, (byte)Frame.Length, Number }.CopyTo(Frame, 0);
			Payload.CopyTo(Frame, 4);
			// The CRC covers every byte except the last two, and its bytes are stored in the order
			// ComputeChecksumBytes returns them.
			new IRC4.CRC.Crc16Ccitt().ComputeChecksumBytes(Frame.Take(Frame.Length - 2).ToArray()).CopyTo(Frame, Frame.Length - 2);
			return Frame;
		}
	}
}
