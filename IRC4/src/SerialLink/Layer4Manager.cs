/*
 * Splits outgoing Layer6 payloads into numbered Layer4 frames and rebuilds incoming Layer4 frames
 * into Layer6 payloads, between a Layer2Manager and the layer above. Outgoing data goes through
 * FrameFromUpperLayer, which cuts it into frames and hands them to an emitter thread; that thread
 * passes them one by one to Layer2. Incoming frames from Layer2 are queued for a receiver thread.
 * That thread runs a state machine that checks frame order and total size, then raises
 * DataToUpperLayer with the rebuilt payload. Both threads start in the constructor and stop only
 * through Kill.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows.Forms;

namespace IRC4.SerialLink
{
    /// <summary>
    /// Joins a Layer2Manager with two worker threads, one per direction, and passes Layer2's
    /// transmit events straight up.
    /// </summary>
    public class Layer4Manager
    {
        public event DlgDataToUpperLayer DataToUpperLayer;
        public event DlgTxDone TxDone;
        public event DlgTxError TxError;
        public delegate void DlgDataToUpperLayer(Layer6Manager.Layer6Frame L6Frame);
        public delegate void DlgTxDone();
        public delegate void DlgTxError();

        /// <summary>
        /// Owns the reassembly thread. Frames reach it from L2_DataToUpperLayer and leave through
        /// Receiver_SendToUpperLayer.
        /// </summary>
        private Layer4Receiver Receiver = new Layer4Receiver();
        /// <summary>
        /// Owns the send thread. Frames reach it from FrameFromUpperLayer and leave through
        /// Emitter_SendToLowerLayer.
        /// </summary>
        private Layer4Emitter Emitter = new Layer4Emitter();
        /// <summary>
        /// Read from Layer2 once in the constructor and not refreshed afterwards.
        /// </summary>
        private bool pSerialPortOk = false;
        private Layer2Manager L2;
        /// <summary>
        /// Largest full frame, header included. Frame 0 has a 4-byte header (FN, two MS bytes, FC),
        /// so it carries 245 data bytes. Later frames have a 1-byte header and carry 248.
        /// </summary>
        const byte MaxFrameSize = 249;
        /// <summary>
        /// In milliseconds. This is how long the receiver waits for each follow-up frame of a
        /// message.
        /// </summary>
        const int TIMEOUT=10000;//10  seconds

        class Layer4Receiver
        {
            
            public delegate void DlgDataToUpperLayer(Layer6Manager.Layer6Frame L6Frame);
            /// <summary>
            /// Normal path: WaitingFN0 → ExtractMSFC → WaitingFrames (skipped for single-frame
            /// messages) → CkeckMessageSize → SendToUpperLayer → WaitingFN0. Any failed check goes
            /// back to WaitingFN0.
            /// </summary>
            private enum RxState { WaitingFN0, ExtractMSFC, WaitingFrames, CkeckMessageSize, SendToUpperLayer }
            public event DlgDataToUpperLayer SendToUpperLayer;
            private RxState Step = RxState.WaitingFN0;
            private Layer4Frame pL4Frame;
            // Frames wait here in arrival order; the semaphore counts them, so none is lost when
            // several arrive before the thread reads the first.
            private Queue pL4Frames = Queue.Synchronized(new Queue());
            private System.Threading.Thread RxTask;
            
            /// <summary>
            /// Counts frames that are queued but not yet read. It is released once per enqueue, so
            /// each WaitOne is matched with exactly one Dequeue.
            /// </summary>
            private System.Threading.Semaphore pFrameReceived = new System.Threading.Semaphore(0, int.MaxValue);

            public Layer4Receiver()
            {
            }

            /// <summary>
            /// Runs one state per loop pass. Step and the locals below keep their values between
            /// passes, which lets a message build up across several frames.
            /// </summary>
            private void RxThread()
            {
                ArrayList FrameList=new ArrayList();
                // ReceivedSize and MessageSize both include the 3 header bytes of frame 0 (MS and
                // FC), so they can be compared directly.
                UInt16 ReceivedSize = 0, MessageSize = 0;
                byte CurrentFrameNumber = 0, RemainingFrames = 0;
                try
                {
                    while (true)
                    {
                        switch (Step)
                        {
                            case RxState.WaitingFN0:
                                FrameList.Clear();
                                // Waits with no time limit. Between messages, the thread only
                                // wakes when a new frame arrives.
                                pFrameReceived.WaitOne();
                                pL4Frame = (Layer4Frame)pL4Frames.Dequeue();
                                // Short or null frames are skipped and Step stays WaitingFN0. Any
                                // frame not numbered 0 is also dropped here, so a message can only
                                // start at frame 0.
                                if (pL4Frame == null || pL4Frame.FrameArray == null || pL4Frame.FrameArray.Length < 4)
                                {
                                    break;
                                }
                                CurrentFrameNumber = pL4Frame.FrameArray[0];
                                if (CurrentFrameNumber == 0)
                                {
                                    Step = RxState.ExtractMSFC;
                                }
                                break;
                            case RxState.ExtractMSFC:
                                byte[] Frame0 = pL4Frame.FrameArray;
                                if (Frame0 == null || Frame0.Length < 4)
                                {
                                    Step = RxState.WaitingFN0;
                                    break;
                                }
                                // MS is stored big-endian, high byte first, in bytes 1–2.
                                MessageSize = (ushort)((Frame0[1] << 8) + Frame0[2]);
                                // Byte 3 is the frame count FC. Frame 0 counts itself, so FC=1
                                // gives 0 remaining and goes straight to the size check. An FC of
                                // 0 wraps to 255 here.
                                RemainingFrames = (byte)(Frame0[3]-1);
                                // Only the frame-number byte is removed. The MS and FC bytes stay
                                // in this chunk, so ReceivedSize starts at 3 plus frame 0's data.
                                // SendToUpperLayer removes them later.
                                byte[] ContentOfFrame0 = new byte[Frame0.Length - 1];
                                Array.Copy(Frame0, 1, ContentOfFrame0, 0, ContentOfFrame0.Length);
                                FrameList.Add(ContentOfFrame0);
                                ReceivedSize = (ushort)ContentOfFrame0.Length;
                                if (RemainingFrames > 0)
                                {
                                    Step = RxState.WaitingFrames;
                                }
                                else
                                {
                                    Step = RxState.CkeckMessageSize;
                                }
                                break;
                            case RxState.WaitingFrames:
                                //Wait for 10 seconds (TIMEOUT)
                                if (!pFrameReceived.WaitOne(TIMEOUT, false))
                                {
                                    // A missing follow-up frame abandons the whole message. The
                                    // partial FrameList is cleared when WaitingFN0 runs again.
                                    Step = RxState.WaitingFN0;
                                }
                                else
                                {
                                    // The frame is dequeued before any check, so a rejected frame
                                    // is consumed and lost, even if it is a new frame 0.
                                    // CurrentFrameNumber is incremented inside the comparison
                                    // below, so frames must be numbered 1, 2, 3… after frame 0.
                                    pL4Frame = (Layer4Frame)pL4Frames.Dequeue();
                                    byte[] NextFrame = pL4Frame.FrameArray;
                                    if (NextFrame == null || NextFrame.Length < 1)
                                    {
                                        Step = RxState.WaitingFN0;
                                    }
                                    else if (NextFrame[0] != (CurrentFrameNumber += 1))
                                    {
                                        Step = RxState.WaitingFN0;//Deffect in frames order (frame missing ???)
                                    }
                                    else if (ReceivedSize + (NextFrame.Length - 1) > UInt16.MaxValue)
                                    {
                                        // Stops the ushort ReceivedSize from wrapping past 65535,
                                        // which could otherwise make the size check below pass by
                                        // accident.
                                        Step = RxState.WaitingFN0;
                                    }
                                    else
                                    {
                                        // Removes the frame-number byte. Only data is kept from
                                        // follow-up frames.
                                        byte[] Datas= new byte[NextFrame.Length-1];
                                        Array.Copy(NextFrame, 1, Datas, 0, Datas.Length);
                                        FrameList.Add(Datas);
                                        ReceivedSize+=(ushort)Datas.Length;
                                            RemainingFrames--;
                                            // The message is complete when the FC−1 follow-up
                                            // frames have all arrived in order.
                                            if (RemainingFrames == 0)
                                        {
                                            Step = RxState.CkeckMessageSize;
                                        }
                                    }
                                }
                                break;
                            case RxState.CkeckMessageSize:
                                // Example with 600 payload bytes: MS=603. Frame 0 adds 3+245, then
                                // 248, then 107, so ReceivedSize=603 and the message is accepted.
                                // Any other total drops the whole message.
                                if(MessageSize!=ReceivedSize)
                                {
                                    Step = RxState.WaitingFN0;
                                    FrameList.Clear();
                                }
                                else
                                {
                                    Step = RxState.SendToUpperLayer;
                                }
                                break;
                            case RxState.SendToUpperLayer:
                                // ReceivedSize−3 is the payload length. The chunks are copied in
                                // arrival order, and the first chunk skips its MS and FC bytes.
                                byte[] DataArray = new byte[ReceivedSize - 3];
                                int offset = 0;
                                for (byte i = 0; i < FrameList.Count; i++)
                                {
                                    byte[] Datas=(byte[])FrameList[i];
                                    if (i == 0)
                                    {
                                        for (int j = 0; j < Datas.Length - 3; j++)
                                        {
                                            DataArray[j] = Datas[j + 3];
                                        }
                                        offset = Datas.Length-3;
                                    }
                                    else
                                    {
                                        for (int j = 0; j < Datas.Length; j++)
                                        {
                                            DataArray[offset + j] = Datas[j];
                                        }
                                        offset += Datas.Length;
                                    }
                                    
                                }
                                Layer6Manager.Layer6Frame iFrame = new Layer6Manager.Layer6Frame();
                                iFrame.FrameArray = DataArray;
                                // Raised on the receiver thread. Subscribers run there and block
                                // reassembly until they return.
                                SendToUpperLayer(iFrame);
                                FrameList.Clear();
                                Step = RxState.WaitingFN0;
                                break;
                        }
                        // Pauses briefly after every state step, failed ones included.
                        System.Threading.Thread.Sleep(1);
                    }
                }
                catch (System.Threading.ThreadAbortException) { }
                catch (System.Threading.ThreadInterruptedException) { }
            }

            public void Start()
            {
                RxTask = new System.Threading.Thread(RxThread);
                RxTask.Name = "Layer 4 Receiver Thread";
                // A foreground thread, so it keeps the process alive until Stop aborts it. The
                // abort exception is caught in RxThread.
                RxTask.IsBackground = false;
                RxTask.Start();
            }
            public void Stop()
            {
                if (RxTask != null)
                {
                    RxTask.Abort();
                    RxTask.Join();
                }
            }

            /// <summary>
            /// Producer side, called on Layer2's thread. It enqueues first and then releases the
            /// semaphore, so the frame is already in the queue when RxThread wakes.
            /// </summary>
            public Layer4Frame Layer4FrameReceived
            {
                set { pL4Frames.Enqueue(value); pFrameReceived.Release(); }
            }
        }
        class Layer4Emitter
        {
           
            public delegate void DlgDataToLowerLayer(Layer4Frame L4Frame);



            public event DlgDataToLowerLayer SendToLowerLayer;

            private enum TxState { WaitingFrame, SendToLowerLayer }

            private TxState Step = TxState.WaitingFrame;
            private Queue FramesStack = new Queue();
            private System.Threading.Thread TxTask;
            /// <summary>
            /// Wakes TxThread once per handoff. Because it is an AutoResetEvent, several Sets
            /// before one wait count as a single wake.
            /// </summary>
            private System.Threading.AutoResetEvent pFrameToSend = new System.Threading.AutoResetEvent(false);
            /// <summary>
            /// Starts signaled so the first sender is not blocked. TxThread sets it again each time
            /// it returns to WaitingFrame. Each sender takes the signal, so a second sender waits
            /// until the current batch has been sent.
            /// </summary>
            private System.Threading.AutoResetEvent EmitterIsFree = new System.Threading.AutoResetEvent(true);

            public Layer4Emitter()
            {
            }

            /// <summary>
            /// Sends everything queued at the moment it wakes, then marks itself free and sleeps
            /// until the next handoff.
            /// </summary>
            private void TxThread()
            {
                try
                {
                    while (true)
                    {
                        switch (Step)
                        {
                            case TxState.WaitingFrame:
                                EmitterIsFree.Set();
                                pFrameToSend.WaitOne();
                                Step = TxState.SendToLowerLayer;
                                break;
                            case TxState.SendToLowerLayer:
                                // Frames go to Layer2 in queue order. Frame 0 of a segmented
                                // message is sent first.
                                while (FramesStack.Count != 0)
                                {
                                    SendToLowerLayer((Layer4Frame)FramesStack.Dequeue());
                                    System.Threading.Thread.Sleep(1);
                                }
                                Step = TxState.WaitingFrame;
                                break;

                        }
                        System.Threading.Thread.Sleep(1);
                    }
                }
                catch (System.Threading.ThreadAbortException) { }
                catch (System.Threading.ThreadInterruptedException) { }
            }
            public void Start()
            {
                TxTask = new System.Threading.Thread(TxThread);
                TxTask.Name = "Layer 4 Emitter Thread";
                TxTask.IsBackground = false;
                TxTask.Start();
            }
            public void Stop()
            {
                if (TxTask != null)
                {
                    TxTask.Abort();
                    TxTask.Join();
                }
            }
            public Layer4Frame FrameToSend
            {
                
                // Blocks the caller until the emitter is idle, then adds a single frame.
                set { EmitterIsFree.WaitOne();FramesStack.Enqueue(value); pFrameToSend.Set(); }
            }
            public Queue FramesToSend
            {
                // Replaces the queue with the caller's batch instead of merging it, so the sender
                // must not change that queue afterwards.
                set { EmitterIsFree.WaitOne(); FramesStack = value; pFrameToSend.Set(); }
            }
        }
        /// <summary>
        /// Layer2 is created and its events are hooked up before the worker threads start. The
        /// Layer2 port status is copied right after creation.
        /// </summary>
        public Layer4Manager(int ComPort)
        {
            L2 = new Layer2Manager(ComPort);
            pSerialPortOk = L2.SerialPortOk;
            L2.DataToUpperLayer += new Layer2Manager.DlgDataToUpperLayer(L2_DataToUpperLayer);
            L2.TxDone += new Layer2Manager.DlgTxDone(L2_TxDone);
            L2.TxError += new Layer2Manager.DlgTxError(L2_TxError);
            Receiver.SendToUpperLayer += new Layer4Receiver.DlgDataToUpperLayer(Receiver_SendToUpperLayer);
            Receiver.Start();
            Emitter.SendToLowerLayer += new Layer4Emitter.DlgDataToLowerLayer(Emitter_SendToLowerLayer);
            Emitter.Start();
        }

        void L2_DataToUpperLayer(Layer4Frame L4Frame)
        {
            // Only queues the frame. Reassembly happens on the receiver thread, not on Layer2's
            // thread.
            Receiver.Layer4FrameReceived = L4Frame;
        }
        void L2_TxDone()
        {
            // Raised on whatever thread Layer2 uses for its own TxDone.
            TxDone(); 
        }
        void L2_TxError()
        {
            TxError();
        }
        void Receiver_SendToUpperLayer(Layer6Manager.Layer6Frame L6Frame)
        {
            DataToUpperLayer(L6Frame);
        }
        void Emitter_SendToLowerLayer(Layer4Frame L4Frame)
        {
            // Runs on the emitter thread, once for each frame in the queue.
            L2.FrameFromUpperLayer = L4Frame;
        }
        /// <summary>
        /// Payloads of up to 245 bytes go out as one frame. Larger ones are split into a frame 0 of
        /// 245 bytes, then full 248-byte frames, then a shorter last frame if bytes are left over.
        /// </summary>
        public Layer6Manager.Layer6Frame FrameFromUpperLayer
        {
            set 
            {
                if (value.FrameArray.Length > (MaxFrameSize - 1) - 3)
                {
                    byte FrameCount = 1;
                    // Example, 600 bytes: DivRem(600−245, 248) gives 1 with remainder 107, so
                    // FrameCount=1+1+1=3 (245, 248 and 107 bytes). With 493 bytes the remainder is
                    // 0, so there are 2 frames and no short tail.
                    FrameCount += (byte)Math.DivRem(value.FrameArray.Length - (MaxFrameSize - 1 - 3), MaxFrameSize - 1, out int remain);
                    byte LastFrameDataSize = (byte)remain;
                    if (LastFrameDataSize != 0)
                    {
                        FrameCount += 1;
                    }
                    Queue ByteArrayStack = new Queue();
                    byte FramePayload = 0;
                    ushort SourceArrayOffset = 0;
                    for (byte i = 0; i < FrameCount; i++)
                    {
                        if (i == 0)
                        {
                            FramePayload = (byte)(MaxFrameSize - 1 - 3);//First byte exclude Message Size and Frame Count
                        }
                        else if (i + 1 == FrameCount && LastFrameDataSize != 0)
                        {
                            FramePayload = (byte)LastFrameDataSize;
                        }
                        else
                        {
                            FramePayload = (byte)(MaxFrameSize - 1);//First byte exclude frame number
                        }
                        // FramePayload is the number of data bytes only. The Layer4Frame
                        // constructor adds the 4- or 1-byte header, so each frame stays within
                        // MaxFrameSize.
                        byte[] FrameArray = new byte[FramePayload];
                        Array.Copy(value.FrameArray, SourceArrayOffset, FrameArray, 0, FrameArray.Length);
                        SourceArrayOffset += FramePayload;
                        // The total payload length is passed to every frame, but only frame 0
                        // (i==0) stores MS and FC.
                        Layer4Frame aFrame = new Layer4Frame(FrameArray, i, FrameCount, (UInt16)value.FrameArray.Length);
                        ByteArrayStack.Enqueue(aFrame);
                    }
                    // The whole sequence is handed over in one step, so frames from two messages
                    // cannot mix in the emitter queue.
                    Emitter.FramesToSend = ByteArrayStack;

                }
                else
                {
                    // Uses the single-frame constructor: FN stays 0 and FC=1, giving a 4-byte
                    // header plus the payload.
                    Layer4Frame aFrame = new Layer4Frame(value);
                    Emitter.FrameToSend = aFrame;
                }
            }
        }
        public bool SerialPortOk
        {
            get { return pSerialPortOk; }
        }
        
        
        

        public void Kill()
        {
            L2.Kill();
            Receiver.Stop();
            // Layer2 is stopped first, then both threads are aborted and joined, so Kill returns
            // only after both threads have ended.
            Emitter.Stop();
        }
        /// <summary>
        /// One wire frame. FrameArray holds the bytes sent on the link, and L6Frame holds the data
        /// part those bytes are built from.
        /// </summary>
        public class Layer4Frame
        {
            //Table des télégrammes de trames 
            //uint N° Trame   
            //    ms message size     
            //    byte FN Frame Number
            //    byte FC Frame Count
            //    FrameArray
            public UInt16 MS;//In Byte Count (if MS = 100 bytes then Frame array byte count =  100 + one byte for FN = 0 + 2 bytes for MS = 3)
            public byte FC;// 1-M
            public byte FN;//255-M
            /// <summary>
            /// For a segmented message, this holds only this frame's slice of the payload, not the
            /// whole Layer6 frame.
            /// </summary>
            public Layer6Manager.Layer6Frame L6Frame;
            public byte[] FrameArray;
            /// <summary>
            /// FN keeps its default 0, so the frame is built with the frame-0 header. MS is the
            /// payload length plus 3.
            /// </summary>
            public Layer4Frame(Layer6Manager.Layer6Frame Lay6Frame)
            {
                L6Frame = Lay6Frame;
                MS = (UInt16)(L6Frame.FrameArray.Length + 3);
                FC = 1;
                BuidFrameArray();
            }
            /// <summary>
            /// L6Frame is always null here, so a fresh Layer6Frame is created to hold the slice.
            /// Frames with FN other than 0 leave MS and FC at 0 because their header only carries
            /// FN.
            /// </summary>
            public Layer4Frame(byte[] Datas, byte FrameNumber,byte FrameCount,UInt16 Layer6DataSize)
            {
                if (L6Frame == null)
                {
                    L6Frame = new Layer6Manager.Layer6Frame();
                }
                L6Frame.FrameArray = Datas;
                FN = FrameNumber;
                if (FN == 0)
                {
                    MS = (UInt16)(Layer6DataSize + 3);
                    FC = FrameCount;
                }
                BuidFrameArray();
            }
            public Layer4Frame()
            { 
                
            }
            /// <summary>
            /// Frame 0 layout: [FN=0, MS high, MS low, FC, data…]. Other frames: [FN, data…]. The
            /// receiver reads the same offsets.
            /// </summary>
            private void BuidFrameArray()
            {
                int length = 0;
                byte offset = 0;
                if(FN==0)//If Frame Zero
                {
                    length = L6Frame.FrameArray.Length + 4;
                }
                else
                {
                    length = L6Frame.FrameArray.Length + 1;
                }
                FrameArray = new byte[length];
                if (FN == 0)//If Frame Zero
                {
                    FrameArray[0] = FN;
                    FrameArray[1] = (byte)((MS >> 8) &0xFF);
                    FrameArray[2] = (byte)(MS &0xFF);
                    FrameArray[3] = FC;
                    offset = 4;//n° + ms(2)+ fc
                }
                else
                {
                    FrameArray[0] = FN;
                    offset = 1;//n°
                }
                for (int i=0;i<L6Frame.FrameArray.Length;i++)
	            {
                    FrameArray[i+offset] = L6Frame.FrameArray[i];
	            }
                
            }
            
            /// <summary>
            /// The getter returns FrameArray without its first three bytes. The setter writes [MS
            /// high, MS low, 1, data…] with no frame-number byte, a different layout from
            /// BuidFrameArray.
            /// </summary>
            public byte[] DataArray
            {
                get 
                {
                    byte[] DataArray = new byte[FrameArray.Length - 3];
                    for (int i = 0; i < DataArray.Length; i++)
                    {
                        DataArray[i] = FrameArray[i+3];
                    }
                    return DataArray;
                }
                set 
                {
                    int length = 0;
                    length = value.Length + 3;
                    FrameArray = new byte[length];
                    // Uses the current MS field. Set MS before assigning DataArray.
                    FrameArray[0] = (byte)((MS>>8)&0xFF);
                    FrameArray[1]=(byte)(MS & 0xFF);
                    FrameArray[2] = 1;
                    for (int i = 0 ;i < value.Length ; i++)
                    {
                        FrameArray[i + 3] = value[i];
                    }
                }
            }
        }
    }
}
