/*
 * Simulates the board's end of the serial protocol on top of a layer 4 link. Incoming frames
 * arrive through L4_DataToUpperLayer, which decodes the type register and raises one event per
 * kind of command; handlers answer by calling the Send_* methods, which pack big-endian payloads
 * and pass the frame to SyncSend. SyncSend hands the frame to a dedicated emitter thread through
 * the shared pL6Frame slot and a chain of AutoResetEvents, then blocks until the emitter's state
 * machine reaches EndOfTransmission. The emitter waits for layer 4 to report TxDone or TxError,
 * then waits up to ten seconds for any incoming frame, and accepts no new frame until SyncSend has
 * read the result.
 */
using System.Threading;

namespace IRC4.SerialLink
{
    public class BoardLayer6Simulation
    {
        private const int TIMEOUTRESPONSE = 10000; // 10 second for response
        /// <summary>
        /// Hand-off slot between SyncSend and the emitter thread. SyncSend writes it only after
        /// taking EmitterIsFree, and the emitter reads it after pFrameToSend, so one frame is in
        /// flight at a time.
        /// </summary>
        Layer6Manager.Layer6Frame pL6Frame;
        /// <summary>
        /// Each event is raised from L4_DataToUpperLayer for one di/rw combination of an incoming
        /// Command frame.
        /// </summary>
        public event DlgTransferModeWriteAsk TransferModeWriteAsk;
        public event DlgConfigurationReadAsk ConfigurationReadAsk;
        public event DlgConfigurationWriteReceive ConfigurationWriteReceive;
        public event DlgSystemStatusReadAsk SystemStatusReadAsk;
        public event DlgInputOutputStatusAsk InputOutputStatusAsk;
        public event DlgInversionMapWriteReceive InversionMapWriteReceive;
        public event DlgInversionMapReadAsk InversionMapReadAsk;
        Layer4Manager L4;
        /// <summary>
        /// pFrameToSend wakes the emitter for a new frame. EmitterIsFree starts signalled so the
        /// first SyncSend does not wait, and it is set again each time the emitter returns to
        /// WaitingFrameToSend.
        /// </summary>
        System.Threading.AutoResetEvent pFrameToSend = new System.Threading.AutoResetEvent(false);
        System.Threading.AutoResetEvent EmitterIsFree = new System.Threading.AutoResetEvent(true);

        /// <summary>
        /// The order matters: WaitAny returns 0 for TxDone and 1 for TxError, and the emitter
        /// branches on that index.
        /// </summary>
        System.Threading.WaitHandle[] EventArray;
        System.Threading.AutoResetEvent TxDone = new System.Threading.AutoResetEvent(false);
        System.Threading.AutoResetEvent TxError = new System.Threading.AutoResetEvent(false);
        /// <summary>
        /// ResultExtracted holds the emitter in EndOfTransmission until SyncSend has copied
        /// TransmissionResult. ResponseReceived is set by any incoming frame and, being auto-reset,
        /// keeps that signal until the next response wait consumes it.
        /// </summary>
        System.Threading.AutoResetEvent ResultExtracted = new System.Threading.AutoResetEvent(false);
        protected System.Threading.AutoResetEvent ResponseReceived = new System.Threading.AutoResetEvent(false);
        /// <summary>
        /// Written only by the emitter thread and polled by SyncSend. The cycle is
        /// WaitingFrameToSend, then WaitingAckFrame, then WaitingResponse (or straight to
        /// EndOfTransmission on TxError), then back to the start.
        /// </summary>
        private L6State EmitterState = L6State.WaitingFrameToSend;

        private enum L6State
        {
            WaitingFrameToSend,
            WaitingAckFrame,
            EndOfTransmission,
            WaitingResponse,
        };

        /// <summary>
        /// Outcome of SyncSend: TimeOutOccured after a layer 4 TxError, AckWithNoResponse when no
        /// frame arrives within TIMEOUTRESPONSE after TxDone, and TxOK otherwise.
        /// </summary>
        public enum TxResult
        {
            TimeOutOccured,
            AckWithNoResponse,
            TxOK,
        };
        /// <summary>
        /// Set by the emitter before it enters EndOfTransmission, and read by SyncSend once that
        /// state is seen.
        /// </summary>
        private TxResult TransmissionResult;

        private System.Threading.Thread EmitterTask;


        /// <summary>
        /// Creates the layer 4 manager for the given port number, subscribes to its data and
        /// transmit-status events, and starts the emitter thread, which at once signals
        /// EmitterIsFree and waits for a frame.
        /// </summary>
        public BoardLayer6Simulation(int ComPort)
        {
            L4 = new Layer4Manager(ComPort);
            L4.DataToUpperLayer += new Layer4Manager.DlgDataToUpperLayer(L4_DataToUpperLayer);
            L4.TxDone += new Layer4Manager.DlgTxDone(L4_TxDone);
            L4.TxError += new Layer4Manager.DlgTxError(L4_TxError);

            EventArray = new System.Threading.WaitHandle[2];
            EventArray[0] = TxDone;
            EventArray[1] = TxError;

            //Layer 6 emitter task
            EmitterTask = new System.Threading.Thread(Emitter);
            EmitterTask.Name = "Board Layer 6 Emitter";
            EmitterTask.Start();

        }

        /// <summary>
        /// Acknowledges a configuration write with the given error code and no payload; like every
        /// Send_* method it discards the TxResult returned by SyncSend.
        /// </summary>
        public void Send_ConfigurationResult(IRC4Protocol.err Error)
        {
            Layer6Manager.Layer6Frame pL6Frame = new Layer6Manager.Layer6Frame(
                                                                        IRC4Protocol.typ.Acknowledge,//typ
                                                                        IRC4Protocol.di.Configuration,//di
                                                                        IRC4Protocol.rw.Write,//rw
                                                                        Error,
                                                                        null);
            SyncSend(pL6Frame);
        }

        public void Send_InversionMAPWriteResult(IRC4Protocol.err Error)
        {
            Layer6Manager.Layer6Frame pL6Frame = new Layer6Manager.Layer6Frame(
                                                                        IRC4Protocol.typ.Acknowledge,//typ
                                                                        IRC4Protocol.di.InversionMap,//di
                                                                        IRC4Protocol.rw.Write,//rw
                                                                         Error,//STAT
                                                                        null);
            SyncSend(pL6Frame);
        }
        public void Send_InversionMAP(IRC4Protocol.err Error, ulong RawBusMap, ushort OCBusMap)
        {
            // The payload is 10 bytes with both values big-endian: bytes 0-7 hold RawBusMap and
            // bytes 8-9 hold OCBusMap. For example, RawBusMap 0x0102030405060708 gives bytes 01
            // through 08.
            byte[] mapData = new byte[10];

            mapData[0] = (byte)((RawBusMap & 0xFF00000000000000) >> 56);
            mapData[1] = (byte)((RawBusMap & 0x00FF000000000000) >> 48);
            mapData[2] = (byte)((RawBusMap & 0x0000FF0000000000) >> 40);
            mapData[3] = (byte)((RawBusMap & 0x000000FF00000000) >> 32);
            mapData[4] = (byte)((RawBusMap & 0x00000000FF000000) >> 24);
            mapData[5] = (byte)((RawBusMap & 0x0000000000FF0000) >> 16);
            mapData[6] = (byte)((RawBusMap & 0x000000000000FF00) >> 8);
            mapData[7] = (byte)((RawBusMap & 0x00000000000000FF));
            mapData[8] = (byte)((OCBusMap & 0xFF00) >> 8);
            mapData[9] = (byte)(OCBusMap & 0x00FF);

            Layer6Manager.Layer6Frame pL6Frame = new Layer6Manager.Layer6Frame(
                                                                        IRC4Protocol.typ.Information,//typ
                                                                        IRC4Protocol.di.InversionMap,//di
                                                                        IRC4Protocol.rw.Read,//rw
                                                                        Error,
                                                                        mapData);
            SyncSend(pL6Frame);
        }

        /// <summary>
        /// Acknowledges a transfer-mode switch command with only the error code.
        /// </summary>
        public void Send_SwitchModeResult(IRC4Protocol.err Error)
        {
            Layer6Manager.Layer6Frame pL6Frame = new Layer6Manager.Layer6Frame(
                                                                        IRC4Protocol.typ.Acknowledge,//typ
                                                                        IRC4Protocol.di.TransfertModeSwitching,//di
                                                                        IRC4Protocol.rw.Write,//rw
                                                                        Error,
                                                                        null);
            SyncSend(pL6Frame);
        }

        public void Send_IOStatus(IRC4Protocol.err Error,
                                  ulong RawBusWord,
                                  ushort OCBusWord,
                                  byte DSIDBAR,
                                  byte RlySET,
                                  byte RlyRESET,
                                  byte Feedback,
                                  ushort RelayAlarmError)
        {
            // The payload is 16 bytes: RawBusWord big-endian in bytes 0-7, OCBusWord in 8-9, then
            // DSIDBAR, RlySET, RlyRESET and Feedback one byte each in 10-13, and RelayAlarmError
            // big-endian in 14-15.
            byte[] StatusData = new byte[16];
            StatusData[0] = (byte)((RawBusWord & 0xFF00000000000000) >> 56);
            StatusData[1] = (byte)((RawBusWord & 0x00FF000000000000) >> 48);
            StatusData[2] = (byte)((RawBusWord & 0x0000FF0000000000) >> 40);
            StatusData[3] = (byte)((RawBusWord & 0x000000FF00000000) >> 32);
            StatusData[4] = (byte)((RawBusWord & 0x00000000FF000000) >> 24);
            StatusData[5] = (byte)((RawBusWord & 0x0000000000FF0000) >> 16);
            StatusData[6] = (byte)((RawBusWord & 0x000000000000FF00) >> 8);
            StatusData[7] = (byte)((RawBusWord & 0x00000000000000FF));
            StatusData[8] = (byte)((OCBusWord & 0xFF00) >> 8);
            StatusData[9] = (byte)(OCBusWord & 0x00FF);
            StatusData[10] = DSIDBAR;
            StatusData[11] = RlySET;
            StatusData[12] = RlyRESET;
            StatusData[13] = Feedback;
            StatusData[14] = (byte)((RelayAlarmError & 0xFF00) >> 8);
            StatusData[15] = (byte)(RelayAlarmError & 0x00FF);

            Layer6Manager.Layer6Frame pL6Frame = new Layer6Manager.Layer6Frame(
                                                                        IRC4Protocol.typ.Information,//typ
                                                                        IRC4Protocol.di.InputOutputStatus,//di
                                                                        IRC4Protocol.rw.Read,//rw
                                                                        Error,
                                                                        StatusData);
            SyncSend(pL6Frame);
        }

        public void Send_BoardStatus(IRC4Protocol.err Error, uint StatusWord)
        {
            // The status word is followed by the 11 firmware bytes the host expects (15 in all).
            byte[] StatusData = new byte[15];
            // StatusWord is packed big-endian into bytes 0-3; for example, 0x12345678 gives 12 34
            // 56 78.
            StatusData[0] = (byte)((StatusWord & 0xFF000000) >> 24);
            StatusData[1] = (byte)((StatusWord & 0x00FF0000) >> 16);
            StatusData[2] = (byte)((StatusWord & 0x0000FF00) >> 8);
            StatusData[3] = (byte)(StatusWord & 0x000000FF);

            Layer6Manager.Layer6Frame pL6Frame = new Layer6Manager.Layer6Frame(
                                                                        IRC4Protocol.typ.Information,//typ
                                                                        IRC4Protocol.di.SystemStatus,//DI
                                                                        IRC4Protocol.rw.Read,//RW
                                                                        Error,
                                                                        StatusData);
            SyncSend(pL6Frame);
        }

        public void Send_ConfReadResult(IRC4Protocol.err Error, IRC4.Structures.RelayConfiguration RelayConfig)
        {
            byte[] ConfigData;
            byte RelayNumberByte = 0;

            // Low nibble carries the relay number and bit 7 flags RLY_LOGIC; numbers above 15 are
            // truncated to their low 4 bits.
            RelayNumberByte = (byte)(RelayConfig.RelayNumber & 0x0F);
            // For example, relay 3 with RLY_LOGIC gives 0x83.
            if (RelayConfig.LogicType == IRC4.Structures.LogicalType.RLY_LOGIC)
                RelayNumberByte = (byte)(RelayNumberByte | 0x80);

            // The payload is the relay byte, then a big-endian byte count (two per LI word), then
            // each word high byte first; for example, 3 words give an NbByte of 6 and a 9-byte
            // payload.
            if (RelayConfig.LICodeArray != null)
            {
                ConfigData = new byte[RelayConfig.LICodeArray.Count * 2 + 3];
                ConfigData[0] = RelayNumberByte;
                ushort NbByte = (ushort)(RelayConfig.LICodeArray.Count * 2);
                ConfigData[1] = (byte)((NbByte >> 8) & 0xFF);
                ConfigData[2] = (byte)((NbByte) & 0xFF);
                for (int i = 0; i < RelayConfig.LICodeArray.Count; i++)
                {
                    IRC4.Structures.LIWord l = (IRC4.Structures.LIWord)RelayConfig.LICodeArray[i];

                    ConfigData[2 * i + 0 + 3] = (byte)((l.Word >> 8) & 0xFF);
                    ConfigData[2 * i + 1 + 3] = (byte)((l.Word) & 0xFF);
                }
            }
            else
            {
                // A null code list still sends the relay byte with a zero count, so the reader
                // gets a 3-byte payload.
                ConfigData = new byte[3];
                ConfigData[0] = RelayNumberByte;
                ConfigData[1] = 0x00;
                ConfigData[2] = 0x00;
            }
            Layer6Manager.Layer6Frame pL6Frame = new Layer6Manager.Layer6Frame(
                                                                        IRC4Protocol.typ.Information,//typ
                                                                        IRC4Protocol.di.Configuration,//di
                                                                        IRC4Protocol.rw.Read,//rw
                                                                        Error,
                                                                        ConfigData);
            SyncSend(pL6Frame);
        }

        /// <summary>
        /// Blocks until the frame is fully handled. It takes EmitterIsFree, which serializes
        /// concurrent callers, publishes the frame, polls EmitterState every millisecond until
        /// EndOfTransmission, then releases the emitter. After TxDone it can wait the full
        /// ten-second response timeout.
        /// </summary>
        public TxResult SyncSend(Layer6Manager.Layer6Frame L6Frame)
        {
            EmitterIsFree.WaitOne();
            this.pL6Frame = L6Frame;
            this.pFrameToSend.Set(); //tell the Emitter task to get kickin

            while (EmitterState != L6State.EndOfTransmission) Thread.Sleep(1);

            // The result is copied before the emitter is released, so the next frame cannot
            // overwrite it first.
            TxResult TxStatus = this.TransmissionResult;
            ResultExtracted.Set(); //indicates to the emitter task that its now ok to RestartTxMachine
            return (TxStatus);
        }

        /// <summary>
        /// Stops layer 4, then ends the emitter: Abort if the thread is running, Interrupt if it is
        /// blocked in a wait. Emitter catches both exceptions, so the thread exits quietly.
        /// </summary>
        public void KillAll()
        {
            L4.Kill();
            if (this.EmitterTask != null)
            {
                if (this.EmitterTask.ThreadState == ThreadState.Running)
                    this.EmitterTask.Abort();
                else if (this.EmitterTask.ThreadState == ThreadState.WaitSleepJoin)
                    this.EmitterTask.Interrupt();
            }
        }


        //---------------------- EVENT din Layer4 ---------------------
        private void L4_DataToUpperLayer(Layer6Manager.Layer6Frame L6Frame)
        {
            // MessageTypeRegister bit fields: typ in bits 12-13, err in bits 8-11, rw in bit 4, di
            // in bits 0-3. For example, 0x0011 decodes to Command, NoErrorDone, Write,
            // Configuration.
            IRC4Protocol.typ typ = (IRC4Protocol.typ)((L6Frame.MessageTypeRegister & 0x3000) >> 12);
            IRC4Protocol.rw rw = (IRC4Protocol.rw)((L6Frame.MessageTypeRegister & 0x0010) >> 4);
            IRC4Protocol.di di = (IRC4Protocol.di)(L6Frame.MessageTypeRegister & 0x000F);
            IRC4Protocol.err err = (IRC4Protocol.err)((L6Frame.MessageTypeRegister & 0x0F00) >> 8);

            // Va réveiller l'emetteur en attente d'une rponse
            ResponseReceived.Set();

            // Only Command frames lead to an event; Acknowledge and Information frames do nothing
            // beyond the ResponseReceived signal, which is set for every frame type.
            switch (typ)
            {
                case IRC4Protocol.typ.Command:
                    switch (di)
                    {
                        case IRC4Protocol.di.TransfertModeSwitching:
                            switch (rw)
                            {
                                case IRC4Protocol.rw.Write:
                                    TransferModeWriteAsk();
                                    break;
                            }
                            break;

                        case IRC4Protocol.di.Configuration:
                            switch (rw)
                            {
                                case IRC4Protocol.rw.Write:
                                    // The payload is a relay byte, a big-endian byte count, then
                                    // Instruction/Argument byte pairs; a frame shorter than the
                                    // 3-byte header raises no event.
                                    if (L6Frame.Data == null || L6Frame.Data.Length < 3)
                                        break;
                                    byte RelayConf = L6Frame.Data[0];
                                    ushort LICodeArraySize = (ushort)((L6Frame.Data[1] << 8) + L6Frame.Data[2]);
                                    // The count is rounded down to whole pairs. For example, a
                                    // count of 5 needs 3 + 4 = 7 bytes and yields 2 entries, and
                                    // the odd byte is ignored. The unrounded count is still passed
                                    // to the handler.
                                    if (L6Frame.Data.Length < 3 + (LICodeArraySize / 2) * 2)
                                        break;
                                    IRC4.Structures.LIWord[] LICodeArray = new IRC4.Structures.LIWord[LICodeArraySize / 2];
                                    for (int i = 0; i < LICodeArray.Length; i++)
                                    {
                                        LICodeArray[i].Instruction = L6Frame.Data[2 * i + 0 + 3];
                                        LICodeArray[i].Argument = L6Frame.Data[2 * i + 1 + 3];
                                    }
                                    ConfigurationWriteReceive(err, RelayConf, LICodeArraySize, LICodeArray);
                                    break;
                                case IRC4Protocol.rw.Read:
                                    // Data[0] is passed on as the relay byte; an empty payload
                                    // raises no event.
                                    if (L6Frame.Data == null || L6Frame.Data.Length < 1)
                                        break;
                                    byte nRelay = L6Frame.Data[0];
                                    ConfigurationReadAsk(nRelay);
                                    break;
                            }
                            break;

                        case IRC4Protocol.di.SystemStatus:
                            switch (rw)
                            {
                                // A write to SystemStatus or InputOutputStatus is accepted
                                // silently, with no event and no reply.
                                case IRC4Protocol.rw.Write:
                                    break;
                                case IRC4Protocol.rw.Read:
                                    SystemStatusReadAsk();
                                    break;
                            }
                            break;

                        case IRC4Protocol.di.InputOutputStatus:
                            switch (rw)
                            {
                                case IRC4Protocol.rw.Write:
                                    break;
                                case IRC4Protocol.rw.Read:
                                    InputOutputStatusAsk();
                                    break;
                            }
                            break;

                        case IRC4Protocol.di.InversionMap:
                            switch (rw)
                            {
                                case IRC4Protocol.rw.Write:
                                    // Expects the 10-byte layout that Send_InversionMAP produces:
                                    // RawBusMAP big-endian from bytes 0-7 and OCBusMAP from bytes
                                    // 8-9. A shorter payload raises no event, and extra bytes in a
                                    // longer one are ignored.
                                    if (L6Frame.Data == null || L6Frame.Data.Length < 10)
                                        break;
                                    ulong RawBusMAP = ((ulong)L6Frame.Data[0] << 56)
                                                                + ((ulong)L6Frame.Data[1] << 48)
                                                                + ((ulong)L6Frame.Data[2] << 40)
                                                                + ((ulong)L6Frame.Data[3] << 32)
                                                                + ((ulong)L6Frame.Data[4] << 24)
                                                                + ((ulong)L6Frame.Data[5] << 16)
                                                                + ((ulong)L6Frame.Data[6] << 8)
                                                                + L6Frame.Data[7];
                                    ushort OCBusMAP = (ushort)((L6Frame.Data[8] << 8) + L6Frame.Data[9]);
                                    InversionMapWriteReceive(err, RawBusMAP, OCBusMAP);
                                    break;

                                case IRC4Protocol.rw.Read:
                                    InversionMapReadAsk();
                                    break;
                            }
                            break;
                    }
                    break;

                case IRC4Protocol.typ.Acknowledge:
                    // Le traitement est dans le SyncSend
                    break;

                case IRC4Protocol.typ.Information:
                    break;
            }
        }

        /// <summary>
        /// Layer 4 transmit outcomes are turned into AutoResetEvents so the emitter thread can wait
        /// on both at once through EventArray.
        /// </summary>
        private void L4_TxDone()
        {
            TxDone.Set();
        }
        private void L4_TxError()
        {
            TxError.Set();
        }

        //---------------------- Emitter ---------------------

        private void Emitter()
        {
            try
            {
                do
                {
                    // Each pass handles one state and may block; the loop ends when KillAll aborts
                    // or interrupts the thread.
                    switch (EmitterState)
                    {
                        case L6State.WaitingFrameToSend:
                            /* The emitter is free for a new frame transmission */
                            EmitterIsFree.Set();
                            this.pFrameToSend.WaitOne();
                            /* Send the frame */
                            this.L4.FrameFromUpperLayer = this.pL6Frame;
                            EmitterState = L6State.WaitingAckFrame;
                            break;

                        case L6State.WaitingAckFrame:
                            // A TxError is reported to the caller as TimeOutOccured with no wait
                            // for a response; TxDone moves on to wait for the board's reply.
                            int Event = System.Threading.WaitHandle.WaitAny(EventArray);
                            if (Event == 0)
                                EmitterState = L6State.WaitingResponse;
                            else
                            {
                                this.TransmissionResult = TxResult.TimeOutOccured;
                                EmitterState = L6State.EndOfTransmission;
                            }
                            break;

                        case L6State.WaitingResponse:
                            // Waits up to TIMEOUTRESPONSE milliseconds. Because ResponseReceived
                            // is auto-reset, a frame that arrived before this wait, even during
                            // transmission, has already been counted and the wait returns at once.
                            if (ResponseReceived.WaitOne(TIMEOUTRESPONSE, false))
                                this.TransmissionResult = TxResult.TxOK;
                            else
                                this.TransmissionResult = TxResult.AckWithNoResponse;
                            EmitterState = L6State.EndOfTransmission;
                            break;

                        case L6State.EndOfTransmission:
                            // Stays here until SyncSend signals that it has copied the result;
                            // only then does the state return to WaitingFrameToSend and
                            // EmitterIsFree get set for the next caller.
                            ResultExtracted.WaitOne();
                            EmitterState = L6State.WaitingFrameToSend;
                            break;
                    }

                }
                while (true);
            }
            catch (ThreadAbortException )
            {
            }
            catch (ThreadInterruptedException )
            {
            }
        }

        //---------------------- Delegates ---------------------

        public delegate void DlgTransferModeWriteAsk();

        /// <summary>
        /// Receives Data[0] of a configuration read command.
        /// </summary>
        public delegate void DlgConfigurationReadAsk(byte RelayConfigurationByte);


        /// <summary>
        /// LICodeSize is the byte count from the frame, so LICodeData holds LICodeSize / 2 entries;
        /// for example, 6 gives 3.
        /// </summary>
        public delegate void DlgConfigurationWriteReceive(IRC4Protocol.err Error, byte RelayConfigurationByte, ushort LICodeSize, IRC4.Structures.LIWord[] LICodeData);


        public delegate void DlgSystemStatusReadAsk();

        public delegate void DlgInputOutputStatusAsk();

        /// <summary>
        /// Carries the err field from the frame's type register together with the two decoded maps.
        /// </summary>
        public delegate void DlgInversionMapWriteReceive(IRC4Protocol.err Error, ulong RawBusMAP, ushort OCBusMAP);

        public delegate void DlgInversionMapReadAsk();
    }
}
