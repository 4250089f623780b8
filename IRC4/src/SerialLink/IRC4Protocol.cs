/*
 * Holds the protocol's shared vocabulary: the field values packed into a layer 6 frame's type
 * register, and result structures that pair a device error code with the transmission outcome. No
 * behaviour lives here; BoardLayer6Simulation decodes the register fields using these enums.
 */
namespace IRC4.SerialLink
{
    public class IRC4Protocol
    {
        public IRC4Protocol()
        {

        }

        /// <summary>
        /// Each Result_* struct pairs the err field of a reply with the link-level TxResult, plus
        /// any decoded payload.
        /// </summary>
        public struct Result_TransferMode_Write
        {
            public err Status;
            public TxResult TxStatus;
        }

        public struct Result_Configuration_Read
        {
            public err Status;
            public TxResult TxStatus;
            public byte RelayConfigurationByte;
            public ushort LICodeSize;
            public Structures.LIWord[] LICodeData;
        }

        public struct Result_Configuration_Write
        {
            public err Status;
            public TxResult TxStatus;
        }

        public struct Result_SystemStatus_Read
        {
            public err Status;
            public TxResult TxStatus;
            public uint StatusWord;
            public string Firmware;
        }

        public struct Result_IOStatus_Read
        {
            public err Status;
            public TxResult TxStatus;
            public ulong RawBus;
            public ushort OCBus;
            public byte OutputLogicSet;
            public byte OutputLogicReset;
            public byte RelayFeedBack;
            public byte DSI_AR_DB;
            public ushort RelayAlarmError;
        }

        public struct Result_InversionMap_Write
        {
            public err Status;
            public TxResult TxStatus;
        }

        public struct Result_InversionMap_Read
        {
            public err Status;
            public TxResult TxStatus;
            public ulong RawBus;
            public ushort OCBus;
        }

        public enum RequestType
        {
            TRANSFERMODE_READ,
            SYSTEMSTATUS_READ,
            CONFIGURATION_READ,
            CONFIGURATION_WRITE,
            INPUTOUTPUT_READ
        };

        /// <summary>
        /// It has the same members as BoardLayer6Simulation.TxResult but is a separate type, so
        /// converting between the two needs an explicit cast.
        /// </summary>
        public enum TxResult
        {
            TimeOutOccured,
            AckWithNoResponse,
            TxOK,
        };

        /// <summary>
        /// Stored in bits 12-13 of the type register, so values must stay below 4.
        /// </summary>
        public enum typ : byte
        {
            Command = 0x00,
            Information = 0x01,
            Acknowledge = 0x02
        }

        /// <summary>
        /// Occupies bit 4 of the type register.
        /// </summary>
        public enum rw : byte
        {
            Read = 0x00,
            Write = 0x01
        }

        /// <summary>
        /// Low nibble of the type register, so values up to 0x0F fit.
        /// </summary>
        public enum di : byte
        {
            TransfertModeSwitching = 0x00,
            Configuration = 0x01,
            SystemStatus = 0x02,
            InputOutputStatus = 0x03,
            InversionMap = 0x04
        }

        /// <summary>
        /// Bits 8-11 of the type register; a value outside this enum still casts without error and
        /// matches no named member.
        /// </summary>
        public enum err : byte
        {
            NoErrorDone = 0x00,
            InvalidCommand = 0x01,
            InvalidData = 0x02,
            WriteError = 0x06
        }
    }
}
