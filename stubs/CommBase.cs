// Stand-in for the serial library JH.CommBase, which is not in the repository and no registry
// serves: only what Layer1Manager calls. It opens the port named in the settings as a file (on
// this machine one end of a socat pty pair: Mono's SerialPort cannot set DTR/RTS on a pty) and
// moves real bytes; a reader thread hands each received byte to OnRxChar.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace JH.CommBase
{
	public abstract class CommBase : IDisposable
	{
		public enum Parity { none, odd, even, mark, space }
		public enum StopBits { one, onePointFive, two }
		public enum HSOutput { none, online, handshake, gate }

		public class CommBaseSettings
		{
			public string port = "COM1:";
			public int baudRate = 2400;
			public Parity parity = Parity.none;
			public int dataBits = 8;
			public StopBits stopBits = StopBits.one;
			public int txQueue = 0;
			public HSOutput useDTR = HSOutput.none;
			public HSOutput useRTS = HSOutput.none;
		}

		private FileStream stream;
		private Thread rxThread;
		private volatile bool online;

		protected virtual CommBaseSettings CommSettings() { return new CommBaseSettings(); }
		protected virtual void OnRxChar(byte ch) { }
		protected virtual void OnTxDone() { }

		/// <summary>
		/// Opens the port; false when it cannot be opened.
		/// </summary>
		public bool Open()
		{
			if (stream != null) return true;
			try
			{
				stream = new FileStream(CommSettings().port, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
			}
			catch
			{
				return false;
			}
			online = true;
			rxThread = new Thread(ReceiveThread);
			rxThread.Name = "CommBase Rx";
			rxThread.IsBackground = true;
			rxThread.Start();
			return true;
		}

		public void Close()
		{
			if (stream == null) return;
			online = false;
			if (rxThread != Thread.CurrentThread) rxThread.Join();
			stream.Close();
			stream = null;
		}

		public void Send(byte[] tosend)
		{
			stream.Write(tosend, 0, tosend.Length);
			stream.Flush();
			OnTxDone();
		}

		public void Flush()
		{
			stream.Flush();
		}

		/// <summary>
		/// A pty has no break condition: the state is only kept.
		/// </summary>
		public bool Break { get; set; }

		public void Dispose()
		{
			Close();
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct PollFd { public int fd; public short events; public short revents; }

		[DllImport("libc", SetLastError = true)]
		private static extern int poll([In, Out] PollFd[] fds, uint nfds, int timeout);

		/// <summary>
		/// Waits for input 100 ms at a time, so Close ends the thread.
		/// </summary>
		private void ReceiveThread()
		{
			PollFd[] fds = { new PollFd { fd = (int)stream.SafeFileHandle.DangerousGetHandle(), events = 1 } };
			byte[] buffer = new byte[256];
			try
			{
				while (online)
				{
					if (poll(fds, 1, 100) <= 0) continue;
					if ((fds[0].revents & 1) == 0) { Thread.Sleep(100); continue; }
					int n = stream.Read(buffer, 0, buffer.Length);
					for (int i = 0; i < n; i++) OnRxChar(buffer[i]);
				}
			}
			catch (Exception)
			{
				online = false;
			}
		}
	}
}
