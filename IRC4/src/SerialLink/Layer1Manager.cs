/*
 * Wraps a serial port through the CommBase base class. The constructor fixes 9600 baud, 8 data
 * bits, no parity, one stop bit, with DTR and RTS held online, and CommSettings hands those
 * settings to the base class. InitCom names and opens the port; SendMessage then writes bytes or
 * ASCII text and flushes, and each received byte is forwarded through RxCharEvent. Status and
 * errors reach the user interface through MessageIHMEvent.
 */
using System;
using System.Text;
using JH.CommBase;
using System.Windows.Forms;

namespace IRC4.SerialLink
{
    public delegate void MessageIHMManager(string message, bool error);

    public class Layer1Manager : CommBase
    {
        private const int TIMEOUT = 10000; // attends 10 seconde la fin d'un message

        public event MessageIHMManager MessageIHMEvent;

        public delegate void RxChar(byte ch);
        public event RxChar RxCharEvent;

        CommBase.CommBaseSettings Settings;

        protected override CommBaseSettings CommSettings()
        {
            return Settings;
        }

        protected override void OnRxChar(byte ch)
        {
            RxCharEvent(ch);
        }

        //---------- Attributes ----------
        private bool _EmitterFree;

        //+++++++++++++++ Constructor +++++++++++++++
        public Layer1Manager()
        {
            //---------- Declaration of Settings ----------------------------------------
            this.Settings = new CommBase.CommBaseSettings();
            this.Settings.parity = CommBase.Parity.none;
            this.Settings.baudRate = 9600;
            this.Settings.dataBits = 8;
            this.Settings.stopBits = CommBase.StopBits.one;
            this.Settings.txQueue = 512;
            this.Settings.useDTR = CommBase.HSOutput.online;
            this.Settings.useRTS = CommBase.HSOutput.online;
            //---------------------------------------------------------------------------
        }

        //---------------------- Callbacks ------------------------------
        protected override void OnTxDone()
        {
            // nothing to do
        }

        //---------------------- Public Methods ---------------------
        public bool InitCom(int NumPort)
        {
            try
            {
                // The port name is built from the number, so 3 gives "COM3"; it must be in place
                // before Open is called.
                this.Settings.port = "COM" + NumPort.ToString();
                MessageIHMEvent("Opening Com Port...", false);
                if (!base.Open())
                {
                    // Turning a failed Open into an exception routes it to the same catch that
                    // reports the failure and returns false.
                    throw new Exception();
                }
                MessageIHMEvent("Com Port Open.", false);
                // Clears any break condition on the line before traffic starts.
                base.Break = false;
                return true;
            }
            catch
            {
                MessageIHMEvent("Unable to open Com Port " + NumPort.ToString(), true);
                return false;
            }
        }

        public void SendMessage(string Message)
        {
            try
            {
                // EmitterFree reads false from the start of the send until the flush returns, and
                // it is restored on the error path too.
                _EmitterFree = false;
                System.Text.ASCIIEncoding ascii = new System.Text.ASCIIEncoding();
                // ASCIIEncoding replaces characters outside 0-127 with '?'.
                Byte[] sendBytes = ascii.GetBytes(Message);
                base.Send(sendBytes);
                base.Flush();
                _EmitterFree = true;
            }
            catch (Exception e)
            {
                // The string overload reports failures in a message box, while the byte overload
                // swallows them.
                System.Windows.Forms.MessageBox.Show("Layer 1 : " + e.Message);
                _EmitterFree = true;
            }
        }

        public void SendMessage(byte[] Message)
        {
            try
            {
                _EmitterFree = false;
                base.Send(Message);
                base.Flush();
                _EmitterFree = true;
            }
            catch
            {
                _EmitterFree = true;
            }
        }

        public void ClosePort()
        {
            base.Close();
        }

        //----------------------- Properties ------------------------
        public bool EmitterFree
        {
            get { return _EmitterFree; }
        }

        /// <summary>
        /// Closes the port if the object is collected without ClosePort having been called.
        /// </summary>
        ~Layer1Manager()
        {
            base.Close();
        }
    }
}
