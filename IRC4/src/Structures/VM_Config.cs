/*
 * Holds a relay configuration set with its file name, slot number and header array, and looks up
 * relays by number and logic type.
 */
using System;

namespace IRC4.Structures
{
    [Serializable()]
    public struct VM_Config
    {
        public Boolean StatusOK;
        public String FileName;
        public Byte SlotNumber;

        public RelayConfiguration[] RelayConfig ;
        public Array HeaderExcel ;
        
        /// <summary>
        /// Returns the first entry matching both number and logic type; with no match, or when a
        /// null RelayConfig throws, it returns a default-constructed RelayConfiguration.
        /// </summary>
        public RelayConfiguration FindRelay(Byte RelayNumber, LogicalType LogicType)
        {
            try
            {
                for (int i = 0; i < RelayConfig.Length; i++)
                {
                    if ((RelayConfig[i].RelayNumber == RelayNumber) && (RelayConfig[i].LogicType == LogicType))
                        return RelayConfig[i];
                }
                return new RelayConfiguration();
            }
            catch
            {
                return new RelayConfiguration();
            }
        }
        
    }
}
