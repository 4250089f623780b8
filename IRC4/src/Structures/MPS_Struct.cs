/*
 * Holds a loaded input description: a status flag, a file name and InputLine arrays for the raw
 * bus and the OC bus.
 */
using System;
using IRC4.Structures;

namespace IRC4.Structures
{
    [Serializable()]
    public struct MPS_Struct
    {
        public Boolean StatusOK ;
        public String FileName;
        public InputLine[] RawBus;
        public InputLine[] OCBus;

        public void FillOCBusWithDefault()
        {
            //fill up OC Bus with default
            try
            {
                if (OCBus != null)
                    for (int i = 0; i < OCBus.GetLength(0); i++)
                    {
                        OCBus[i].InputBus = IRC4.Structures.InputType.OC_BUS;
                        OCBus[i].LineNumber = (byte)i;
                        OCBus[i].NormalState = 0;
                        OCBus[i].SymbolicName = "OC_" + i.ToString();
                    }
            }
            catch
            {}
        }
    }
}
