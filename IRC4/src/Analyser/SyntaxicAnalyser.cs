using System;
using System.Collections;
using System.Windows.Forms;
using IRC4.Structures;

namespace IRC4.Analyser
{
	/// <summary>
	/// Cette classe réalise l'analyse syntaxique des expressions
	/// logiques des relais
	/// </summary>
	public class SyntaxicAnalyser
	{
		#region Evénements

		//pour le delegate..

		public event MessageIHMManager MessageIHMEvent
		{
			add{m_MessageIHMEvent+=value;}
			remove{m_MessageIHMEvent-=value;}
		}
		public delegate void DlgMessageIHMAnalyser(string Message,bool Error,byte SlotNumber,byte RelayNumber);
		public event DlgMessageIHMAnalyser MessageToRelay
		{
			add{m_MessageToRelay+=value;}
			remove{m_MessageToRelay-=value;}
		}

		#endregion

		#region Attributs

		private IRC_Config[] pConfigIRC;
		private MessageIHMManager m_MessageIHMEvent; //Instanciation du delegate
		private DlgMessageIHMAnalyser m_MessageToRelay;

		private byte SlotInUse=0;
		private byte RlyNumberInUse=0;

		#endregion

		#region Methodes

		#region Constructeur

		/// <summary>
		/// Constructeur de la classe
		/// On récupère la config du système
		/// </summary>
		/// <param name="ConfigIRC"></param>
		public SyntaxicAnalyser(IRC_Config[] ConfigIRC)
		{
			this.pConfigIRC=ConfigIRC;
			for(int MyIndex=0;MyIndex<pConfigIRC.Length;MyIndex++)
			{
				//On rajoute les opérateurs logiques disponibles 
				pConfigIRC[MyIndex].LogicOperator=new ArrayList();
				pConfigIRC[MyIndex].LogicOperator.Add("AND"); //0
				pConfigIRC[MyIndex].LogicOperator.Add("OR"); //1
				pConfigIRC[MyIndex].LogicOperator.Add("NOT"); //2
				pConfigIRC[MyIndex].LogicOperator.Add("VOTE"); //3

				//On construit le dictionnaire des symboles du bus MPS si ce n'est deja fait
				if(pConfigIRC[MyIndex].MPSSymbol==null)pConfigIRC[MyIndex].FillMPSDictionnary();
			}
			
		}
		
		#endregion

		/// <summary>
		/// Réalise l'analyse syntaxique des relais de chaque module,
		/// Controle l'utilisation des symboles lies aux relais et le nombre de sous
		/// expression par equation
		/// </summary>
		/// <returns></returns>
		public bool Analyse()
		{
			bool ErrorOccured=false;
			bool AnySlotError=false;

			for(int i=0;i<pConfigIRC.Length;i++)pConfigIRC[i].VM600.StatusOK=false;

			this.SlotInUse=0;

			while(SlotInUse<pConfigIRC.Length)
			{
				ErrorOccured=false;
			
				//On envoi le message à traiter à la boite de dialogue et on lui réponds "Non Fin"
				MessageIHM("Checking Logical Equation In Progress...",false);
				
				//Initialisation 
				this.RlyNumberInUse=0;

				while(RlyNumberInUse<pConfigIRC[SlotInUse].VM600.RelayConfig.GetLength(0))
				{
				#region Analyse des relais

					if(!CheckRelayConfiguration(pConfigIRC[SlotInUse].VM600.RelayConfig[RlyNumberInUse],RlyNumberInUse))
					{
						MessageIHM("Incorrect Syntax Relay "+pConfigIRC[SlotInUse].VM600.RelayConfig[RlyNumberInUse].RelayNumber.ToString()+" Tag : "+pConfigIRC[SlotInUse].VM600.RelayConfig[RlyNumberInUse].OutputTag,true);
						pConfigIRC[SlotInUse].VM600.RelayConfig[RlyNumberInUse].RelayConfigurationNOK=true;
						ErrorOccured=true;
					}

					RlyNumberInUse++;

				#endregion
				}

				pConfigIRC[SlotInUse].VM600.StatusOK=!ErrorOccured;
				AnySlotError|=ErrorOccured;
				SlotInUse++;
			}

			return !AnySlotError;

		}

		/// <summary>
		/// Cette méthode extrait dans des structures indépendantes les
		/// équations logiques qui seront traitées une par une 
		/// </summary>
		private ArrayList ExtractLogic(string Equation)
		{
			ArrayList MyBuffer=new ArrayList();
			Stack MyStack=new Stack();
			try
			{	
				//On s'assure que la chaine d'expression logique commence pas un parenthese ouvrante
				//et se termine par une parenthese fermante
				Equation=Equation.Trim();
				if(!(Equation.StartsWith("(")&Equation.EndsWith(")")))
				{
					MessageIHM("Logical Expression must start with \"(\" and end with \")\" ",true);
					throw(new Exception());
				}

				//Traitement Parenthèses de l'equation en entree
				//On lit les informations d'expression logique à lire
				for(int i=0;i<Equation.Length;i++)
				{
					if(Equation[i]=='(')
					{
						LogicEq sbEq=new LogicEq();
						sbEq.Start=i;
						MyStack.Push(sbEq);
					}
					if(Equation[i]==')')
					{
						LogicEq sbEq=new LogicEq();
						//on recupere le LogicEq avec juste la position de la parenthese Ouvrante
						sbEq=(LogicEq)(MyStack.Pop());

						//on insere la parenthese fermante
						sbEq.End=i;

						//on insere dans notre buffer le LogicEq
						MyBuffer.Add(sbEq);
					}
				}
				//On verifie le nombre de parentheses
				if(MyStack.Count!=0)
				{
					MessageIHM("Parenthesis Missing.",true);
					throw(new Exception());
				}


				//Correction nombre de caractere entre parentheses
				for(int i=0;i<MyBuffer.Count;i++)
				{
					LogicEq linkedEq=new LogicEq();
					linkedEq=(LogicEq)(MyBuffer[i]);
					linkedEq.Equation=Equation.Substring(linkedEq.Start+1,linkedEq.End-(linkedEq.Start+1));
					linkedEq.Start=linkedEq.Start+1;
					linkedEq.End=linkedEq.End-1;
					MyBuffer.RemoveAt(i);
					MyBuffer.Insert(i,linkedEq);
				}

				//Traitement des sub equations.
				for(int i=0;i<MyBuffer.Count;i++)
				{
					LogicEq EqLevel0=new LogicEq();
					LogicEq EqLevel1=new LogicEq();
					EqLevel0=(LogicEq)(MyBuffer[i]);

					//On va èa chaque equation de MyBuffer => pour chercher les
					//subequations au niveau Level 1(,Level1(Level2),Level 1) 
					for(int j=0;j<MyBuffer.Count;j++)
					{
						if(j!=i)
						{
							EqLevel1=(LogicEq)MyBuffer[j];
							if(EqLevel1.Start>EqLevel0.Start&EqLevel1.End<EqLevel0.End)
							{
								if(EqLevel0.SubEquations==null)EqLevel0.SubEquations=new ArrayList();
								EqLevel1.Start=EqLevel1.Start-EqLevel0.Start;
								EqLevel1.End=EqLevel1.End-EqLevel0.Start;
								EqLevel0.SubEquations.Add(EqLevel1);
								MyBuffer.RemoveAt(j);
								j--;i--;
							}
						}
					}
					MyBuffer.RemoveAt(i);
					MyBuffer.Insert(i,EqLevel0);
				}

				Parser(ref MyBuffer,Equation,false,true);

				return MyBuffer;

			}
			catch
			{
				MyBuffer=null;
				return MyBuffer;
			}
		}

		/// <summary>
		/// Parsage de chaque subequation.
		/// cette méthode appelle aussi AnalyseEquation pour chaque subequations
		/// </summary>
		/// <param name="MyBuffer"></param>
		private void Parser(ref ArrayList MyBuffer,string Equation,bool EquationInVote,bool RootLevel)
		{
			
			
			for(int i=0;i<MyBuffer.Count;i++)
			{
				LogicEq MyEq=new LogicEq();
				MyEq=(LogicEq)MyBuffer[i];
				
				/***************** Inclusion Operateurs VOTE , AND,OR,NOT ************/
				//Cas particulier de la premiere equation
				if(i==0&MyEq.Start!=0&!EquationInVote)
				{
					string Operator=Equation.Substring(0,MyEq.Start-1).Trim();

					//Seul l'operateur NOT peut etre en debut d'equation
					switch(Operator)
					{
						case "NOT":
							MyEq.OperatorBeforeEq=Operator;
							break;
						case "VOTE": //L'operateur VOTE est donc au tout debut de l'equation
							MyEq.IsVote=true;
							string[] TabEq=MyEq.Equation.Split(',');
							for(int MailBox=0;MailBox<TabEq.Length;MailBox++)
							{
								//On skippe le premier argument de l'equation
								if(MailBox!=0)
								{
									string EqWithoutSpace=TabEq[MailBox].Trim();
									//Les equations doivent etre entre parentheses sinon erreur
									if(!(EqWithoutSpace.StartsWith("(")&EqWithoutSpace.EndsWith(")")))
									{
										MessageIHM("Parenthesis missing in VOTE subequations",true);
										throw(new Exception());
									}
								}
							}

							MyEq.MinTrueVote=Convert.ToByte(TabEq[0]);
							if(MyEq.SubEquations==null||TabEq.Length-1!=MyEq.SubEquations.Count|MyEq.MinTrueVote>MyEq.SubEquations.Count|MyEq.MinTrueVote==0)
							{
								MessageIHM("Number of Equations doesn't match in VOTE",true);
								throw(new Exception());
							}
							break;
						case "": //Il n'y a aucun operateur en debut d'equation on verifie qu'il n'y a pas d'operateur svp
							string[]MyTab=MyEq.Equation.Split(' ');
							RemoveEmptyString(ref MyTab);
							//Si pas de symble MPS en premier et si on ne commence pas par un N,V ou une P on lance la derniere exception
							if(!pConfigIRC[SlotInUse].MPSSymbol.Contains(MyTab[0])&MyTab[0]!="NOT"&MyTab[0]!="VOTE"&MyTab[0]!="(")
							{
								MessageIHM("Invalid Operator at the beginning : "+Equation,true);
								throw(new Exception());
							}
							break;
						default:
							//On regarde la fin de operator qui est peut etre un operateur
							Operator=ExtractOperatorAtEnd(Operator);
							if(Operator!="")
							{
								MyEq.OperatorBeforeEq=Operator;
							}
							else
							{
								MessageIHM("Invalid Operator at the beginning : "+Equation,true);
								throw(new Exception());
							}
							break;
							
					}
				}

					//Cas equations suivantes : on recherche l'operateur dans la sousequation
				else if(i!=0&!EquationInVote)
				{
					LogicEq EqOp=new LogicEq();
					EqOp=(LogicEq)MyBuffer[i-1];
					string Operator=Equation.Substring(EqOp.End+2,(MyEq.Start-2)-(EqOp.End+2)+1).Trim();
					
					Operator=ExtractOperatorAtEnd(Operator);
					if(Operator=="")
					{
						MessageIHM("Invalid Operator : "+Operator+" in : "+MyEq.Equation,true);
						throw(new Exception());
					}
					MyEq.OperatorBeforeEq=Operator;
				}
				
					//Cas ou l'on est dans un VOTE
				else if(EquationInVote&i!=0)
				{
					LogicEq EqOp=new LogicEq();
					EqOp=(LogicEq)MyBuffer[i-1];
					string Operator=Equation.Substring(EqOp.End+2,(MyEq.Start-2)-(EqOp.End+2)+1).Trim();
					string[] TabStr=Operator.Split(' ');
					RemoveEmptyString(ref TabStr);
					if(TabStr[0]!=",")
					{
						MessageIHM("Separator \",\" Missing In VOTE Equation",true);
						throw(new Exception());
					}
				}
				
				/**** Fin Inclusion operateur NOT , AND , OR , VOTE */

				/***************** Parsag : Vérification des Subequation **********/
				//On parse les sous equations si elle existe
				//On appelle le parseur pour verifier chaque sous equations

				if(MyEq.SubEquations!=null)
				{
					ArrayList MyBuffer2=MyEq.SubEquations;
					//On Reboucle le programme pour verifier chaque subequations
					Parser(ref MyBuffer2,MyEq.Equation,MyEq.IsVote,false);
					MyEq.SubEquations=MyBuffer2;
				}
				/***************** Fin - Parsage Vérification des Subequation */

				/******************On verifie si l'équation est syntaxiquement juste ******/
				if(AnalyseEquation(MyEq))
				{
					MyEq.SyntaxOK=true;
				}
				else
				{
					MyEq.SyntaxOK=false;
					MessageIHM("Incorrect Syntax : "+MyEq.Equation,true);
					throw(new Exception());
				}

				MyBuffer.RemoveAt(i);
				MyBuffer.Insert(i,MyEq);
				
			}
		}

		/// <summary>
		/// Verifie si la fin de chaine est un operateur ou une parenthese
		/// </summary>
		/// <param name="Equation"></param>
		/// <returns></returns>
		private string ExtractOperatorAtEnd(string Equation)
		{
			string[] TabStr=Equation.Split(' ');
			RemoveEmptyString(ref TabStr);

			//Test s'il y a un seul operateur
			if(TabStr.Length==1)
			{
				if(pConfigIRC[SlotInUse].LogicOperator.Contains(TabStr[0]))
				{
					return TabStr[0];
				}
			}

				//Sinon test s'il y a un symbole à la fin

			else if(TabStr.Length>1&&!pConfigIRC[SlotInUse].MPSSymbol.Contains(TabStr[TabStr.Length-1])&pConfigIRC[SlotInUse].LogicOperator.Contains(TabStr[TabStr.Length-1]))
			{
				if(pConfigIRC[SlotInUse].LogicOperator.Contains(TabStr[TabStr.Length-2])&TabStr[TabStr.Length-2]!="NOT")
				{
					return TabStr[TabStr.Length-2]+" "+TabStr[TabStr.Length-1];
				}
				else
				{
					return TabStr[TabStr.Length-1];
				}
			}

			return "";

		}

		/// <summary>
		/// Determine si l'equation des facon "Symbole OP Symbole" ou "NOT Symbole" ou "Symbole".
		/// Si une subequation appeler comme : ((state1),AND,(state2)) c'est parfait aussi..
		/// Note : On ne controle pas le nombre de parentheses ici. On connait déja leur nbre
		/// </summary>
		/// <param name="Eq"></param>
		/// <returns></returns>
		private bool AnalyseEquation(LogicEq Eq)
		{
			bool FindAnythingWrong=true;
			ArrayList MyBuff=new ArrayList();

			//On remplace les chaine suivant les emplacements
			//des subequations par la chaine "(@@@@)"
			//Les ssequations sont de toute façon analysees séparémment
			//(par position, de la derniere a la premiere, pour ne toucher qu'elles)
			if(Eq.SubEquations!=null)
			{
				for(int j=Eq.SubEquations.Count-1;j>=0;j--)
				{
					LogicEq SsEq=(LogicEq)Eq.SubEquations[j];
					Eq.Equation=Eq.Equation.Remove(SsEq.Start,SsEq.End-SsEq.Start+1).Insert(SsEq.Start,CONSTS.SubstEquation);
				}
			}

			//Ne pas analyser les VOTE (errone)
			if(Eq.IsVote)return true;

			string[] TabStr=Eq.Equation.Split(' ');
			RemoveEmptyString(ref TabStr);
			if(TabStr.Length==1)
			{
				if(!(pConfigIRC[SlotInUse].MPSSymbol.Contains(TabStr[0])|TabStr[0]=="("+CONSTS.SubstEquation+")"))
				{
					MessageIHM("Symbol Unknown : "+TabStr[0],true);
					return false;
				}
			}
				//On separe si il y a des operateurs en double
			else if(TabStr.Length==2)
			{
				if(pConfigIRC[SlotInUse].MPSSymbol.Contains(TabStr[0])&!pConfigIRC[SlotInUse].LogicOperator.Contains(TabStr[1]))
				{
					MessageIHM("Operator Missing : "+TabStr[1],true);
					return false;
				}
				if(TabStr[0]=="NOT"&!(pConfigIRC[SlotInUse].MPSSymbol.Contains(TabStr[1])==FindAnythingWrong)&TabStr[1]!="("+CONSTS.SubstEquation+")")
				{
					MessageIHM("Unknown Symbol : "+TabStr[1],true);
					return false;
				}
				if(TabStr[0]!="NOT"&!pConfigIRC[SlotInUse].MPSSymbol.Contains(TabStr[0])&TabStr[0]!="VOTE")
				{
					MessageIHM("Incorrect Syntax (\"NOT\" Missing): "+Eq.Equation,true);
					return false;
				}
					
			}
				//On separe si il y a des operateurs en double
			else if(TabStr.Length>2)
			{
				for(int i=0;i<TabStr.Length;i++)
				{
					if(i==0)
					{
						if(!(pConfigIRC[SlotInUse].MPSSymbol.Contains(TabStr[i])==FindAnythingWrong)&TabStr[i]!="NOT"&TabStr[i]!="VOTE"&TabStr[i]!="("+CONSTS.SubstEquation+")")
						{
							MessageIHM("Incorrect Syntax (\"NOT, VOTE or Symbol Missing\") : "+Eq.Equation,true);
							return false;
						}
					}
					else
					{
						if(pConfigIRC[SlotInUse].MPSSymbol.Contains(TabStr[i])&!pConfigIRC[SlotInUse].LogicOperator.Contains(TabStr[i-1]))
						{
							MessageIHM("Incorrect Syntax (\"Operator Missing Before\") : "+Eq.Equation,true);
							return false;
						}
						if(TabStr[i]=="NOT"&pConfigIRC[SlotInUse].LogicOperator.Contains(TabStr[i-1])&TabStr[i-1]=="NOT")
						{
							MessageIHM("Incorrect Syntax (\"Operator Missing Before\") : "+Eq.Equation,true);
							return false;
						}
						if(TabStr[i]!="NOT"&pConfigIRC[SlotInUse].LogicOperator.Contains(TabStr[i])&!(pConfigIRC[SlotInUse].MPSSymbol.Contains(TabStr[i-1])==FindAnythingWrong)&TabStr[i-1]!="("+CONSTS.SubstEquation+")")
						{
							MessageIHM("Incorrect Syntax (\"Symbol Missing Before\") : "+Eq.Equation,true);
							return false;
						}
						if(TabStr[i]=="("+CONSTS.SubstEquation+")"&!pConfigIRC[SlotInUse].LogicOperator.Contains(TabStr[i-1]))
						{
							MessageIHM("Incorrect Syntax (\"Operator Missing Before SubEquation\") : "+Eq.Equation,true);
							return false;
						}
					}

				}
			}
			else
			{
				MessageIHM("Incorrect Syntax : "+Eq.Equation,true);
				return false;
			}
			//Une equation ne peut pas finir par un operateur
			if(pConfigIRC[SlotInUse].LogicOperator.Contains(TabStr[TabStr.Length-1]))
			{
				MessageIHM("Incorrect Syntax (\"Symbol Missing After\") : "+Eq.Equation,true);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Méthode qui vérifie la configuration des relais (au niveau syntaxe)
		/// </summary>
		/// <param name="Relais"></param>
		private bool CheckRelayConfiguration(RelayConfiguration Relais,int RelayIndice)
		{
			try
			{
			
				//On enleve les commentaires
				if(Relais.LogicExpression!=null)RemoveComments(ref Relais.LogicExpression);

				this.MessageIHM("Checking "+Relais.OutputTag+" Equation...",false);

				//Extraction des Symboles MPS utilises
				if(!Relais.NotUsed&!Relais.IsLinked)
				{
				
					string[] TabSymbol=Relais.LogicExpression.Split('(',')',' ',',');
				
					pConfigIRC[this.SlotInUse].VM600.RelayConfig[RelayIndice].UsedSymbols=new ArrayList();

					//On extrait les symboles de l'equation logique	
					foreach(string SymbolName in TabSymbol)
					{
						if(SymbolName!=null&SymbolName!=""&SymbolName.Length>1)
						{
							//On verifie qu'il ne s'agit pas d'un operateur...
							if(!pConfigIRC[this.SlotInUse].LogicOperator.Contains(SymbolName))
							{
								//On n'ajoute le symbole que s'il n'est pas deja dans la liste
								if(pConfigIRC[this.SlotInUse].VM600.RelayConfig[RelayIndice].UsedSymbols.IndexOf(SymbolName)==-1)
								{
									pConfigIRC[this.SlotInUse].VM600.RelayConfig[RelayIndice].UsedSymbols.Add(SymbolName);
								}
							}
						}
					}

					//On on regarde si les symboles des equations existent bien
					bool PresenceMPSSymbol=true;
					foreach(string Symbol in pConfigIRC[this.SlotInUse].VM600.RelayConfig[RelayIndice].UsedSymbols)
					{
						if(!pConfigIRC[this.SlotInUse].MPSSymbol.Contains(Symbol))
						{
							this.MessageIHM("Unknown Symbol : "+Symbol,true);
							PresenceMPSSymbol=false;
						}
					}

					if(!PresenceMPSSymbol)return false;

					this.MessageIHM("Start Logical Extraction...",false);

					//On extrait ensuite les equations logiques		
					pConfigIRC[this.SlotInUse].VM600.RelayConfig[RelayIndice].EquationBuffer=ExtractLogic(Relais.LogicExpression);

					if(pConfigIRC[this.SlotInUse].VM600.RelayConfig[RelayIndice].EquationBuffer==null)
					{
						this.MessageIHM("Error Occured During Extracting Equation.",true);
						return false;
					}
					this.MessageIHM("Extraction OK.",false);
				
				}
				else if(Relais.IsLinked)
				{
					this.MessageIHM(Relais.OutputTag+" Is Linked To Relay "+Convert.ToString(Relais.RelayNumber-1),false);
				}
				else if(Relais.NotUsed)
				{
					this.MessageIHM(Relais.OutputTag+" Is Not Used.",false);
				}

				return true;

			}
			catch{return false;}
		}

		/// <summary>
		/// Supprime les entrées ayant une chaine nulle dans le tableau
		/// </summary>
		/// <param name="TabStr"></param>
		private void RemoveEmptyString(ref string[] TabStr)
		{
			ArrayList TempStr=new ArrayList();
			for(int j=0;j<TabStr.Length;j++)
			{
				if(TabStr[j]!=null&TabStr[j]!="")TempStr.Add(TabStr[j]);
			}
			TabStr=new string[TempStr.Count];
			for(int j=0;j<TempStr.Count;j++)
			{	 
				TabStr[j]=(string)TempStr[j];
			}
		}

		/// <summary>
		/// permet d'afficher les messages dans les IHM
		/// </summary>
		/// <param name="Message"></param>
		/// <param name="Error"></param>
		private void MessageIHM(string Message,bool Error)
		{
			//On demande un affichage sur les  la boite de dialogue 
			m_MessageIHMEvent(Message,Error);
			//L'erreur doit etre signalee a l'aide d'un label dans une autre IHM
			if(Error)m_MessageToRelay(Message,true,SlotInUse,RlyNumberInUse);
			//Mise a jour des fenetre
			Application.DoEvents();
		}

		#region Gestion des commentaires

		/// <summary>
		/// Supprime les commentaires formates dans l'equation logique
		/// </summary>
		/// <param name="Expression"></param>
		private void RemoveComments(ref string Expression)
		{
			System.Text.RegularExpressions.Regex MyReg=new System.Text.RegularExpressions.Regex(@"\#.*?\#");
			Expression=MyReg.Replace(Expression,"");
		}

		#endregion

		#endregion

		#region Accesseurs

		/// <summary>
		/// Renvoi la structure de configuration courante ayant subie des modifications
		/// lors des analyses syntaxiques
		/// </summary>
		public IRC_Config[] GetIRCConfig
		{
			get
			{
				return this.pConfigIRC;
			}
		}

		#endregion


	}
}
