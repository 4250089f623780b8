using System;
using System.Collections;
using System.Threading;
using System.Windows.Forms;


namespace IRC4.SerialLink
{
	/// <summary>
	/// Description résumée de Layer2.
	/// </summary>
	public class Layer2Manager
	{
		/// <summary>
		/// Milliseconds. Used both as the emitter's wait for an acknowledge and as the receiver's
		/// maximum gap between two bytes of one frame.
		/// </summary>
		private const int TIMEOUT = 4000;

		#region enum
		private enum RxState
		{
			Waiting_SC,
			Waiting_FA,
			Waiting_FS,
		    Waiting_SV,
			Checking_CRC,
			CheckDuplicatedFrame,
			SendToUpperLayer,
			SendReceiveError,
			SendReceiveDone,
			Waiting_Char
		}		

		private enum StatusValue: byte
		{
			ReceiveDone = 0x00,
			ReceiveError = 0x01,
			NotReady = 0x02
		}

		private enum TxState: int 
		{
			WaitingOrder = 0,
			SendingFrame = 1,
			SendingAck = 2,
			Waiting_ACK = 3,
			SendingTxDone = 4,
			SendingTxError = 5
		} 
		#endregion

		#region Frame structure
		public class Layer2Frame
		{
			public byte SC = 0x1B;	//Start Character
			public byte FA = 0xFF;	//Frame Type (data=0xFF or Acknowledge=0x00)
			public byte FS;			//Frame Size
			/// <summary>
			/// Static, so the counter is shared by every data frame in the process. It starts at 0,
			/// so the first frame gets 1; after 0xFF it wraps to 1, never back to 0.
			/// </summary>
			public static byte FN; 	//Frame Number
			public byte SV;			//Status Value
			public Layer4Manager.Layer4Frame Layer4DATA;
			public UInt16 CRC16;					//CRC16 Frame
			public byte[] FrameArray;

			#region Constructors
			/// <summary>
			/// The order matters: FS sizes the CRC buffer, and the CRC is copied into FrameArray,
			/// so size, then CRC, then array.
			/// </summary>
			public Layer2Frame(Layer4Manager.Layer4Frame L4Data)
			{   //Layer 2 Data Frame Constructor
				Layer4DATA = L4Data;
				// Skipping 0 after the wrap keeps a new frame from matching the receiver's initial
				// LastFN of 0.
				if (Layer2Frame.FN == 0xFF) 
				{
					FN = 0x01;
				}
				else
				{
					FN++;
				} 
				ComputeFrameSize();
				ComputeCRC16();
				BuildFrameArray();
			}

			public Layer2Frame()
			{	//Layer 2 Acknowledge Frame Constructor
			}

			/// <summary>
			/// Building a Layer6 Frame and then a Layer4 frame
			/// </summary>
			public void BuildFrame( IRC4Protocol.typ TypeMessage, IRC4Protocol.di FunctionIdentification, IRC4Protocol.rw ReadWrite, IRC4Protocol.err Error)
			{
				FA = 0xFF;
				//Building a Layer 6 Frame
                Layer6Manager.Layer6Frame L6Frame = new Layer6Manager.Layer6Frame(TypeMessage, FunctionIdentification, ReadWrite, Error, null);
				//Building a layer 4 Frame
				Layer4DATA = new Layer4Manager.Layer4Frame(L6Frame);
				//Computing fields
				ComputeFrameSize();
				// Must follow ComputeFrameSize, because the CRC buffer length is FS - 2.
				ComputeCRC16();
				BuildFrameArray();
			}

			public void BuildFrame(IRC4Protocol.RequestType FrameType, IRC4.Structures.IRC_Config ConfigIRC)
			{
				FA = 0xFF;

			}


			/// <summary>
			/// Structure of Layer 2 acknowledge frame
			/// </summary>
			public void BuildAcknowledge(byte StatusValue)
			{

				FrameArray = new byte[3];
				FA = 0x00;
				SV = StatusValue;

				FrameArray[0] = SC;
				FrameArray[1] = FA;
				FrameArray[2] = SV;
			}
			#endregion


			#region Public Function
			public void ComputeCRC16()
			{   //CRC computation function
				
				// Covers everything except the two CRC bytes: SC, FA, FS, FN and the payload. For
				// example, FS = 16 gives 14 bytes, 4 of header and 10 of payload.
				byte[] CRCBuffer = new byte[FS - 2];
				CRCBuffer[0] = SC;
				CRCBuffer[1] = FA;
				CRCBuffer[2] = FS;
				CRCBuffer[3] = FN;
				for (int CountBuffer = 0; CountBuffer < Layer4DATA.FrameArray.Length; CountBuffer++)
				{
					CRCBuffer[CountBuffer + 4] = Layer4DATA.FrameArray[CountBuffer];
				} 
				IRC4.CRC.Crc16Ccitt CRC16_Ccitt = new IRC4.CRC.Crc16Ccitt();
				
				this.CRC16 = CRC16_Ccitt.ComputeChecksum(CRCBuffer);
			}
			#endregion

			#region Private Function
			private void ComputeFrameSize()
			{	//FS computation function
				// FS counts 4 header bytes, the payload and 2 CRC bytes. A 10-byte payload gives
				// FS = 16. FS is one byte, so a payload above 249 bytes wraps.
				FS = (byte)this.Layer4DATA.FrameArray.Length;
				FS += 6;
			}

			private void BuildFrameArray()
			{	//FrameArray computation function
				FrameArray = new byte[FS];
				FrameArray[0] = SC;
				FrameArray[1] = FA;
				FrameArray[2] = FS;
				FrameArray[3] = FN;
				for (int CountBuffer = 0; CountBuffer < this.Layer4DATA.FrameArray.Length; CountBuffer++)
				{ 
					FrameArray[CountBuffer + 4] = this.Layer4DATA.FrameArray[CountBuffer];
				}
				// The CRC goes in the last two bytes, high byte first.
				FrameArray[FrameArray.Length - 2] = (byte)((CRC16 >> 8) & 0x00FF);
				FrameArray[FrameArray.Length - 1] = (byte)(CRC16 & 0x00FF);
			} 
			#endregion 
		}
		#endregion

		#region Layer2Emitter class
		private class Layer2Emitter
		{
			public delegate void SendRS232Message(byte[] Message);
			public event SendRS232Message SendMessage;

			#region Declaration
			public delegate void DlgTxError();
			public event DlgTxError TxError;
			public delegate void DlgTxDone();
			public event DlgTxDone TxDone;

			bool ResponseReceiveDone = false;

			System.Threading.Thread TxTask;
			System.Threading.AutoResetEvent MessageToSend = new AutoResetEvent(false);
			/// <summary>
			/// Auto-reset: each SendFrame uses up one signal, so only one caller at a time may
			/// replace L2Frame. The signal comes back only when the thread returns to
			/// WaitingOrder.
			/// </summary>
			System.Threading.AutoResetEvent EmitterFree = new AutoResetEvent(false);
			TxState Step;

			Layer2Frame L2Frame;
			#endregion

			#region Constructor
			public Layer2Emitter()
			{
				TxTask = new Thread(new ThreadStart(TxThread));
				TxTask.Name = "Layer 2 Emitter Thread";
				// A foreground thread keeps the process alive until Stop is called.
				TxTask.IsBackground = false;
			}
			#endregion

			#region Public functions
			public void Start()
			{   //Start Tx thread generator
				TxTask.Start();
			}
			public void Stop()
			{   //Stop Tx thread generator
				if (TxTask != null)
				{
					TxTask.Abort();
					TxTask.Join();
				}
			}
			public void SendFrame(Layer4Manager.Layer4Frame L4Frame)
			{   //Form a Layer 2 frame
				//Need to be called by an other thread
				//Building Layer 2 structure
				//L4Frame Layer 4 frame to send
				EmitterFree.WaitOne();
				L2Frame = new Layer2Frame(L4Frame);
				MessageToSend.Set();
			}
			public void SendAck(StatusValue SV)
			{	//Form Ack Layer2frame
				//Need to be called by the reveiver part
				//SV = The Status Value to send
				//Sent at once, so it never waits for the emitter, which may itself be
				//waiting for the peer's acknowledge.
				Layer2Frame Ack = new Layer2Frame();
				Ack.BuildAcknowledge((byte)SV);
				SendMessage(Ack.FrameArray);
			}
			public bool Rx_ReceivedDone
			{
				set
				{   //Set to true when response of event is sended
					ResponseReceiveDone = value;
				}
			}
			#endregion

			#region Private Functions
			private void TxThread()
			{
				byte AttemptCounter = 0;
				System.DateTime CurrentDate = System.DateTime.Now;
				try
				{
					// Signals before the first WaitOne, so the first SendFrame does not
					// block. Setting it again at WaitingOrder leaves the event signalled only
					// once.
					EmitterFree.Set();
					while (true)
					{
						switch (Step)
						{
							case TxState.WaitingOrder:
								EmitterFree.Set();
								AttemptCounter = 0;
								MessageToSend.WaitOne(); //Waiting Layer 2 frame
								if (L2Frame.FA == 0x00)
								{
									Step = TxState.SendingAck;
								}
								else
								{
									Step = TxState.SendingFrame;
								}
								break;
							case TxState.SendingFrame:
								// An acknowledge that came while no frame was waiting for one
								// must not complete this frame.
								ResponseReceiveDone = false;
								SendMessage(L2Frame.FrameArray);
								Step = TxState.Waiting_ACK;
								// The timeout runs from the last send, so each resend gets a full
								// TIMEOUT again.
								CurrentDate = System.DateTime.Now;
								break;
							case TxState.SendingAck:
								SendMessage(L2Frame.FrameArray);
								Step = TxState.WaitingOrder;
								break;
							case TxState.Waiting_ACK:
								System.TimeSpan DeltaTime = System.DateTime.Now.Subtract(CurrentDate);
								if ((int)DeltaTime.TotalMilliseconds > TIMEOUT)
								{
									AttemptCounter++;
									// The first send plus two resends: the third timeout reports
									// TxError, so at most 3 sends happen, about 12 s in total.
									if (AttemptCounter > 2)
									{
										Step = TxState.SendingTxError;
										ResponseReceiveDone = false;
									}
									else
									{
										ResponseReceiveDone = false;
										Step = TxState.SendingFrame;
									}
								}
								// Set from the receiver thread when a ReceiveDone acknowledge
								// arrives. Any other status value leaves the frame to be resent on
								// timeout.
								if (ResponseReceiveDone)
								{
									ResponseReceiveDone = false;
									Step = TxState.SendingTxDone;
								}
								break;
							case TxState.SendingTxDone:
								TxDone();
								Step = TxState.WaitingOrder;
								break;
							case TxState.SendingTxError:
								TxError();
								Step = TxState.WaitingOrder;
								break;
							default:
								break;
						}
						// Polls every millisecond, because Waiting_ACK has no event to block on.
						Thread.Sleep(1);
					}
				}
				catch ( ThreadAbortException )
				{
				}
				catch( ThreadInterruptedException ) {}
			}
			#endregion
		}
		#endregion

		#region Layer2Receiver class
		private class Layer2Receiver
		{
			#region Declaration
			public delegate void DlgEmitterStatusReceived(StatusValue SV);
			public event DlgEmitterStatusReceived ReceivedStatus;

			public delegate void DlgEmitterSendReceived(StatusValue SV);
			public event DlgEmitterSendReceived EmitterSendReceived;

			public delegate void DlgDataToUpperLayer(Layer4Manager.Layer4Frame L4Frame);
			public event DlgDataToUpperLayer SendToUpperLayer;

			Queue pFIFO_Rx; //Thread variables
			Thread RxTask;
			RxState Step = RxState.Waiting_SC;
			byte ReceivedByte = 0;


			public System.Threading.Mutex pSyncBuffer = new Mutex();
			#endregion

			#region Constructor
			public Layer2Receiver(ref Mutex SyncBuffer, ref Queue FIFO_Rx)
			{   //Layer 2 Receiver constructor
				//SyncBuffer Synchronization object
				//FIFO_Rx Queue for RX incomming byte

				pSyncBuffer = SyncBuffer;
				pFIFO_Rx = FIFO_Rx;
			}



			public Layer2Receiver()
			{
				pFIFO_Rx = Queue.Synchronized(new Queue());
			}
			#endregion

			#region Private functions
			private void RxThread()
			{   //Layer 2 Receiver thread function
				bool ReceivedByteFromRs232 = false;
				byte _Cpt = 0;
				ArrayList Buffer = new ArrayList();
				byte LastFN = 0;
				System.DateTime CurrentDate = System.DateTime.Now;

				try
				{
					while (true)
					{
						// Yields without a delay. The loop polls the queue and checks timeouts
						// even when no byte arrives.
						Thread.Sleep(0);
						ReceivedByteFromRs232 = false;
						pSyncBuffer.WaitOne();
						// A byte is taken only in the states that read one, so bytes that follow a
						// frame at once wait in the queue while the frame is checked and passed up.
						if (pFIFO_Rx.Count != 0 && (Step <= RxState.Waiting_SV || Step == RxState.Waiting_Char))
						{
							ReceivedByte = (byte)pFIFO_Rx.Dequeue();
							ReceivedByteFromRs232 = true;
						}
						pSyncBuffer.ReleaseMutex();

						//state machine
						System.TimeSpan DeltaTime;
						switch (Step)
						{
							// Every frame must begin with 0x1B. Other bytes are dropped until one
							// arrives.
							case RxState.Waiting_SC:
								if (!ReceivedByteFromRs232)
								{
									continue;
								}
								if (ReceivedByte == 0x1B)//SC
								{
									Buffer.Add(ReceivedByte);
									Step = RxState.Waiting_FA;
									CurrentDate = System.DateTime.Now;
								}
								else
								{
									Buffer.Clear();
									_Cpt = 0;
								}
								break;
							case RxState.Waiting_FA:
								DeltaTime = System.DateTime.Now.Subtract(CurrentDate);
								if ((int)DeltaTime.TotalMilliseconds > TIMEOUT)
								{
									Step = RxState.Waiting_SC;
									Buffer.Clear();
									// A byte after the timeout is checked as the start of a new frame.
									goto case RxState.Waiting_SC;
								}
								if (!ReceivedByteFromRs232)
								{
									continue;
								}
								// Any other byte after SC is ignored, and the state stays
								// Waiting_FA until the timeout resets it.
								if (ReceivedByte == 0xFF) //Data frame
								{
									Buffer.Add(ReceivedByte);
									Step = RxState.Waiting_FS;
									CurrentDate = System.DateTime.Now;
								}
								else if (ReceivedByte == 0x00) //ACK frame
								{
									Buffer.Add(ReceivedByte);
									Step = RxState.Waiting_SV;
									CurrentDate = System.DateTime.Now;
								}
								break;
							case RxState.Waiting_SV: //Layer 2 Acknowledge frame
								DeltaTime = System.DateTime.Now.Subtract(CurrentDate);
								if ((int)DeltaTime.TotalMilliseconds > TIMEOUT)
								{
									Step = RxState.Waiting_SC;
									Buffer.Clear();
									// A byte after the timeout is checked as the start of a new frame.
									goto case RxState.Waiting_SC;
								}
								if (!ReceivedByteFromRs232)
								{
									continue;
								}
								//Sending received event
								ReceivedStatus((StatusValue)ReceivedByte);
								Step = RxState.Waiting_SC;
								Buffer.Clear();
								break;
							case RxState.Waiting_FS:  //Layer 2 data frame
								DeltaTime = System.DateTime.Now.Subtract(CurrentDate);
								if ((int)DeltaTime.TotalMilliseconds > TIMEOUT)
								{
									Step = RxState.Waiting_SC;
									Buffer.Clear();
									// A byte after the timeout is checked as the start of a new frame.
									goto case RxState.Waiting_SC;
								}
								if (!ReceivedByteFromRs232)
								{
									continue;
								}
								// Header and CRC alone take 6 bytes, so a smaller FS cannot be a
								// valid frame.
								if (ReceivedByte < 6)
								{	//Frame size shorter than header and CRC
									Step = RxState.Waiting_SC;
									Buffer.Clear();
									break;
								}
								// SC, FA and FS are already read, so FS - 3 bytes remain: FN, the
								// payload and the CRC. For example, FS = 16 leaves 13 bytes.
								_Cpt = (byte)(ReceivedByte - 3);
								Buffer.Add(ReceivedByte);
								Step = RxState.Waiting_Char;
								CurrentDate = System.DateTime.Now;
								break;
							case RxState.Waiting_Char:
								DeltaTime = System.DateTime.Now.Subtract(CurrentDate);
								if ((int)DeltaTime.TotalMilliseconds > TIMEOUT)
								{
									Step = RxState.Waiting_SC;
									Buffer.Clear();
									// A byte after the timeout is checked as the start of a new frame.
									goto case RxState.Waiting_SC;
								}
								if (!ReceivedByteFromRs232)
								{
									continue;
								}
								Buffer.Add(ReceivedByte);
								_Cpt--;
								if (_Cpt == 0)
								{
									Step = RxState.Checking_CRC;
								}
								break;
							case RxState.Checking_CRC:
								
								IRC4.CRC.Crc16Ccitt CRC16_Ccitt = new IRC4.CRC.Crc16Ccitt();
								byte _ByteHighCRC = (byte)Buffer[Buffer.Count - 2];
								byte _ByteLowCRC = (byte)Buffer[Buffer.Count - 1];
								// The last two received bytes are compared with
								// ComputeChecksumBytes over everything before them, in that order.
								byte[] ComputedCRC = CRC16_Ccitt.ComputeChecksumBytes((byte[])(Buffer.GetRange(0,Buffer.Count - 2).ToArray(typeof(byte))));

								if ((ComputedCRC[0] == _ByteHighCRC) & (ComputedCRC[1] == _ByteLowCRC))
								{   //CRC OK
									Step = RxState.CheckDuplicatedFrame;
								}
								else
								{   //CRC Error
									Step = RxState.SendReceiveError;
								}
								break;
							case RxState.CheckDuplicatedFrame:
								// Only a repeat of the last accepted FN counts as a duplicate. It
								// is acknowledged again so the sender stops resending, but it is
								// not passed up a second time.
								if (LastFN == (byte)Buffer[3])
								{	//Duplicated Frame
									Step = RxState.SendReceiveDone;
								}
								else
								{   //New Frame
									Step = RxState.SendToUpperLayer;
								}
								// Updated on both paths, so a duplicate keeps LastFN where it was.
								LastFN = (byte)Buffer[3];
								break;
							case RxState.SendReceiveDone:
								EmitterSendReceived(StatusValue.ReceiveDone);
								Step = RxState.Waiting_SC;
								Buffer.Clear();
								break;
							case RxState.SendReceiveError:
								EmitterSendReceived(StatusValue.ReceiveError);
								Step = RxState.Waiting_SC;
								Buffer.Clear();
								break;
							case RxState.SendToUpperLayer:
								Layer4Manager.Layer4Frame L4Buffer = new Layer4Manager.Layer4Frame();
								// Strips the 4 header bytes and the 2 CRC bytes, leaving FS - 6
								// payload bytes.
								L4Buffer.FrameArray = (byte[])(Buffer.GetRange(4, Buffer.Count - 6).ToArray(typeof(byte)));
								SendToUpperLayer(L4Buffer);
								// Every delivered frame is followed by a ReceiveDone acknowledge.
								Step = RxState.SendReceiveDone;
								break;
							default:
								break;
						}
					}
				}
				catch ( ThreadAbortException )
				{
				}
				catch( ThreadInterruptedException ) {}
			}
			#endregion

			#region Public functions
			public void Start()
			{   //Start Rx Thread
				RxTask = new Thread(new ThreadStart(RxThread));
				RxTask.Name = "Layer 2 Receiver Thread";
				// A foreground thread, so Stop must be called for the process to exit.
				RxTask.IsBackground = false;
				RxTask.Start();
			}

			public void Stop()
			{   //Stop Rx Thread
				if (RxTask != null)
				{   //Shoot Thread Rx RS 232
					RxTask.Abort();
					RxTask.Join();
				}
			}

			public byte RxByte
			{
				set
				{   //Returns characters received in the queue
					pFIFO_Rx.Enqueue(value);
				}	
			}
			#endregion
		}

		#endregion

		#region layer 2 IRC4
		//----------------------------------------
		//     Layer 2 Communication functions
		//
		//----------------------------------------

		#region Member

		//Declaration des délégués
		public delegate void DlgDataToUpperLayer(Layer4Manager.Layer4Frame L4Frame);
		public event DlgDataToUpperLayer DataToUpperLayer; //Raised when the layer 2 frame is correct 


		public delegate void DlgTxDone();
		public event DlgTxDone TxDone;
		public delegate void DlgTxError();
		public event DlgTxError TxError;


		static System.Threading.Mutex SyncBuffer = new Mutex();  //Object de syncronistaion
		private static Queue FIFO_Rx = Queue.Synchronized(new Queue());

		ArrayList WholeMessage = new ArrayList(); //Tableau binaire de configuration

		Layer1Manager L1 = new Layer1Manager(); //Objet de communication de niveau 1

		Layer2Emitter Emitter = new Layer2Emitter();  
		Layer2Receiver Receiver = new Layer2Receiver();

		bool pSerialPortOk = false;
		#endregion

		#region Constructeur 
		/// <summary>
		/// Both threads start even when InitCom fails. SerialPortOk reports the result.
		/// </summary>
		public Layer2Manager(int ComPort)
		{

			L1.RxCharEvent += new Layer1Manager.RxChar(this.L1_RxCharEvent);       //conection de la fonction "RxCar" un evenement "RxCharEvent" de la classe niveau 1 (Layer1Manager)
			L1.MessageIHMEvent += new MessageIHMManager(this.L1_MessageIHMEvent);  //conection de la fonction "InfoIHM" à l'évenement ""OnMessageIHM"

			pSerialPortOk = L1.InitCom(ComPort);       

			Emitter.SendMessage += new Layer2Emitter.SendRS232Message(Emitter_SendMessage);
			Emitter.TxDone += new Layer2Emitter.DlgTxDone(Emitter_TxDone);
			Emitter.TxError += new Layer2Emitter.DlgTxError(Emitter_TxError);
			Emitter.Start();

			Receiver.ReceivedStatus += new Layer2Receiver.DlgEmitterStatusReceived(Receiver_ReceivedStatus);
			Receiver.EmitterSendReceived += new Layer2Receiver.DlgEmitterSendReceived(Receiver_EmitterSendReceived);
			Receiver.SendToUpperLayer += new Layer2Receiver.DlgDataToUpperLayer(Receiver_SendToUpperLayer);
			Receiver.Start();

		}
		#endregion

		#region Public methods
		public bool SerialPortOk
		{	//Returns Serial port Status
			get
			{
				return pSerialPortOk;
			}
		}
		/// <summary>
		/// Closes the port first, then stops the emitter and receiver threads, which are foreground
		/// threads.
		/// </summary>
		public void Kill()
		{
			//Close COM serial port
			L1.Close();
			L1.Dispose();

			//Shoot Thread Tx RS 232
			Emitter.Stop();
			//Shoot Thread Rx RS 232
			Receiver.Stop();

		}

        /// <summary>
        /// Keeps the UI responsive for 5 s so that pending frames can finish, then shuts the link
        /// down.
        /// </summary>
        public void Wait()
        {
            System.DateTime BeginTime = System.DateTime.Now;
            System.TimeSpan Elapsed;
            do
            {
                Elapsed = System.DateTime.Now.Subtract(BeginTime);
                Application.DoEvents();
            } while ((int)Elapsed.TotalMilliseconds < 5000);
            Kill();
        }

		/// <summary>
		/// Layer 4 Frame to send
		/// </summary>
		public Layer4Manager.Layer4Frame FrameFromUpperLayer
		{
			set
			{
				// Blocks the caller while a previous frame is still in progress.
				Emitter.SendFrame(value);
			}
		}
		#endregion

		#region Notification of Layer 2 Function
		//---------------------------------------------------
		//  Notification function (interrupt like function)
		//---------------------------------------------------

		private void L1_RxCharEvent(byte ch)
		{
			// The same mutex is taken by the receiver thread around Dequeue, so adding and
			// removing a byte never overlap.
			Receiver.pSyncBuffer.WaitOne();
			Receiver.RxByte = ch;
			Receiver.pSyncBuffer.ReleaseMutex();
		}


		private void L1_MessageIHMEvent(string Message, bool Error)
		{

		}
		#endregion

		#region Event for Receiver

		private void Receiver_ReceivedStatus(Layer2Manager.StatusValue SV)
		{
			// Only ReceiveDone completes a send. ReceiveError and NotReady leave the emitter to
			// resend after the timeout.
			if (SV == StatusValue.ReceiveDone)
			{
				Emitter.Rx_ReceivedDone = true;
			}
		}

		private void Receiver_EmitterSendReceived(Layer2Manager.StatusValue SV)
		{
			// Runs on the receiver thread and writes the acknowledge at once.
			Emitter.SendAck(SV);
		}

		private void Receiver_SendToUpperLayer(Layer4Manager.Layer4Frame L4Frame)
		{
			// Raised without a null check, so a handler must be attached before data frames
			// arrive. The same holds for TxDone and TxError.
			DataToUpperLayer(L4Frame); //Send event to upper layer
		}

		#endregion

		#region Event for Emitter
		private void Emitter_SendMessage(byte[] Message)
		{
			// Frames and acknowledges come from two threads; one is written at a time.
			lock (L1)
				L1.SendMessage(Message);
		}

		private void Emitter_TxDone()
		{
			TxDone();
		}

		private void Emitter_TxError()
		{
			TxError();
		}
		#endregion
		#endregion


	}
}
