// Stand-in for the IRC4 relay board (a device): answers every command of the serial link with
// BoardLayer6Simulation's Send_* methods from plain in-memory state.
// Usage: mono IRC4Board.exe <port number> <slot number>   (opens COM<port> in the current folder)
using System;
using System.Collections;
using System.Threading;
using IRC4.SerialLink;
using IRC4.Structures;

public class IRC4Board
{
	private BoardLayer6Simulation Board;
	private byte Slot;
	/// <summary>LI words written per relay byte (relay number, bit 7 set for the LOGIC equation).</summary>
	private Hashtable Configurations = new Hashtable();
	private ulong RawBusMap;
	private ushort OCBusMap;

	public IRC4Board(int ComPort, byte SlotNumber)
	{
		Slot = SlotNumber;
		Board = new BoardLayer6Simulation(ComPort);
		Board.SystemStatusReadAsk += delegate { Board.Send_BoardStatus(IRC4Protocol.err.NoErrorDone, Slot); };
		Board.TransferModeWriteAsk += delegate { Board.Send_SwitchModeResult(IRC4Protocol.err.NoErrorDone); };
		Board.ConfigurationWriteReceive += delegate(IRC4Protocol.err Error, byte RelayByte, ushort Size, LIWord[] Code)
		{
			Configurations[RelayByte] = new ArrayList(Code);
			Board.Send_ConfigurationResult(IRC4Protocol.err.NoErrorDone);
		};
		Board.ConfigurationReadAsk += delegate(byte RelayByte)
		{
			RelayConfiguration Relay = new RelayConfiguration();
			Relay.RelayNumber = (byte)(RelayByte & 0x0F);
			Relay.LogicType = (RelayByte & 0x80) != 0 ? LogicalType.RLY_LOGIC : LogicalType.RLY_RESET;
			Relay.LICodeArray = (ArrayList)Configurations[RelayByte];
			Board.Send_ConfReadResult(IRC4Protocol.err.NoErrorDone, Relay);
		};
		Board.InversionMapWriteReceive += delegate(IRC4Protocol.err Error, ulong Raw, ushort OC)
		{
			RawBusMap = Raw;
			OCBusMap = OC;
			Board.Send_InversionMAPWriteResult(IRC4Protocol.err.NoErrorDone);
		};
		Board.InversionMapReadAsk += delegate { Board.Send_InversionMAP(IRC4Protocol.err.NoErrorDone, RawBusMap, OCBusMap); };
		Board.InputOutputStatusAsk += delegate { Board.Send_IOStatus(IRC4Protocol.err.NoErrorDone, 0, 0, 0, 0, 0, 0, 0); };
	}

	public void Stop()
	{
		Board.KillAll();
	}

	public static void Main(string[] args)
	{
		new IRC4Board(Convert.ToInt32(args[0]), Convert.ToByte(args[1]));
		Console.WriteLine("IRC4 board stand-in on COM" + args[0] + ", slot " + args[1]);
		Thread.Sleep(Timeout.Infinite);
	}
}
