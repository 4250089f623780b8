/*
 * Holds one IRC4 configuration: the input card description (MPS), the output relay settings
 * (VM600), the operator and symbol lists and a bit map of inverted inputs. The two fill methods
 * for MPSSymbol build the same fixed tail of names. FillMPSDictionnary takes its input names from
 * the existing buses. FillMPSDicoWithDefaultSymbols uses OC_n and RAW_n names and also rebuilds
 * both buses to match them. FillInversionMAP reads MPS.OCBus and MPS.RawBus, so those must be set
 * before it is called.
 */
namespace IRC4.Structures
{
	using System;
    using System.Collections;

	/// <summary>
	/// IRC4 configuration structure userbase
	/// </summary>
	[Serializable]
	public struct IRC_Config
	{
		/// <summary>INMPS microprocessor structure base</summary>
		public MPS_Struct MPS ; 
		/// <summary>OUTMPS 64 relay structure base</summary>
		public VM_Config  VM600 ;
		/// <summary>Logic operator availables</summary>
		public ArrayList LogicOperator ;
		public ArrayList MPSSymbol ;
		/// <summary>Inside inversion MAP</summary>
		public InvMAP InversionMAP ;
		public void FillMPSDictionnary()
		{
			try
			{
				// If either bus is null, MPSSymbol is left as it was. Any exception is swallowed,
				// which can leave the list partly filled.
				if ( (MPS.OCBus != null ) && ( MPS.RawBus != null))
				{
					if (MPSSymbol != null)
						MPSSymbol.Clear() ;
					else
						MPSSymbol = new ArrayList() ;
					// Symbols are added in a fixed order: OC bus names, then raw bus names, then
					// DSI1 to DSI4, DB, AR, the RLYnA/RLYnERR pairs for relays 1 to 8, and IRCOK.
					foreach (InputLine il in MPS.OCBus)
					{
						MPSSymbol.Add ( il.SymbolicName ) ;
					}
					foreach (InputLine il in MPS.RawBus)
					{
						MPSSymbol.Add ( il.SymbolicName ) ;
					}
					for ( int i = 1 ; i < 5 ; i ++)
						MPSSymbol.Add ("DSI" + i.ToString()) ;
					MPSSymbol.Add ("DB") ;
					MPSSymbol.Add ("AR") ;
					MPSSymbol.Add ("RLY1A") ;
					MPSSymbol.Add("RLY1ERR");
					MPSSymbol.Add("RLY2A") ;
					MPSSymbol.Add("RLY2ERR");
					MPSSymbol.Add("RLY3A") ;
					MPSSymbol.Add("RLY3ERR");
					MPSSymbol.Add("RLY4A") ;
					MPSSymbol.Add("RLY4ERR");
					MPSSymbol.Add("RLY5A") ;
					MPSSymbol.Add("RLY5ERR");
					MPSSymbol.Add("RLY6A") ;
					MPSSymbol.Add("RLY6ERR");
					MPSSymbol.Add("RLY7A") ;
					MPSSymbol.Add("RLY7ERR");
					MPSSymbol.Add("RLY8A") ;
					MPSSymbol.Add("RLY8ERR");
					MPSSymbol.Add("IRCOK") ;
				}
			}
			catch {}
		}
		/// <summary>
		/// this method fill the MPSSymbol Arraylist with a typical default symbol list
		/// </summary>
		public void FillMPSDicoWithDefaultSymbols()
		{
			try
			{
				if (MPSSymbol != null)
					MPSSymbol.Clear() ;
				else
					MPSSymbol = new ArrayList() ;
				// With 16 OC and 64 raw lines, index 0 is OC_0, index 16 is RAW_0 and index 80 is
				// DSI1.
				for (int i = 0 ; i < 16 ; i ++)
				{
					MPSSymbol.Add ( "OC_" + i.ToString() ) ;
				}
				for (int i = 0 ; i < 64 ; i ++)
				{
					MPSSymbol.Add ("RAW_" + i.ToString() ) ;
				}
				for ( int i = 1 ; i < 5 ; i ++)
					MPSSymbol.Add ("DSI" + i.ToString()) ;
				MPSSymbol.Add ("DB") ;
				MPSSymbol.Add ("AR") ;
				MPSSymbol.Add ("RLY1A") ;
				MPSSymbol.Add("RLY1ERR");
				MPSSymbol.Add("RLY2A") ;
				MPSSymbol.Add("RLY2ERR");
				MPSSymbol.Add("RLY3A") ;
				MPSSymbol.Add("RLY3ERR");
				MPSSymbol.Add("RLY4A") ;
				MPSSymbol.Add("RLY4ERR");
				MPSSymbol.Add("RLY5A") ;
				MPSSymbol.Add("RLY5ERR");
				MPSSymbol.Add("RLY6A") ;
				MPSSymbol.Add("RLY6ERR");
				MPSSymbol.Add("RLY7A") ;
				MPSSymbol.Add("RLY7ERR");
				MPSSymbol.Add("RLY8A") ;
				MPSSymbol.Add("RLY8ERR");
				MPSSymbol.Add("IRCOK") ;
			
				MPS.FileName = "IRC4 Configurator Default Symbols" ;
				// InputLine is a struct, so array elements are changed in place. NormalState stays
				// 0 on every default line, so a later FillInversionMAP sets no bits.
				MPS.OCBus = new InputLine[16] ;
				for (int i = 0 ; i < 16 ; i ++)
				{
					MPS.OCBus[i].InputBus = InputType.OC_BUS ;
					MPS.OCBus[i].LineNumber = (byte) i ;
					MPS.OCBus[i].SymbolicName = "OC_" + i.ToString() ;
				}
				MPS.RawBus = new InputLine[64] ;
				for (int i = 0 ; i < 64 ; i ++)
				{
					MPS.RawBus[i].InputBus = InputType.RAW_BUS ;
					MPS.RawBus[i].LineNumber = (byte) i ;
					MPS.RawBus[i].SymbolicName = "RAW_" + i.ToString() ;
				}
			}
			catch {}
		}
		public void FillHeaderWithDefault()
		{
			// The array has lower bounds of 1, so the valid indexes run from (1,1) to (1,6), one
			// row of six column titles.
			VM600.HeaderExcel  = Array.CreateInstance(typeof(System.String), new int[2] { 1, 6 }, new int[2] { 1, 1 }) ; 
			VM600.HeaderExcel.SetValue("Rel. No.", 1, 1) ; 
			VM600.HeaderExcel.SetValue("Output Tag No.", 1, 2) ; 
			VM600.HeaderExcel.SetValue("LATCH", 1, 3) ; 
			VM600.HeaderExcel.SetValue("CONF TIME", 1, 4) ; 
			VM600.HeaderExcel.SetValue("NE/NDE", 1, 5) ; 
			VM600.HeaderExcel.SetValue("SIGNALs LOGIC", 1, 6) ; 
		}
		/// <summary>
		///  Fill the inversion structure : this avoid you to invert bit in IRC_Engine
		///  and save a lot of time
		/// </summary>
		public bool FillInversionMAP()
		{
			try
			{
				// inversion begin !
				InversionMAP.OCBus = 0x0000 ;
				InversionMAP.RawBus = 0x00000000 ;
				// Writing the table
				for (int bits = 0; bits < MPS.OCBus.Length ; bits ++)
				{
					ushort val = (ushort) (1 << bits) ;
					if (MPS.OCBus[bits].NormalState != 0)
						InversionMAP.OCBus = (ushort) (InversionMAP.OCBus | val) ;
				}
				for (int bits =0 ; bits < MPS.RawBus.Length ; bits ++)
				{
					ulong val = (ulong) 0x00000001 << bits ;
					if (MPS.RawBus[bits].NormalState != 0)
						InversionMAP.RawBus = InversionMAP.RawBus | val ;
				}
				return true ;
			}
			catch
			{
				// A null OCBus or RawBus throws on Length and ends up here. The map may then be
				// left partly written.
				return false ;
			}
		}
	}
}
