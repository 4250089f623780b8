/*
 * Reads an MPS rack file through MPSExtract into the MPS part of a configuration and shows that
 * part in a TreeView. It can also fill the MPS part from the symbol list for tests.
 * ExtractRackData builds the OC bus and raw bus line arrays from the extractor's symbol lists and
 * inverted-state maps, and reports the outcome as a numeric code.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel; 
using JH.CommBase;
using IRC4.Structures;

namespace IRC4.FileManager
{
	public class MPSFileManager
	{
		
		#region Attributs

		/// <summary>
		/// Configuration whose MPS part the methods read and write. Only the two-argument
		/// MPSStructToTreeView assigns it, so ExtractRackData, the one-argument overload and
		/// GetMPSConfigStruct use whatever that overload last stored.
		/// </summary>
		private IRC_Config pConfigIRC;
		private MPSExtract MpsExtractor=new MPSExtract();

		#endregion

		#region Constructeur
		 
		//Constructeur par defaut

		#endregion
		
		#region Methodes

		/// <summary>
		/// Permet l'extraction du fichier MPS
		/// </summary>
		/// <param name="path"></param>
		public int ExtractRackData(string path,int  IRC4SlotNumber)
		{
			// Return codes: 0 means both buses were read with OC defined. 1 means the rack file
			// read returned nonzero. 2 means OC is defined but has no symbols for this slot, or
			// some exception was thrown. 3 means there is no OC definition, so 16 default OC lines
			// are used. 4 means the raw bus has no symbols.
			try
			{
				//Lecture du fichier RCK
				if(MpsExtractor.ReadRackFile(path)==0)
				{
					int MyMPSIndex;

					//Création de la structure d'entrées MPS
					/********** OC Bus *********/
					ArrayList IRCInput=new ArrayList();
					ArrayList IRCInputNormalStateMap=new ArrayList();
					
					IRCInput=MpsExtractor.GetOCBusSymbol(IRC4SlotNumber);
					IRCInputNormalStateMap=MpsExtractor.GetOCBusInvertedMAP();

					bool OcIsDefined=MpsExtractor.OcDefined;

					// Only a defined but empty OC bus is an error here; an undefined one continues
					// and is replaced by defaults at the end.
					if(OcIsDefined&&IRCInput.Count==0)
					{
						return 2;
					}

					this.pConfigIRC.MPS.OCBus=new InputLine[IRCInput.Count];

					for(MyMPSIndex=0;MyMPSIndex<IRCInput.Count;MyMPSIndex++)
					{
						// The inverted map holds indices as strings, so if it contains "3", the
						// entry at index 3 gets normal state 1 and unlisted entries get 0.
						if(IRCInputNormalStateMap.Contains(MyMPSIndex.ToString()))
						{
							pConfigIRC.MPS.OCBus[MyMPSIndex].NormalState=1;
						}
						else
						{
							pConfigIRC.MPS.OCBus[MyMPSIndex].NormalState=0;
						}

						pConfigIRC.MPS.OCBus[MyMPSIndex].InputBus=InputType.OC_BUS;
						//ATTENTION A LA POSITION de la ligne de config 
						pConfigIRC.MPS.OCBus[MyMPSIndex].LineNumber=(byte)(MyMPSIndex+1);
						pConfigIRC.MPS.OCBus[MyMPSIndex].SymbolicName=(string)IRCInput[MyMPSIndex];
					}

					/********** Raw Bus *********/
					IRCInput=new ArrayList();
					IRCInputNormalStateMap=new ArrayList();
					
					IRCInput=MpsExtractor.GetRawBusSymbol();
					IRCInputNormalStateMap=MpsExtractor.GetRawBusInvertedMAP();

					if(IRCInput.Count==0)
					{
						return 4;
					}

					this.pConfigIRC.MPS.RawBus=new InputLine[IRCInput.Count];

					for(MyMPSIndex=0;MyMPSIndex<IRCInput.Count;MyMPSIndex++)
					{
						if(IRCInputNormalStateMap.Contains(MyMPSIndex.ToString()))
						{
							pConfigIRC.MPS.RawBus[MyMPSIndex].NormalState=1;
						}
						else
						{
							pConfigIRC.MPS.RawBus[MyMPSIndex].NormalState=0;
						}

						pConfigIRC.MPS.RawBus[MyMPSIndex].InputBus=InputType.RAW_BUS;
						pConfigIRC.MPS.RawBus[MyMPSIndex].LineNumber=(byte)MyMPSIndex;
						pConfigIRC.MPS.RawBus[MyMPSIndex].SymbolicName=(string)IRCInput[MyMPSIndex];
					}

					pConfigIRC.MPS.FileName=path;

					// The raw bus is already filled here, so code 3 differs from code 0 only in
					// the default OC bus.
					if(OcIsDefined)
						return 0;

					else
					{
						pConfigIRC.MPS.OCBus=new InputLine[16];
						pConfigIRC.MPS.FillOCBusWithDefault();
						return 3;
					}
				}
				return 1;
			}
			catch
			{
				return 2;
			}
		}
	
		/// <summary>
		/// Permet l'envoi de la structure MPS vers un treeview
		/// </summary>
		/// <param name="TView"></param>
		public void MPSStructToTreeView(TreeView TView)
		{
			// Root nodes are added in a fixed order, so indices 0, 1 and 2 address file
			// attributes, OC bus and raw bus. Bus line i becomes child i of its bus node, with two
			// detail nodes.
			TView.Nodes.Clear();
			TView.Nodes.Add("File Attributes");
			TView.Nodes[0].Nodes.Add("File Name : "+pConfigIRC.MPS.FileName);

			TView.Nodes.Add("OC Bus");
			
			InputLine MyMpsLine;

			
			for(int i=0;i<pConfigIRC.MPS.OCBus.Length;i++)
			{
				MyMpsLine=pConfigIRC.MPS.OCBus[i];
				TView.Nodes[1].Nodes.Add("Line "+MyMpsLine.LineNumber.ToString());
				TView.Nodes[1].Nodes[i].Nodes.Add("Symbol Name : "+ MyMpsLine.SymbolicName);
				TView.Nodes[1].Nodes[i].Nodes.Add("Normal State : "+ MyMpsLine.NormalState.ToString());
			}
	
			TView.Nodes.Add("RAW Bus");

			for(int i=0;i<pConfigIRC.MPS.RawBus.Length;i++)
			{
				MyMpsLine=pConfigIRC.MPS.RawBus[i];
				TView.Nodes[2].Nodes.Add("Line "+MyMpsLine.LineNumber.ToString());
				TView.Nodes[2].Nodes[i].Nodes.Add("Symbol Name : "+ MyMpsLine.SymbolicName);
				TView.Nodes[2].Nodes[i].Nodes.Add("Normal State : "+ MyMpsLine.NormalState.ToString());
			}
		}

		/// <summary>
		/// Surcharge
		/// </summary>
		/// <param name="ConfigIRC"></param>
		/// <param name="TView"></param>
		public void MPSStructToTreeView(IRC_Config ConfigIRC,TreeView TView)
		{
			this.pConfigIRC=ConfigIRC;
			this.MPSStructToTreeView(TView);
		}

		/// <summary>
		/// Methode qui rempli une structure necessaire aux tests
		/// </summary>
		/// <param name="ConfigIRC"></param>
		public void FillStructTRICK(ref IRC_Config ConfigIRC)
		{
			// Both buses get one line per symbol, with the same name and a zero-based line number
			// at each index, unlike the one-based OC numbering above. NormalState and InputBus are
			// not set here.
			ConfigIRC.MPS.RawBus=new InputLine[ConfigIRC.MPSSymbol.Count];
			ConfigIRC.MPS.OCBus=new InputLine[ConfigIRC.MPSSymbol.Count];

			ConfigIRC.MPS.FileName="Test.rck";

			for(int i=0;i<ConfigIRC.MPSSymbol.Count;i++)
			{
				ConfigIRC.MPS.OCBus[i].LineNumber=(byte)i;
				ConfigIRC.MPS.OCBus[i].SymbolicName=(string)ConfigIRC.MPSSymbol[i];
				ConfigIRC.MPS.RawBus[i].LineNumber=(byte)i;
				ConfigIRC.MPS.RawBus[i].SymbolicName=(string)ConfigIRC.MPSSymbol[i];
			}
		
		}

		#endregion

		#region Propriétés

		/// <summary>
		/// Permet la récuperation de la structure mémorisant les informations bus MPS
		/// </summary>
		public MPS_Struct GetMPSConfigStruct
		{
			get
			{
				return pConfigIRC.MPS;
			}
		}

		#endregion
		
	}
}
