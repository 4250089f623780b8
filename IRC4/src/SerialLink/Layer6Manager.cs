/*
 * Runs a request-and-reply exchange over a serial link, on top of a Layer4Manager. Each public
 * Send_ method builds a command frame, passes it to SyncSend and decodes the reply into a typed
 * result. SyncSend hands the frame to a dedicated emitter thread through the shared pL6Frame field
 * and a set of AutoResetEvents, then polls EmitterState until that thread reaches
 * EndOfTransmission. The emitter gives the frame to Layer 4 and waits for Layer 4's TxDone or
 * TxError. It then waits up to 10 seconds for a reply, which the DataToUpperLayer handler stores
 * in ReceivedFrame. A frame is a 16-bit message type register sent high byte first, followed by
 * optional data bytes.
 */
using System;
using System.IO.Ports;
using System.Threading;

namespace IRC4.SerialLink
{
    
    public class Layer6Manager
    {

        /// <summary>
        /// Holds one frame both as fields and as bytes: the constructor builds the register and
        /// byte array from the fields, while the FrameArray setter parses bytes back into the
        /// fields.
        /// </summary>
        public class Layer6Frame
        {
            /// <summary>
            /// Packed header: bits 12-13 message type, bits 8-11 error code, bit 4 read/write flag,
            /// bits 0-3 function identification; the other bits are zero when built by
            /// BuildLayer6MessageTypeRegister.
            /// </summary>
            public ushort MessageTypeRegister;
            public byte[] Data;

            /// <summary>
            /// Wire form of the frame: register high byte, register low byte, then Data.
            /// </summary>
            byte[] pFrameArray;

            /// <summary>
            /// Data is kept by reference and copied into the frame array; a null Data gives a
            /// two-byte frame and leaves Data null.
            /// </summary>
            public Layer6Frame(IRC4Protocol.typ TypeMessage, IRC4Protocol.di FunctionIdentification, IRC4Protocol.rw ReadWrite, IRC4Protocol.err Error, byte[] Data)
            {
                // The register must be built first, because BuidFrameArray copies it into the
                // first two bytes.
                BuildLayer6MessageTypeRegister(TypeMessage, ReadWrite, FunctionIdentification, Error);
                if (Data != null)
                    this.Data = Data;
                BuidFrameArray();
            }

            /// <summary>
            /// Leaves the register at zero and both arrays null until FrameArray is assigned.
            /// </summary>
            public Layer6Frame()
            {
            }

            /// <summary>
            /// Each value is cast to byte and masked to its field width, so extra bits are dropped.
            /// Example: type 1, error 0, read/write 1 and function 2 give 0x1000 | 0x0010 | 0x0002
            /// = 0x1012.
            /// </summary>
            void BuildLayer6MessageTypeRegister(IRC4Protocol.typ TypeMessage, IRC4Protocol.rw ReadWrite, IRC4Protocol.di FunctionIdentification, IRC4Protocol.err Error)
            {

                ushort tmp = 0;
                tmp |= (ushort)(((byte)TypeMessage & 0x03) << 12);
                tmp |= (ushort)(((byte)Error & 0x0F) << 8);
                tmp |= (ushort)(((byte)ReadWrite & 0x01) << 4);
                tmp |= (ushort)((byte)FunctionIdentification & 0x0F);
                MessageTypeRegister = tmp;
            }

            /// <summary>
            /// Sizes the array as Data.Length + 2 and writes the register big-endian ahead of the
            /// data; register 0x1012 with Data {0xAA} gives {0x10, 0x12, 0xAA}.
            /// </summary>
            void BuidFrameArray()
            {
                int tmp = 0;
                if (Data != null)
                {
                    tmp += Data.Length;
                }
                tmp += 2;    // length for MessageTypeRegister
                pFrameArray = new byte[tmp];
                pFrameArray[0] = (byte)((MessageTypeRegister >> 8) & 0xFF);
                pFrameArray[1] = (byte)(MessageTypeRegister & 0xFF);
                if (Data != null)
                    Array.Copy(Data, 0, pFrameArray, 2, Data.Length);
            }
            
            /// <summary>
            /// The getter returns the stored array itself, not a copy.
            /// </summary>
            public byte[] FrameArray
            {
                get
                {
                    return pFrameArray;
                }
                set
                {
                    // Keeps the given array without copying, reads the register big-endian from
                    // bytes 0-1 and copies the rest into a new Data array; an array shorter than
                    // two bytes throws.
                    pFrameArray = value;
                    MessageTypeRegister = (ushort)((pFrameArray[0] << 8) + (pFrameArray[1]));
                    Data = new byte[pFrameArray.Length - 2];
                    for (int i = 0; i < Data.Length; i++)
                        Data[i] = pFrameArray[i + 2];
                }
            }

        }

        /// <summary>
        /// Copied once from Layer 4 in the constructor and not refreshed afterwards.
        /// </summary>
        bool pSerialPortOk = false;
        /// <summary>
        /// Milliseconds the emitter waits for a reply after Layer 4 reports the frame sent, i.e. 10
        /// seconds.
        /// </summary>
        const int TIMEOUTRESPONSE = 10000;

        /// <summary>
        /// Handoff slot: SyncSend writes the frame here and then signals pFrameToSend, and the
        /// emitter reads it once it wakes.
        /// </summary>
        Layer6Frame pL6Frame;
        Thread EmitterTask;

        AutoResetEvent pFrameToSend = new AutoResetEvent(false);
        /// <summary>
        /// Set by the emitter each time it returns to WaitingFrameToSend; because it auto-resets,
        /// one waiting SyncSend caller is released per cycle.
        /// </summary>
        AutoResetEvent EmitterIsFree = new AutoResetEvent(false);
        /// <summary>
        /// TxDone and TxError are raised from Layer 4's events of the same names; their order in
        /// EventArray decides how the emitter reads WaitAny.
        /// </summary>
        AutoResetEvent TxDone = new AutoResetEvent(false);
        AutoResetEvent TxError = new AutoResetEvent(false);
        /// <summary>
        /// Set by SyncSend after it has copied TransmissionResult, which releases the emitter from
        /// EndOfTransmission.
        /// </summary>
        AutoResetEvent ResultExtracted = new AutoResetEvent(false);
        AutoResetEvent EmitterWaitingResponse = new AutoResetEvent(false);
        /// <summary>
        /// Set when Layer 4 delivers a frame; it is protected, so a derived class can also signal
        /// it.
        /// </summary>
        protected AutoResetEvent ResponseReceived = new AutoResetEvent(false);

        /// <summary>
        /// Replaced on each delivery from Layer 4 and never cleared, so the decoders read whichever
        /// reply arrived most recently.
        /// </summary>
        Layer6Frame ReceivedFrame;

        /// <summary>
        /// Emitter cycle: WaitingFrameToSend, WaitingAckFrame, WaitingResponse, EndOfTransmission;
        /// a TxError skips WaitingResponse.
        /// </summary>
        enum L6State
        {
            WaitingFrameToSend,
            WaitingAckFrame,
            EndOfTransmission,
            WaitingResponse
        };

        /// <summary>
        /// Written by the emitter thread and polled by SyncSend to detect the end of an exchange.
        /// </summary>
        L6State EmitterState = L6State.WaitingFrameToSend ;
        /// <summary>
        /// Index 0 is TxDone and index 1 is TxError; the emitter branches on that index.
        /// </summary>
        WaitHandle[] EventArray;

        /// <summary>
        /// Written by the emitter before it enters EndOfTransmission, and read by SyncSend.
        /// </summary>
        IRC4Protocol.TxResult TransmissionResult;

        Layer4Manager L4;

        /// <summary>
        /// Opens Layer 4 on the given port, wires its three events, then starts the emitter;
        /// SyncSend blocks until the emitter has first signalled EmitterIsFree.
        /// </summary>
        public Layer6Manager(int ComPort)
        {
            L4 = new Layer4Manager(ComPort);
            pSerialPortOk = L4.SerialPortOk;

            L4.DataToUpperLayer += new Layer4Manager.DlgDataToUpperLayer(L4_DataToUpperLayer);
            L4.TxDone += new Layer4Manager.DlgTxDone(L4_TxDone);
            L4.TxError += new Layer4Manager.DlgTxError(L4_TxError);
            
            EventArray = new WaitHandle[2];
            EventArray[0] = TxDone;
            EventArray[1] = TxError;

            EmitterTask = new Thread(Emitter);
            EmitterTask.Name = "Layer 6 Emitter";
            // As a foreground thread, the emitter keeps the process running until it is aborted,
            // as KillAll does.
            EmitterTask.IsBackground = false;
            EmitterTask.Start();
        }

        /// <summary>
        /// Aborts and joins the emitter in whatever state it is in, then starts a fresh one from
        /// WaitingFrameToSend; the new thread resets TxDone and TxError itself, and SyncSend resets
        /// the rest before each frame.
        /// </summary>
        public void ReSync()
        {
            EmitterTask.Abort();
            EmitterTask.Join();

            EmitterState = L6State.WaitingFrameToSend;
            EmitterTask = new Thread(Emitter);
            EmitterTask.Name = "Layer 6 Emitter";
            EmitterTask.IsBackground = false;
            EmitterTask.Start();
        }

        // Write Transfer mode
        public IRC4Protocol.Result_TransferMode_Write Send_TransferMode_Command()
        {
            // Created before the try so the catch can return it; DecodeFrame writes through its
            // out parameter, so whatever it stored before throwing is what the catch sees.
            IRC4Protocol.Result_TransferMode_Write result = new IRC4Protocol.Result_TransferMode_Write() ;
            try
            {
                Layer6Frame L6Frame = Build_TransferModeWRITE();
                IRC4Protocol.TxResult Status = SyncSend(L6Frame);

                DecodeFrame(out result, Status);
                return result;
            }
            catch
            {
                // If DecodeFrame threw after recording TxOK, the reply was unusable and is
                // reported as InvalidData; any other TxStatus is returned unchanged.
                if (result.TxStatus == IRC4Protocol.TxResult.TxOK)
                    result.Status = IRC4Protocol.err.InvalidData;
                return result;
            }
        }
        // Write configuration
        public IRC4Protocol.Result_Configuration_Write Send_ConfWrite_Command(IRC4.Structures.RelayConfiguration RelayConfig)
        {
            IRC4Protocol.Result_Configuration_Write result = new IRC4Protocol.Result_Configuration_Write() ;
            try
            {
                // The relay number, logic type and LI code words are packed by
                // Build_ConfigurationWRITE.
                Layer6Frame L6Frame = Build_ConfigurationWRITE(RelayConfig);
                IRC4Protocol.TxResult Status = SyncSend(L6Frame);
                DecodeFrame(out result, Status);
                return result;
            }
            catch
            {
                if (result.TxStatus == IRC4Protocol.TxResult.TxOK)
                    result.Status = IRC4Protocol.err.InvalidData;
                return result;
            }
        }

        // READ configuration
        public IRC4Protocol.Result_Configuration_Read Send_ConfRead_Command(byte RelayNumber, IRC4.Structures.LogicalType LogicType)
        {
            IRC4Protocol.Result_Configuration_Read result = new IRC4Protocol.Result_Configuration_Read() ;
            try
            {
                // Only the relay register byte is sent; the reply carries the stored code.
                Layer6Frame L6Frame = Build_ConfigurationREAD(RelayNumber, LogicType);
                IRC4Protocol.TxResult Status = SyncSend(L6Frame);
                DecodeFrame(out result, Status);
                return result;
            }
            catch
            {
                if (result.TxStatus == IRC4Protocol.TxResult.TxOK)
                    result.Status = IRC4Protocol.err.InvalidData;
                return result ;
            }
        }

        // READ System status
        public IRC4Protocol.Result_SystemStatus_Read Send_ReadStatus_Command()
        {
            IRC4Protocol.Result_SystemStatus_Read result = new IRC4Protocol.Result_SystemStatus_Read() ;
            try
            {
                Layer6Frame L6Frame = Build_SystemStatus_Read();
                // A reply is only decoded as valid if it carries exactly 15 data bytes.
                IRC4Protocol.TxResult Status = SyncSend(L6Frame);
                DecodeFrame(out result, Status);
                return result;
            }
            catch
            {
                if (result.TxStatus == IRC4Protocol.TxResult.TxOK)
                    result.Status = IRC4Protocol.err.InvalidData;
                return result ;
            }
        }

        // Write inversion map
        public IRC4Protocol.Result_InversionMap_Write Send_InversionMapWrite_Command(ulong MAPRawBus, ushort MAPOCBus)
        {
            IRC4Protocol.Result_InversionMap_Write result = new IRC4Protocol.Result_InversionMap_Write () ;
            
            try
            {
                // Both maps travel big-endian: 8 bytes of raw bus, then 2 of OC bus.
                Layer6Frame L6Frame = Build_InversionMapWRITE(MAPRawBus, MAPOCBus);
                IRC4Protocol.TxResult Status = SyncSend(L6Frame);
                DecodeFrame(out result, Status);
                return result;
            }
            catch
            {
                if (result.TxStatus == IRC4Protocol.TxResult.TxOK)
                    result.Status = IRC4Protocol.err.InvalidData;
                return result ;
            }
        }
        
        // READ inversion map
        public IRC4Protocol.Result_InversionMap_Read Send_InversionMapRead_Command()
        {
           IRC4Protocol.Result_InversionMap_Read result = new IRC4Protocol.Result_InversionMap_Read (); 
            
            try
            {
                Layer6Frame L6Frame = Build_InversionMapREAD();
                IRC4Protocol.TxResult Status = SyncSend(L6Frame);
                DecodeFrame(out result, Status);
                return result;
            }
            catch
            {
                if (result.TxStatus == IRC4Protocol.TxResult.TxOK)
                    result.Status = IRC4Protocol.err.InvalidData;
                return result ;
            }
        }

        // READ IO status
        public IRC4Protocol.Result_IOStatus_Read Send_IORead_Command()
        {
            IRC4Protocol.Result_IOStatus_Read result = new IRC4Protocol.Result_IOStatus_Read(); 
            
            try
            {
                Layer6Frame L6Frame = Build_IOStatusREAD();
                // The reply must carry at least 16 data bytes.
                IRC4Protocol.TxResult Status = SyncSend(L6Frame);
                DecodeFrame(out result, Status);
                return result;
            }
            catch
            {
                if (result.TxStatus == IRC4Protocol.TxResult.TxOK)
                    result.Status = IRC4Protocol.err.InvalidData;
                return result ;
            }
        }

        /// <summary>
        /// Returns TxOK only when Layer 4 confirmed the send and a reply frame arrived within
        /// TIMEOUTRESPONSE; the reply itself stays in ReceivedFrame for the caller to decode.
        /// </summary>
        public IRC4Protocol.TxResult SyncSend(Layer6Frame L6Frame)
        {
            // Only one caller passes per emitter cycle, so concurrent callers are serialized.
            EmitterIsFree.WaitOne();
            // Clears stale signals from an earlier exchange, or from a frame nobody asked for, so
            // they are not taken as this frame's acknowledge or reply.
            TxDone.Reset();
            TxError.Reset();
            ResponseReceived.Reset();
            // Must be written before pFrameToSend is set, because the emitter reads pL6Frame as
            // soon as it wakes.
            this.pL6Frame = L6Frame;
            pFrameToSend.Set();

            // Spins with Thread.Sleep(0); if the emitter thread has ended, for example after
            // KillAll, the loop exits and the last TransmissionResult is returned.
            while (EmitterState !=  L6State.EndOfTransmission & EmitterTask.IsAlive == true)
                Thread.Sleep(0);
            // Copied before ResultExtracted is set, because that lets the emitter start the next
            // exchange, which may overwrite TransmissionResult.
            IRC4Protocol.TxResult TxStatus = this.TransmissionResult;
            ResultExtracted.Set();

            return TxStatus;
        }

        /// <summary>
        /// Stops Layer 4 first, then aborts and joins the emitter, whose catch blocks absorb the
        /// abort.
        /// </summary>
        public void KillAll()
        {
            L4.Kill();
            if (EmitterTask != null)
            {
                EmitterTask.Abort();
                EmitterTask.Join();
            }
        }

        /// <summary>
        /// May hold a reply from an earlier exchange, since ReceivedFrame is never cleared.
        /// </summary>
        public Layer6Frame Get_ReceivedFrame
        {
            get
            {
                return this.ReceivedFrame;
            }
        }

        public bool SerialPortOk
        {
            get
            {
                return pSerialPortOk;
            }
        }

        /// <summary>
        /// Stores the frame before signalling, so by the time SyncSend returns TxOK, ReceivedFrame
        /// holds the reply.
        /// </summary>
        private void L4_DataToUpperLayer(Layer6Frame L6Frame)
        {
            ReceivedFrame = L6Frame;
            ResponseReceived.Set();
        }

        /// <summary>
        /// The Layer 4 callbacks only set events; the waiting happens in the emitter.
        /// </summary>
        void L4_TxDone()
        {
            TxDone.Set();
        }

        void L4_TxError()
        {
            TxError.Set();
        }

        /// <summary>
        /// Data layout: byte 0 relay register, bytes 1-2 code length in bytes, big-endian, then one
        /// instruction/argument pair per LI word. Example: relay 5 with RLY_LOGIC and three words
        /// gives a 9-byte buffer starting 0x85, 0x00, 0x06.
        /// </summary>
        Layer6Frame Build_ConfigurationWRITE(IRC4.Structures.RelayConfiguration RelayConfig)
        {
            byte[] Buffer = new byte[RelayConfig.LICodeArray.Count * 2 + 3];

            byte RelayRegister = 0;

            // Only the low four bits of the relay number are kept; relay 18 would be sent as 2.
            RelayRegister = (byte)(RelayConfig.RelayNumber & 0x0F);

            // Bit 7 is set for RLY_LOGIC and left clear for RLY_RESET or any other value.
            switch (RelayConfig.LogicType)
            {
                case IRC4.Structures.LogicalType.RLY_RESET:
                    RelayRegister |= 0x00;
                    break;
                case IRC4.Structures.LogicalType.RLY_LOGIC:
                    RelayRegister |= 0x80;
                    break;
            }

            Buffer[0] = RelayRegister;
            // The ushort cast keeps only the low 16 bits of Count * 2, so more than 32767 words
            // would wrap the length field while the buffer still holds them all.
            ushort LICodeSize = (ushort)(RelayConfig.LICodeArray.Count * 2);
            Buffer[1] = (byte)((LICodeSize >> 8) & 0xFF);
            Buffer[2] = (byte)(LICodeSize & 0xFF);

            for (int i = 0; i < RelayConfig.LICodeArray.Count; i++)
            {
                // Word i occupies bytes 2i+3 and 2i+4, after the three header bytes.
                Buffer[2 * i + 3 + 0] = ((IRC4.Structures.LIWord)RelayConfig.LICodeArray[ i ]).Instruction;
                Buffer[2 * i + 3 + 1] = ((IRC4.Structures.LIWord)RelayConfig.LICodeArray[ i ]).Argument;
            }

            Layer6Frame L6Frame = new Layer6Frame(IRC4Protocol.typ.Command, IRC4Protocol.di.Configuration, IRC4Protocol.rw.Write, IRC4Protocol.err.NoErrorDone, Buffer);
            return L6Frame;
        }

        /// <summary>
        /// Sends only the relay register byte, encoded as in Build_ConfigurationWRITE, to select
        /// which configuration to read back.
        /// </summary>
        Layer6Frame Build_ConfigurationREAD(byte RelayNumber, IRC4.Structures.LogicalType LogicType)
        {
            byte[] Buffer = new byte[1];

            byte RelayRegister = 0;

            RelayRegister = (byte)(RelayNumber & 0x0F);

            switch (LogicType)
            {
                case IRC4.Structures.LogicalType.RLY_RESET:
                    RelayRegister |= 0x00;
                    break;
                case IRC4.Structures.LogicalType.RLY_LOGIC:
                    RelayRegister |= 0x80;
                    break;
            }

            Buffer[0] = RelayRegister;
            Layer6Frame L6Frame = new Layer6Frame(IRC4Protocol.typ.Command, IRC4Protocol.di.Configuration, IRC4Protocol.rw.Read, IRC4Protocol.err.NoErrorDone, Buffer);
            return L6Frame;
        }

        Layer6Frame Build_TransferModeWRITE()
        {
            // No data available, send only the message type register
            Layer6Frame L6Frame = new Layer6Frame(IRC4Protocol.typ.Command, IRC4Protocol.di.TransfertModeSwitching, IRC4Protocol.rw.Write, IRC4Protocol.err.NoErrorDone, null);
            return L6Frame;
        }

        Layer6Frame Build_SystemStatus_Read()
        {
            // No data available, send only the message type register
            Layer6Frame L6Frame = new Layer6Frame(IRC4Protocol.typ.Command, IRC4Protocol.di.SystemStatus, IRC4Protocol.rw.Read, IRC4Protocol.err.NoErrorDone, null);
            return L6Frame;
        }
        
        Layer6Frame Build_IOStatusREAD()
        {
            // No data available, send only the message type register
            Layer6Frame L6Frame = new Layer6Frame(IRC4Protocol.typ.Command, IRC4Protocol.di.InputOutputStatus, IRC4Protocol.rw.Read, IRC4Protocol.err.NoErrorDone, null);
            return L6Frame;
        }

        /// <summary>
        /// Bytes 0-7 hold the raw bus, most significant first, and bytes 8-9 the OC bus; MapOcBus
        /// 0x1234 gives bytes 8-9 = 0x12, 0x34. The read decoders unpack the same layout.
        /// </summary>
        Layer6Frame Build_InversionMapWRITE(ulong MapRawBus,ushort MapOcBus)
        {
            byte[] Buffer = new byte[10];
            Buffer[0] = (byte)((MapRawBus & (ulong)0xFF00000000000000) >> 56);
            Buffer[1] = (byte)((MapRawBus & (ulong)0x00FF000000000000) >> 48);
            Buffer[2] = (byte)((MapRawBus & (ulong)0x0000FF0000000000) >> 40);
            Buffer[3] = (byte)((MapRawBus & (ulong)0x000000FF00000000) >> 32);
            Buffer[4] = (byte)((MapRawBus & (ulong)0x00000000FF000000) >> 24);
            Buffer[5] = (byte)((MapRawBus & (ulong)0x0000000000FF0000) >> 16);
            Buffer[6] = (byte)((MapRawBus & (ulong)0x000000000000FF00) >> 8);
            Buffer[7] = (byte)((MapRawBus & (ulong)0x00000000000000FF));

            Buffer[8] = (byte)((MapOcBus & 0xFF00) >> 8);
            Buffer[9] = (byte)(MapOcBus & 0x00FF);
            
            Layer6Frame L6Frame = new Layer6Frame(IRC4Protocol.typ.Command, IRC4Protocol.di.InversionMap, IRC4Protocol.rw.Write, IRC4Protocol.err.NoErrorDone, Buffer);
            return L6Frame;
        }
        
        /// <summary>
        /// Carries no data; the reply is decoded by the InversionMap_Read overload.
        /// </summary>
        Layer6Frame Build_InversionMapREAD()
        {
            Layer6Frame L6Frame = new Layer6Frame(IRC4Protocol.typ.Command, IRC4Protocol.di.InversionMap, IRC4Protocol.rw.Read, IRC4Protocol.err.NoErrorDone, null) ;
            return L6Frame;
        }

        /// <summary>
        /// Accepts only an Acknowledge with function identification 0 and the write flag set. A
        /// nonzero error code is reported as is, whatever type or function the reply carries. When
        /// TxStatus is not TxOK, Status keeps its default.
        /// </summary>
        void DecodeFrame(out IRC4Protocol.Result_TransferMode_Write Result, IRC4Protocol.TxResult TxStatus)
        {
            // ReceivedFrame may be null if no reply has ever arrived, and a short reply makes a
            // decoder index past Data. The calling Send_ method catches the exception: Result
            // already holds TxStatus, and a short reply becomes InvalidData.
            Result = new IRC4Protocol.Result_TransferMode_Write(); 
            Result.TxStatus = TxStatus ;
            // These masks undo BuildLayer6MessageTypeRegister: 0x1012 decodes to type 1, error 0,
            // read/write 1, function 2.
            IRC4Protocol.typ TypeMessage = (IRC4Protocol.typ)((ReceivedFrame.MessageTypeRegister & 0x3000) >> 12);
            IRC4Protocol.rw  ReadWrite = (IRC4Protocol.rw)((ReceivedFrame.MessageTypeRegister & 0x0010) >> 4);
            IRC4Protocol.di  FunctionIdentification = (IRC4Protocol.di)(ReceivedFrame.MessageTypeRegister & 0x000F);
            IRC4Protocol.err Error = (IRC4Protocol.err)((ReceivedFrame.MessageTypeRegister & 0x0F00) >> 8);

            if (Result.TxStatus == IRC4Protocol.TxResult.TxOK)
            {
                if ((byte)Error == 0)
                {
                    if ((TypeMessage == IRC4Protocol.typ.Acknowledge) && ((byte)FunctionIdentification == 0) && (ReadWrite == IRC4Protocol.rw.Write))
                    {
                        Result.Status = Error;     // Acknowledge received, all parameters correct
                    }
                    else
                    {
                        Result.Status = IRC4Protocol.err.InvalidData;
                    }
                }
                else
                    Result.Status = Error;
            }
        }
        
        /// <summary>
        /// Same checks as the transfer-mode overload, but the acknowledge must name the
        /// Configuration function.
        /// </summary>
        void DecodeFrame(out IRC4Protocol.Result_Configuration_Write Result, IRC4Protocol.TxResult TxStatus)
        {
            Result = new IRC4Protocol.Result_Configuration_Write();
            Result.TxStatus = TxStatus;
            IRC4Protocol.typ TypeMessage = (IRC4Protocol.typ)((ReceivedFrame.MessageTypeRegister & 0x3000) >> 12);
            IRC4Protocol.rw  ReadWrite = (IRC4Protocol.rw)((ReceivedFrame.MessageTypeRegister & 0x0010) >> 4);
            IRC4Protocol.di  FunctionIdentification = (IRC4Protocol.di)(ReceivedFrame.MessageTypeRegister & 0x000F);
            IRC4Protocol.err Error = (IRC4Protocol.err)((ReceivedFrame.MessageTypeRegister & 0x0F00) >> 8);

            if (Result.TxStatus == IRC4Protocol.TxResult.TxOK)
            {
                if ((byte)Error == 0)
                {
                    if ((TypeMessage == IRC4Protocol.typ.Acknowledge) && (FunctionIdentification == IRC4Protocol.di.Configuration) && (ReadWrite == IRC4Protocol.rw.Write))
                    {
                        Result.Status = Error;     // Acknowledge received, all parameters correct
                    }
                    else
                    {
                        Result.Status = IRC4Protocol.err.InvalidData;
                    }
                }
                else
                    Result.Status = Error;
            }
        }

        /// <summary>
        /// Expects an Information reply for Configuration with the read flag clear; its data
        /// mirrors the write layout: relay register byte, code size, then instruction/argument
        /// pairs.
        /// </summary>
        void DecodeFrame(out IRC4Protocol.Result_Configuration_Read Result, IRC4Protocol.TxResult TxStatus)
        {
            Result = new IRC4Protocol.Result_Configuration_Read();
            Result.TxStatus = TxStatus;
            IRC4Protocol.typ TypeMessage = (IRC4Protocol.typ)((ReceivedFrame.MessageTypeRegister & 0x3000) >> 12);
            IRC4Protocol.rw  ReadWrite = (IRC4Protocol.rw)((ReceivedFrame.MessageTypeRegister & 0x0010) >> 4);
            IRC4Protocol.di  FunctionIdentification = (IRC4Protocol.di)(ReceivedFrame.MessageTypeRegister & 0x000F);
            IRC4Protocol.err Error = (IRC4Protocol.err)((ReceivedFrame.MessageTypeRegister & 0x0F00) >> 8);

            if (Result.TxStatus == IRC4Protocol.TxResult.TxOK)
            {
                if ((byte)Error == 0)
                {
                    if ((TypeMessage == IRC4Protocol.typ.Information) && (FunctionIdentification == IRC4Protocol.di.Configuration) && ((byte)ReadWrite == 0))
                    {
                        byte   tmpRelNumber = ReceivedFrame.Data[0];
                        // Data {0x85, 0x00, 0x04, i0, a0, i1, a1} gives size 4 and two words; an
                        // odd size drops its last byte, and data shorter than 3 + size throws,
                        // which the caller turns into InvalidData.
                        ushort tmpLDRsize   = (ushort)((ReceivedFrame.Data[1] << 8) + ReceivedFrame.Data[2]);
                        IRC4.Structures.LIWord[] tmpLDRCode = new IRC4.Structures.LIWord[tmpLDRsize / 2];
                        for (int i = 0; i < tmpLDRCode.Length; i++)
                        {
                            tmpLDRCode[i].Instruction = ReceivedFrame.Data[2 * i + 3 + 0];
                            tmpLDRCode[i].Argument    = ReceivedFrame.Data[2 * i + 3 + 1];
                        }

                        Result.Status = Error;     // Acknowledge received, all parameters correct
                        Result.RelayConfigurationByte = tmpRelNumber;
                        Result.LICodeSize = tmpLDRsize;
                        Result.LICodeData = tmpLDRCode;
                    }
                    else
                    {
                        Result.Status = IRC4Protocol.err.InvalidData;
                    }
                }
                else
                    Result.Status = Error;
            }
        }

        /// <summary>
        /// Needs at least 10 data bytes, 8 raw-bus bytes then 2 OC-bus bytes, both most significant
        /// first; extra bytes are ignored and fewer make the read throw.
        /// </summary>
        void DecodeFrame(out IRC4Protocol.Result_InversionMap_Read Result, IRC4Protocol.TxResult TxStatus)
        {
            Result = new IRC4Protocol.Result_InversionMap_Read();
            Result.TxStatus = TxStatus;
            IRC4Protocol.typ TypeMessage = (IRC4Protocol.typ)((ReceivedFrame.MessageTypeRegister & 0x3000) >> 12);
            IRC4Protocol.rw  ReadWrite = (IRC4Protocol.rw)((ReceivedFrame.MessageTypeRegister & 0x0010) >> 4);
            IRC4Protocol.di  FunctionIdentification = (IRC4Protocol.di)(ReceivedFrame.MessageTypeRegister & 0x000F);
            IRC4Protocol.err Error = (IRC4Protocol.err)((ReceivedFrame.MessageTypeRegister & 0x0F00) >> 8);

            if (Result.TxStatus == IRC4Protocol.TxResult.TxOK)
            {
                if ((byte)Error == 0)
                {
                    if ((TypeMessage == IRC4Protocol.typ.Information) && (FunctionIdentification == IRC4Protocol.di.InversionMap) && ((byte)ReadWrite == 0))
                    {
                        Result.RawBus = ((ulong)ReceivedFrame.Data[0] << 56) + ((ulong)ReceivedFrame.Data[1] << 48) + ((ulong)ReceivedFrame.Data[2] << 40)
                            + ((ulong)ReceivedFrame.Data[3] << 32) + ((ulong)ReceivedFrame.Data[4] << 24) + ((ulong)ReceivedFrame.Data[5] << 16)
                            + ((ulong)ReceivedFrame.Data[6] << 8) + ((ulong)ReceivedFrame.Data[7]);
                        Result.OCBus = (ushort)((ReceivedFrame.Data[8] << 8) + (ReceivedFrame.Data[9]));
                        Result.Status = Error;     // Acknowledge received, all parameters correct
                    }
                    else
                    {
                        Result.Status = IRC4Protocol.err.InvalidData;
                    }
                }
                else
                    Result.Status = Error;
            }
        }
        
        /// <summary>
        /// Accepts only an Acknowledge naming InversionMap with the write flag set.
        /// </summary>
        void DecodeFrame(out IRC4Protocol.Result_InversionMap_Write Result, IRC4Protocol.TxResult TxStatus)
        {
            Result = new IRC4Protocol.Result_InversionMap_Write();
            Result.TxStatus = TxStatus;
            IRC4Protocol.typ TypeMessage = (IRC4Protocol.typ)((ReceivedFrame.MessageTypeRegister & 0x3000) >> 12);
            IRC4Protocol.rw  ReadWrite = (IRC4Protocol.rw)((ReceivedFrame.MessageTypeRegister & 0x0010) >> 4);
            IRC4Protocol.di  FunctionIdentification = (IRC4Protocol.di)(ReceivedFrame.MessageTypeRegister & 0x000F);
            IRC4Protocol.err Error = (IRC4Protocol.err)((ReceivedFrame.MessageTypeRegister & 0x0F00) >> 8);

            if (Result.TxStatus == IRC4Protocol.TxResult.TxOK)
            {
                if ((byte)Error == 0)
                {
                    if ((TypeMessage == IRC4Protocol.typ.Acknowledge) && (FunctionIdentification == IRC4Protocol.di.InversionMap) && (ReadWrite == IRC4Protocol.rw.Write))
                    {
                        Result.Status = Error;     // Acknowledge received, all parameters correct
                    }
                    else
                    {
                        Result.Status = IRC4Protocol.err.InvalidData;
                    }
                }
                else
                    Result.Status = Error;
            }
        }

        /// <summary>
        /// Reads data bytes 0-15: raw bus (0-7), OC bus (8-9), four single status bytes (10-13) and
        /// a big-endian alarm word (14-15).
        /// </summary>
        void DecodeFrame(out IRC4Protocol.Result_IOStatus_Read Result, IRC4Protocol.TxResult TxStatus)
        {
            Result = new IRC4Protocol.Result_IOStatus_Read();
            Result.TxStatus = TxStatus;
            IRC4Protocol.typ TypeMessage = (IRC4Protocol.typ)((ReceivedFrame.MessageTypeRegister & 0x3000) >> 12);
            IRC4Protocol.rw  ReadWrite = (IRC4Protocol.rw)((ReceivedFrame.MessageTypeRegister & 0x0010) >> 4);
            IRC4Protocol.di  FunctionIdentification = (IRC4Protocol.di)(ReceivedFrame.MessageTypeRegister & 0x000F);
            IRC4Protocol.err Error = (IRC4Protocol.err)((ReceivedFrame.MessageTypeRegister & 0x0F00) >> 8);
            if (Result.TxStatus == IRC4Protocol.TxResult.TxOK)
            {
                if ((byte)Error == 0)
                {
                    if ((TypeMessage == IRC4Protocol.typ.Information) && (FunctionIdentification == IRC4Protocol.di.InputOutputStatus) && ((byte)ReadWrite == 0))
                    {
                        // Index 15 is the highest read, so a reply shorter than 16 data bytes
                        // throws before Status, RawBus and OCBus are set.
                        ulong tmpRawBus = ((ulong)ReceivedFrame.Data[0] << 56) + ((ulong)ReceivedFrame.Data[1] << 48) + ((ulong)ReceivedFrame.Data[2] << 40)
                            + ((ulong)ReceivedFrame.Data[3] << 32) + ((ulong)ReceivedFrame.Data[4] << 24) + ((ulong)ReceivedFrame.Data[5] << 16)
                            + ((ulong)ReceivedFrame.Data[6] << 8) + ((ulong)ReceivedFrame.Data[7]);
                        ushort tmpOCBus = (ushort)((ReceivedFrame.Data[8] << 8) + (ReceivedFrame.Data[9]));
                        Result.DSI_AR_DB = ReceivedFrame.Data[10];
                        Result.OutputLogicSet = ReceivedFrame.Data[11];
                        Result.OutputLogicReset = ReceivedFrame.Data[12];
                        Result.RelayFeedBack = ReceivedFrame.Data[13];
                        Result.RelayAlarmError = (ushort)((ReceivedFrame.Data[14] << 8) + (ReceivedFrame.Data[15]));

                        Result.Status = Error;     // Acknowledge received, all parameters correct
                        Result.RawBus = tmpRawBus;
                        Result.OCBus = tmpOCBus;
                    }
                    else
                    {
                        Result.Status = IRC4Protocol.err.InvalidData;
                    }
                }
                else
                    Result.Status = Error;
            }
        }

        /// <summary>
        /// Unlike the other decoders, checks the length first: any error-free reply without exactly
        /// 15 data bytes is InvalidData, whatever its type.
        /// </summary>
        void DecodeFrame(out IRC4Protocol.Result_SystemStatus_Read Result, IRC4Protocol.TxResult TxStatus)
        {
            Result = new IRC4Protocol.Result_SystemStatus_Read();
            Result.TxStatus = TxStatus;
            IRC4Protocol.typ TypeMessage = (IRC4Protocol.typ)((ReceivedFrame.MessageTypeRegister & 0x3000) >> 12);
            IRC4Protocol.rw  ReadWrite = (IRC4Protocol.rw)((ReceivedFrame.MessageTypeRegister & 0x0010) >> 4);
            IRC4Protocol.di  FunctionIdentification = (IRC4Protocol.di)(ReceivedFrame.MessageTypeRegister & 0x000F);
            IRC4Protocol.err Error = (IRC4Protocol.err)((ReceivedFrame.MessageTypeRegister & 0x0F00) >> 8);
            if (Result.TxStatus == IRC4Protocol.TxResult.TxOK)
            {
                if ((byte)Error == 0)
                {
                    if (ReceivedFrame.Data.Length != 15)
                    {
                        Result.Status = IRC4Protocol.err.InvalidData;
                        return;
                    }
                    if ((TypeMessage == IRC4Protocol.typ.Information) && (FunctionIdentification == IRC4Protocol.di.SystemStatus) && ((byte)ReadWrite == 0))
                    {
                        Result.Status = Error;     // Acknowledge received, all parameters correct
                        // Bytes 0-3 form the status word, most significant first.
                        Result.StatusWord = ((uint)ReceivedFrame.Data[0] << 24) + ((uint)ReceivedFrame.Data[1] << 16) 
                                                   + ((uint)ReceivedFrame.Data[2] << 8) + (uint)ReceivedFrame.Data[3];
                        // Bytes 4-14 become decimal text, one number per byte with no separator;
                        // each adds at least one digit, so the string has at least 11 characters
                        // and every Insert below is in range.
                        for (byte i = 0; i < 11; i++)
                            Result.Firmware += ReceivedFrame.Data[i + 4].ToString();
                        // Each Insert index counts the dashes already added, so a dash falls after
                        // every third character: 12345678901 becomes 123-456-789-01. A byte of 10
                        // or more adds several digits, so the groups no longer line up with bytes.
                        Result.Firmware = Result.Firmware.Insert(3, "-");
                        Result.Firmware = Result.Firmware.Insert(7, "-");
                        Result.Firmware = Result.Firmware.Insert(11, "-");
                    }
                    else
                    {
                        Result.Status = IRC4Protocol.err.InvalidData;
                    }
                }
                else
                    Result.Status = Error;
            }
        }

        /// <summary>
        /// Runs one exchange per loop cycle; KeepLooping is never cleared, so the loop ends only
        /// when the thread is aborted or interrupted, which the catch blocks absorb.
        /// </summary>
        void Emitter()
        {
            try
            {
                bool KeepLooping = true;
                int WaitSignal;
                while (KeepLooping)
                {
                    switch (EmitterState)
                    {
                        case L6State.WaitingFrameToSend:
                            // Drops TxDone or TxError signals left from an earlier frame, so
                            // WaitingAckFrame sees only Layer 4's answer to the next one.
                            TxDone.Reset();
                            TxError.Reset();
                            EmitterIsFree.Set();
                            pFrameToSend.WaitOne();
                            // Assigning FrameFromUpperLayer is how the frame reaches Layer 4.
                            L4.FrameFromUpperLayer = pL6Frame;
                            EmitterState = L6State.WaitingAckFrame;
                            break;

                        case L6State.WaitingAckFrame:
                            // Waits with no timeout; TxDone (index 0) moves on to the reply wait,
                            // and TxError (index 1) ends the exchange as TimeOutOccured.
                            WaitSignal = WaitHandle.WaitAny(EventArray);
                            if (WaitSignal == 0)
                            {
                                EmitterState = L6State.WaitingResponse;
                            }
                            else
                            {
                                TransmissionResult = IRC4Protocol.TxResult.TimeOutOccured;
                                EmitterState = L6State.EndOfTransmission;
                            }
                            break;

                        case L6State.WaitingResponse:
                            EmitterWaitingResponse.Set();
                            // A frame delivered within 10000 ms gives TxOK; no frame gives
                            // AckWithNoResponse.
                            if (ResponseReceived.WaitOne(TIMEOUTRESPONSE, false) == true)
                                TransmissionResult = IRC4Protocol.TxResult.TxOK;
                            else
                                TransmissionResult = IRC4Protocol.TxResult.AckWithNoResponse;
                            EmitterState = L6State.EndOfTransmission;
                            break;

                        case L6State.EndOfTransmission:
                            // Holds here until SyncSend has copied TransmissionResult, so the next
                            // cycle cannot overwrite it first.
                            ResultExtracted.WaitOne();
                            EmitterState = L6State.WaitingFrameToSend;
                            break;

                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (ThreadInterruptedException)
            {
            }
        }
    }
}
