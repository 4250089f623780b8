/*
 * Loads a rack through a native reader, then walks its unmanaged structures with pointer
 * arithmetic; DisplayRawBus checks 64 raw bus entries against 12 slots and decodes each match as
 * AMC or MPC.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;


public partial class MPSExtract
{
    private unsafe tRack* pRack;
    public bool OcDefined = false;
    private bool InvertedRawBusFirstOne;
    private bool InvertedOCBusFirstOne;
    private bCentralOCModule OCBusInvertedArray = new bCentralOCModule();
    private bRawModule RawBusInvertedArray = new bRawModule();
    private ArrayList OCBusInvertedMAP = new ArrayList();
    private ArrayList RawBusInvertedMAP = new ArrayList();
    /// <summary>
    /// Returns 1 for a missing file and leaves pRack unchanged; the ANSI copy of the path is freed
    /// once ReadRack returns.
    /// </summary>
    public unsafe int ReadRackFile(string Fichier)
{
if (File.Exists(Fichier))
{
sbyte* fileName = (sbyte*)Marshal.StringToHGlobalAnsi(Fichier);
this.pRack = ReadRack(fileName);
Marshal.FreeHGlobal((IntPtr)fileName);
return 0;
}
else
{
return 1;
}
}
private unsafe bool AnyAmcOC(tAMC* amc) {
int i = 0;
int* inhibitWord = amc->Inhibit;
do
{
// Tests the top bit of each of the 16 inhibit words.
if ((*inhibitWord & int.MinValue) != 0)
{
return true;
}
i = i + 1;
inhibitWord = inhibitWord + 1;
}
while (i < 16);
return false;
}
private unsafe bool AnyMpcOC(sMPC* mpc) {
int i = 0;
int* reasonWord = mpc->Reason;
do
{
// Any of the 99 reason codes from 4 through 19 counts.
if (*reasonWord >= 4 && *reasonWord <= 19)
{
return true;
}
i = i + 1;
reasonWord = reasonWord + 1;
}
while (i < 99);
return false;
}
private unsafe void DisplayRawBus(sRackInfo* rackInfo, uSlotInfo* slotInfo) {
int i = 0;
byte* slotFound = (byte*)rackInfo + 8214;
int* rawExside = rackInfo->RawExside;
do
{
if (*rawExside == 1)
{
// For example, i=5 gives output 11 and i=37 gives 10.
int output = i % 8 << 1;
if (i < 32)
{
output = output + 1;
}
int slot = 0;
byte* slotData = (byte*)slotInfo + 196608;
byte* slotType = (byte*)rackInfo + 504;
do
{
// Needs the entry's slot flag and a nonzero int just before the slot type.
if (slotFound[slot] != 0 && *(slotType - 4) != 0)
{
int type = *(int*)slotType;
if (type == 10)
{
DecodeAMC(((tAMC*)slotData)->Output[output], (tAMC*)slotData, i, false);
}
else if (type == 19)
{
DecodeMPC((sMPC*)slotData, output, true, i);
}
else if (type == 2)
{
DecodeMPC((sMPC*)slotData, output, true, i);
}
}
slot = slot + 1;
// Each slot moves 72 bytes through the rack info and 65536 bytes through the slot data.
slotType = slotType + 72;
slotData = slotData + 65536;
}
while (slot < 12);
}
i = i + 1;
rawExside = rawExside + 1;
slotFound = slotFound + 36;
}
while (i < 64);
}
}
