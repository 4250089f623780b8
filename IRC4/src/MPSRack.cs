using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;

/// <summary>
/// Byte image of an MPS rack file (.rck): the rack information, then one 65,536-byte block per
/// rack slot (block n = rack slot n).
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 10518 + 15 * 65536)]
public struct tRack
{
    [FieldOffset(0)] public sRackInfo RackInfo;
    [FieldOffset(10518)] public uSlotInfo SlotInfo;
}

/// <summary>
/// Slot record s (rack slot s+3) at 500+72s: int Present, int Type, char Tag[64]; int
/// RawExside[64] at 1796; at 8214+36i+s a byte set when raw line i is driven by slot record s.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 10518)]
public unsafe struct sRackInfo
{
    [FieldOffset(1796)] public fixed int RawExside[64];
}

[StructLayout(LayoutKind.Explicit, Size = 65536)]
public struct uSlotInfo
{
    [FieldOffset(0)] public tAMC AMC;
    [FieldOffset(0)] public sMPC MPC;
}

/// <summary>AMC8 block: Inhibit sign bit k set = output k drives OC line k.</summary>
[StructLayout(LayoutKind.Explicit, Size = 96)]
public unsafe struct tAMC
{
    [FieldOffset(0)] public fixed sbyte Name[16];
    [FieldOffset(16)] public fixed int Inhibit[16];
    [FieldOffset(80)] public fixed uint Output[16];
}

/// <summary>MPC4 block: Reason[j] from 4 to 19 = alarm j drives OC line Reason[j]-4.</summary>
[StructLayout(LayoutKind.Explicit, Size = 5484)]
public unsafe struct sMPC
{
    [FieldOffset(0)] public fixed sbyte Name[16];
    [FieldOffset(4692)] public fixed int Reason[99];
    [FieldOffset(5088)] public fixed int State[99];
}

/// <summary>Symbol and inverted flag of each line of the central OC bus.</summary>
public class bCentralOCModule
{
    public string[] Symbol = new string[16];
    public bool[] Inverted = new bool[16];
}

/// <summary>Symbol and inverted flag of each line of the raw bus.</summary>
public class bRawModule
{
    public string[] Symbol = new string[64];
    public bool[] Inverted = new bool[64];
}

public partial class MPSExtract
{
    /// <summary>
    /// Copies the file into a zeroed block of sizeof(tRack); a shorter file leaves the rest zero.
    /// </summary>
    private unsafe tRack* ReadRack(sbyte* fileName)
    {
        if (pRack != null)
            Marshal.FreeHGlobal((IntPtr)pRack);
        tRack* rack = (tRack*)Marshal.AllocHGlobal(sizeof(tRack));
        byte[] image = new byte[sizeof(tRack)];
        using (FileStream file = File.OpenRead(new string(fileName)))
            file.Read(image, 0, image.Length);
        Marshal.Copy(image, 0, (IntPtr)rack, image.Length);
        return rack;
    }

    private static unsafe string ModuleName(sbyte* name)
    {
        int length = 0;
        while (length < 16 && name[length] != 0)
            length++;
        return new string(name, 0, length);
    }

    /// <summary>
    /// Names raw line (isOC false) or OC line (isOC true) `line` after the AMC8; bit 0 of word is
    /// its normal state.
    /// </summary>
    private unsafe void DecodeAMC(uint word, tAMC* amc, int line, bool isOC)
    {
        NameLine(ModuleName(amc->Name), line, isOC, (word & 1) != 0);
    }

    /// <summary>
    /// Names raw line (isRaw true) or OC line (isRaw false) `line` after the MPC4; bit 0 of
    /// State[output] is its normal state.
    /// </summary>
    private unsafe void DecodeMPC(sMPC* mpc, int output, bool isRaw, int line)
    {
        NameLine(ModuleName(mpc->Name), line, !isRaw, (mpc->State[output] & 1) != 0);
    }

    /// <summary>
    /// OC line k becomes "<module>_OC<k>", raw line i "<module>_<i>", with its inverted flag.
    /// </summary>
    private void NameLine(string module, int line, bool isOC, bool inverted)
    {
        if (isOC)
        {
            OCBusInvertedArray.Symbol[line] = module + "_OC" + line;
            OCBusInvertedArray.Inverted[line] = inverted;
        }
        else
        {
            RawBusInvertedArray.Symbol[line] = module + "_" + line;
            RawBusInvertedArray.Inverted[line] = inverted;
        }
    }

    /// <summary>
    /// 64 symbols in line order, or an empty list when no raw line is used.
    /// </summary>
    public unsafe ArrayList GetRawBusSymbol()
    {
        RawBusInvertedArray = new bRawModule();
        bool used = false;
        for (int i = 0; i < 64; i++)
        {
            RawBusInvertedArray.Symbol[i] = "RAW_" + i;
            used |= pRack->RackInfo.RawExside[i] == 1;
        }
        if (!used)
            return new ArrayList();
        DisplayRawBus(&pRack->RackInfo, &pRack->SlotInfo);
        return new ArrayList(RawBusInvertedArray.Symbol);
    }

    /// <summary>
    /// 16 symbols in line order; an empty list when no OC module is fitted or the slot record of
    /// IRC4Slot (3 to 14) is empty.
    /// </summary>
    public unsafe ArrayList GetOCBusSymbol(int IRC4Slot)
    {
        OCBusInvertedArray = new bCentralOCModule();
        OcDefined = false;
        for (int k = 0; k < 16; k++)
            OCBusInvertedArray.Symbol[k] = "OC_" + k;
        byte* rackInfo = (byte*)&pRack->RackInfo;
        for (int s = 0; s < 12; s++)
        {
            int type = *(int*)(rackInfo + 504 + 72 * s);
            byte* block = (byte*)&pRack->SlotInfo + 65536 * (s + 3);
            if (*(int*)(rackInfo + 500 + 72 * s) == 0)
                continue;
            if (type == 10 && AnyAmcOC((tAMC*)block))
            {
                OcDefined = true;
                tAMC* amc = (tAMC*)block;
                for (int k = 0; k < 16; k++)
                    if ((amc->Inhibit[k] & int.MinValue) != 0)
                        DecodeAMC((uint)amc->Inhibit[k], amc, k, true);
            }
            else if ((type == 2 || type == 19) && AnyMpcOC((sMPC*)block))
            {
                OcDefined = true;
                sMPC* mpc = (sMPC*)block;
                for (int j = 0; j < 99; j++)
                    if (mpc->Reason[j] >= 4 && mpc->Reason[j] <= 19)
                        DecodeMPC(mpc, j, false, mpc->Reason[j] - 4);
            }
        }
        if (!OcDefined || IRC4Slot < 3 || IRC4Slot > 14
            || *(int*)(rackInfo + 500 + 72 * (IRC4Slot - 3)) == 0)
            return new ArrayList();
        return new ArrayList(OCBusInvertedArray.Symbol);
    }

    public ArrayList GetOCBusInvertedMAP()
    {
        OCBusInvertedMAP = InvertedLines(OCBusInvertedArray.Inverted);
        return OCBusInvertedMAP;
    }

    public ArrayList GetRawBusInvertedMAP()
    {
        RawBusInvertedMAP = InvertedLines(RawBusInvertedArray.Inverted);
        return RawBusInvertedMAP;
    }

    /// <summary>
    /// The numbers of the inverted lines as strings ("3"), as MPSFileManager looks them up.
    /// </summary>
    private static ArrayList InvertedLines(bool[] inverted)
    {
        ArrayList lines = new ArrayList();
        for (int i = 0; i < inverted.Length; i++)
            if (inverted[i])
                lines.Add(i.ToString());
        return lines;
    }
}
