/*
 * Opens an Excel workbook read-only in a hidden Excel process, finds the relay worksheet by name
 * and splits it into blocks of 19 rows, one per IRC board, each headed by a slot cell.
 * LoadExcelFile collects the slot numbers and reads the shared header row once. It then passes
 * each block's cell array to AnalyseFormatValeurs, which fills and cross-checks that board's relay
 * rows in pConfigIRC. Progress and errors go out through MessageIHMEvent rather than as
 * exceptions. Excel is quit before LoadExcelFile returns, so results live only in pConfigIRC;
 * StructToListView with a board argument copies one board into pVMConfig and shows it in a
 * ListView.
 */
using System;
using System.Collections;
using IRC4;
using IRC4.Structures;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;

namespace IRC4.FileManager
{
    /// <summary>
    /// Class assure l'interface entre le programme excel et le programme IRC4 
    /// contient toutes fonctionnalités nécessaires pour la récupération des données dans exce et le renvoyé vers l'IRC
    /// </summary>
    public class XCelManager
    {
        /// <summary>
        /// These Excel objects exist only during LoadExcelFile; its finally block quits the
        /// application and clears all three references.
        /// </summary>
        private Excel.ApplicationClass Excel_App;	// Excle Application
        private Excel.Workbook Excel_WorkBook;		// Workbook	
        private Excel.Worksheet Excel_WorkSheet;    // Feuille de calcul

        /// <summary>
        /// Board shown by StructToListView; it is set only by the overload taking an IRC_Config, so
        /// that overload must run before the ListView-only overload or Struct_VMConfig give
        /// meaningful data.
        /// </summary>
        private VM_Config pVMConfig;                // Configuration de la carte de la VM de l'IRC en question
        /// <summary>
        /// One entry per slot found, in sheet order; filled by LoadExcelFile and
        /// AnalyseFormatValeurs and exposed by GetIRC4ConfigArray.
        /// </summary>
        private IRC_Config[] pConfigIRC;            // Tableau de configuration de chaque IRC à partir de la feuille de calcul

        #region | Evènements |

        // Evenement MessageIHMEvent
        public event MessageIHMManager MessageIHMEvent;

        #endregion


        #region | Constructor |

        /// <summary>
        /// Leaves everything unset; LoadExcelFile must be called before GetIRC4ConfigArray returns
        /// any data.
        /// </summary>
        public XCelManager()
        {

        }
        // Constructeur
        public XCelManager(String ExcelFile)
        {
            // No handler can be attached to MessageIHMEvent while the constructor runs, so the
            // messages of this load reach no one, and the bool result is dropped; callers learn
            // the outcome only from GetIRC4ConfigArray.
            LoadExcelFile(ExcelFile);
        }
        #endregion


        #region | Méthodes publiques |


        // Méthode qui charge le fichier EXCEL
        public bool LoadExcelFile(String ExcelFile)
        {

            // Any exception during the load, such as a non-numeric slot number or a COM error,
            // lands in the catch below, which reports its message and returns false.
            try
            {
                MessageIHM("Launching Excel Process.", false);

                // Démarre le processus ecxel
                Excel_App = new Excel.ApplicationClass();

                // Invisible EXCEL
                Excel_App.Visible = false;

                MessageIHM("Loading Excel File.", false);

                // Ouvre le classeur en lecture seule
                Excel_WorkBook = Excel_App.Workbooks.Open(ExcelFile, System.Type.Missing, true, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing);

                if (Excel_WorkBook == null)
                {
                    throw new Exception("Loading Excel File Failed !");
                }

                MessageIHM("Extracting IRC Relays worksheet.", false);

                // On Recupère la feuile de calcul "IRC Relays"
                Excel_WorkSheet = GetWorkSheet(Excel_WorkBook.Sheets, CONSTS.RelayWorkSheet);

                // A missing worksheet is reported and returns false; the finally block still quits
                // Excel.
                if (Excel_WorkSheet == null)
                {
                    MessageIHM("Unable to find the WorkSheet IRC Relays", true);
                    return false;
                }
                // Recherche les numéros des IRC dans Excel
                ArrayList ArlIRCBoardNum = new ArrayList();


                // Each board block is 19 rows tall, so slot cells sit in column 1 at rows 1, 20,
                // 39 and so on, for at most MaxIRCBoard blocks.
                for (int i = 0; i < CONSTS.MaxIRCBoard; i++)
                {

                    try
                    {
                        // An empty cell has a null Value2, so ToString throws and the catch below
                        // decides: after at least one slot it ends the scan, before any slot it
                        // fails the load.
                        String IRCData = ((Excel.Range)Excel_WorkSheet.Cells[1 + i * 19, 1]).Value2.ToString();
                        if (IRCData.StartsWith(CONSTS.IRCSlot_Text))
                        {
                            IRCData = IRCData.Replace(CONSTS.IRCSlot_Text, "");
                            // Slot text must be unique; two blocks with the same slot number fail
                            // the whole load.
                            if (ArlIRCBoardNum.Count == 0 || !ArlIRCBoardNum.Contains(IRCData))
                            {
                                ArlIRCBoardNum.Add(IRCData);

                            }
                            else
                            {
                                MessageIHM("IRC4 Slot Number Duplicated, Slot Number :" + IRCData, true); return false;
                            }
                        }
                        else if (i == 0)
                        {
                            // Only the first block must carry the slot label; a later block whose
                            // cell holds other text is skipped and the scan goes on to the next
                            // block.
                            MessageIHM("Excel Header doesn't equal to Relay configuration IRC SLOT !", true); return false;
                        }
                    }
                    catch
                    {
                        if (ArlIRCBoardNum.Count != 0)
                        {
                            break;
                        }
                        else
                        {
                            MessageIHM("Unable to find Relay configuration IRC SLOT", true);
                            return false;
                        }
                    }

                }


                // The array length equals the number of slots found, and index i matches the i-th
                // labelled block, which the row offsets below rely on.
                pConfigIRC = new IRC_Config[ArlIRCBoardNum.Count];


                // Every board records the workbook path it was read from.
                for (byte i = 0; i < pConfigIRC.Length; i++)
                    pConfigIRC[i].VM600.FileName = ExcelFile;

                for (int i = 0; i < pConfigIRC.Length; i++)
                {
                    // The text left after removing the label must convert to a byte, 0 to 255;
                    // anything else throws into the outer catch.
                    pConfigIRC[i].VM600.SlotNumber = Convert.ToByte(ArlIRCBoardNum[i]);
                }
                // Recherche Headers Excel

                // Recherche les Header ("HEADER SET")
                Excel.Range R = Excel_WorkSheet.get_Range(CONSTS.StartCol + CONSTS.HeaderRow, CONSTS.EndCol + CONSTS.HeaderRow);

                // The header row is read once and the same value is assigned to every board;
                // messages and StructToListView take column titles from it.
                for (int i = 0; i < pConfigIRC.Length; i++)
                    // Recupère les Headers
                    pConfigIRC[i].VM600.HeaderExcel = (System.Array)R.Cells.Value2;

                // Counts boards whose analysis failed; a failing board does not stop later boards
                // from being analysed.
                Byte iErrors = 0;
                // Traite chaque feuille
                for (byte i = 0; i < pConfigIRC.Length; i++)
                {

                    // Board i's data rows are offset by i * 19 from the first board's, the same
                    // block height used for the slot cells.
                    R = Excel_WorkSheet.get_Range(CONSTS.StartCol + (CONSTS.StartRow + i * 19), CONSTS.EndCol + (CONSTS.EndRow * (i + 1) + i));
                    // Value2 of a multi-cell range is a two-dimensional array indexed from 1,
                    // which AnalyseFormatValeurs reads as [row, column].
                    System.Array TableauExcel = (System.Array)R.Cells.Value2;


                    // Vérifie si il y'a un contenu
                    if ((TableauExcel.GetLength(0) >= 1) & (TableauExcel.GetLength(1) >= 1))
                    {


                        MessageIHM("Analysis In Progress...", false);

                        // Analyse le tableau à la recherche d'erreurs
                        if (AnalyseFormatValeurs(TableauExcel, i))
                        {
                            MessageIHM("IRC Relays Configuration Slot " + pConfigIRC[i].VM600.SlotNumber + " OK.", false);
                        }
                        else
                        {
                            MessageIHM("IRC Relays Configuration Slot " + pConfigIRC[i].VM600.SlotNumber + " Error.", true);
                            iErrors++;
                        }


                    }
                }

                // Returns true only if every board passed; per-slot messages have already been
                // sent.
                if (iErrors == 0)
                    return true;
                else
                    return false;
            }
            catch (Exception e)
            {
                // Quits Excel and clears the reference here, so the null check in the finally
                // block skips a second Quit.
                MessageIHM(e.Message, true);
                if (Excel_App != null)
                    Excel_App.Quit();
                Excel_App = null;
                System.GC.Collect();
                return false;
            }
            finally
            {
                // Runs on every return path, success included, so no Excel process or workbook
                // outlives this call; a garbage collection is forced after the references are
                // cleared.
                if (Excel_App != null)
                    Excel_App.Quit();
                Excel_App = null;
                Excel_WorkSheet = null;
                Excel_WorkBook = null;
                System.GC.Collect();
            }

        }

        // Permet d'envoyer les structures vers un listview (Headers et Data)
        public void StructToListView(ListView LstView)
        {
            // One string per header column; indexes 0 to 5 are filled below, so the header must
            // have at least six columns, and the same array is reused for every row.
            string[] ItemList = new string[pVMConfig.HeaderExcel.GetLength(1)];
            LstView.Clear();
            LstView.View = View.Details;
            LstView.Columns.Clear();

            // Liste View Sujet
            for (int i = 0; i < pVMConfig.RelayConfig.GetLength(0); i++)
            {
                ItemList[0] = pVMConfig.RelayConfig[i].RelayNumber.ToString();
                ItemList[1] = pVMConfig.RelayConfig[i].OutputTag;
                ItemList[2] = pVMConfig.RelayConfig[i].Latch.ToString();
                ItemList[3] = pVMConfig.RelayConfig[i].ConfTime.ToString();
                ItemList[4] = pVMConfig.RelayConfig[i].RLY_INV.ToString();
                ItemList[5] = pVMConfig.RelayConfig[i].LogicExpression;

                LstView.Items.Add(new ListViewItem(ItemList));
            }

            //Headers
            for (int i = 0; i < pVMConfig.HeaderExcel.GetLength(1); i++)
            {
                // Header values are indexed from 1, so column i shows header cell (1, i+1);
                // newlines inside header cells are removed so titles stay on one line, and width
                // -2 sizes each column to its header text.
                LstView.Columns.Add(pVMConfig.HeaderExcel.GetValue(1, i + 1).ToString().Replace("\n", ""), -1, HorizontalAlignment.Center);
                LstView.Columns[i].Width = -2;
            }

            LstView.Columns[0].Width = -2;
        }

        // Affiche la structure qui correspond à la carte IRC en question
        public void StructToListView(IRC_Config ConfigIRC, ListView LstView)
        {
            // Keeps the chosen board in pVMConfig, which the ListView-only overload and
            // Struct_VMConfig read.
            pVMConfig = ConfigIRC.VM600;
            StructToListView(LstView);
        }
        #endregion

        #region | Méthodes privées |


        //----------------------------------------
        // Parcours la collection de worksheet
        //----------------------------------------
        private Excel.Worksheet GetWorkSheet(Excel.Sheets CollSheets, string NomFeuille)
        {
            // Sheets is indexed from 1, hence i + 1; names compare ignoring case, the first match
            // wins, and null comes back when nothing matches or the collection is empty.
            int i = 0;
            if (CollSheets.Count != 0)
            {
                for (i = 0; i < CollSheets.Count; i++)
                {
                    Excel.Worksheet W = (Excel.Worksheet)CollSheets[i + 1];
                    if (string.Compare(W.Name, NomFeuille, true) == 0) { return W; }
                }
                return null;
            }
            else
            { return null; }
        }

        // Fonction La plus importante dans la class, elle assure l'analyse de la feuille calcul en cours.
        private bool AnalyseFormatValeurs(System.Array TableauExcel, Byte IdxIRCBoard)
        {
            // One RelayConfiguration per table row, same index; the array is replaced on each
            // call, and a failure partway leaves the remaining rows unfilled.
            pConfigIRC[IdxIRCBoard].VM600.RelayConfig = new RelayConfiguration[TableauExcel.GetLength(0)];

            String TmpVal;
            int LIG;
            int Imp;
            // Parcours le tableu en cours
            for (int i = 0; i < TableauExcel.GetLength(0); i++)
            {

                // Imp is the worksheet row reported in messages: the table row offset plus 19 rows
                // per earlier board, so row i = 2 of board 1 shows as StartRow + 21.
                LIG = CONSTS.StartRow + i;
                Imp = LIG + 19 * IdxIRCBoard;
                // Column 1 (relay output) is required on every row; an empty cell fails the board,
                // and the message names the column by its header title.
                if (TableauExcel.GetValue(i + 1, 1) == null)
                {
                    MessageIHM((String)pConfigIRC[IdxIRCBoard].VM600.HeaderExcel.GetValue(1, 1) + " Row " + Imp + " incorrect.", true);
                    return false;
                }

                TmpVal = TableauExcel.GetValue(i + 1, 1).ToString();

                // Analyse le format Relay output
                if (TmpVal.StartsWith("RL") && (TmpVal.EndsWith("_LOGIC") || TmpVal.EndsWith("_RESET")))
                {
                    // Only the character after "RL" is read, and its code minus 48 gives the
                    // digit: "RL3_LOGIC" gives 51 - 48 = 3. It must lie from 1 to NbRelay, so only
                    // single-digit relay numbers can be written.
                    if ((Char.IsNumber(TmpVal, 2)) && (Convert.ToByte(TmpVal[2]) - 48 > 0) && (Convert.ToByte(TmpVal[2]) - 48 <= CONSTS.NbRelay))
                    {
                        pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].RelayNumber = Convert.ToByte(Convert.ToByte(TmpVal[2]) - 48);
                    }
                    else { MessageIHM("Invalid Relay Number, Row " + Imp, true); return false; }

                    // Exactly one of the two suffixes matched above, so LogicType is set to one of
                    // the two values here.
                    if (TmpVal.EndsWith("_LOGIC"))
                    {
                        pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].LogicType = LogicalType.RLY_LOGIC;
                    }
                    if (TmpVal.EndsWith("_RESET"))
                    {
                        pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].LogicType = LogicalType.RLY_RESET;
                    }

                }
                else { MessageIHM("Incorrect " + (String)pConfigIRC[IdxIRCBoard].VM600.HeaderExcel.GetValue(1, 1) + " Format, Row " + Imp, true); return false; }


                // Analyse le format Output Tag
                if (TableauExcel.GetValue(i + 1, 2) != null)
                {
                    // An empty output tag becomes an empty string, never null.
                    pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].OutputTag = TableauExcel.GetValue(i + 1, 2).ToString();
                }
                else
                {
                    pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].OutputTag = "";
                }

                // LOGIC rows read columns 3 to 6; RESET rows take fixed values in the else branch.
                if (pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].LogicType == LogicalType.RLY_LOGIC)
                {

                    // A blank or whitespace-only logic cell (column 6) marks the relay as linked,
                    // so its settings come from its paired relay in the second pass; for linked
                    // rows, empty Latch, Conf Time and NE/NDE cells only warn.
                    if (TableauExcel.GetValue(i + 1, 6) == null || (TableauExcel.GetValue(i + 1, 6) != null && TableauExcel.GetValue(i + 1, 6).ToString().Trim() == ""))
                    {
                        pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].IsLinked = true;
                    }
                    // Analyse le format Latch
                    if (TableauExcel.GetValue(i + 1, 3) == null)
                    {
                        if (pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].IsLinked)
                            MessageIHM("Warning : LATCH empty, Row " + Imp, false);
                        else { MessageIHM("Latch Format Error, Row " + Imp, true); return false; }
                    }
                    else
                    {
                        TmpVal = TableauExcel.GetValue(i + 1, 3).ToString();
                        // Matching is case-sensitive, so "on" fails the board just like any other
                        // text.
                        if ((String.Compare(TmpVal, "ON") == 0) || (String.Compare(TmpVal, "OFF") == 0))
                        {
                            if ((String.Compare(TmpVal, "ON") == 0)) { pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].Latch = true; }
                            if ((String.Compare(TmpVal, "OFF") == 0)) { pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].Latch = false; }
                        }
                        else { MessageIHM("Latch Format Error (must be ON or OFF), Row " + Imp, true); return false; }

                    }



                    // Analyse le format Conf Time	
                    if (TableauExcel.GetValue(i + 1, 4) == null)
                    {
                        // Same rule as Latch: an empty cell is a warning when the row is linked
                        // and an error otherwise.
                        if (pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].IsLinked)
                            MessageIHM("Warning : CONF TIME empty, Row " + Imp, false);
                        else { MessageIHM("CONF TIME empty, Row " + Imp, true); return false; }
                    }
                    else
                    {
                        //Test Input format
                        try
                        {
                            // The cell is in seconds and is stored in hundredths. 0.25 s gives 25,
                            // and the allowed range 0 to 1 s gives 0 to 100, which fits in a byte.
                            // The cast drops fractions below a hundredth, so 0.257 gives 25; going
                            // through decimal (15 digits) first keeps 0.29 * 100, just below 29 in
                            // double, at 29. Text that is not a number throws and gets the same
                            // range message.
                            double ConfTimeValue = Convert.ToDouble(TableauExcel.GetValue(i + 1, 4).ToString()) * 100;
                            if (ConfTimeValue < 0 || ConfTimeValue > 100)
                                throw (new Exception("Invalid Conf Time Range"));
                            pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].ConfTime = (Byte)(decimal)ConfTimeValue;
                        }
                        catch { MessageIHM("CONF TIME Range Error (must be from 0 to 1s), Row " + Imp, true); return false; }
                    }

                    // Analyse le format NE/NDE
                    if (TableauExcel.GetValue(i + 1, 5) == null)
                    {
                        if (pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].IsLinked)
                            MessageIHM("Warning : NE/NDE empty, Row " + Imp, false);
                        else { MessageIHM("NE/NDE empty, Row " + Imp, true); return false; }
                    }
                    else
                    {
                        TmpVal = TableauExcel.GetValue(i + 1, 5).ToString();
                        // NE sets RLY_INV true and NDE sets it false; any other text, including a
                        // different case, fails the board.
                        if ((String.Compare(TmpVal, "NE") == 0) || (String.Compare(TmpVal, "NDE") == 0))
                        {
                            if ((String.Compare(TmpVal, "NE") == 0)) { pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].RLY_INV = true; }
                            if ((String.Compare(TmpVal, "NDE") == 0)) { pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].RLY_INV = false; }
                        }
                        else { MessageIHM("NE/NDE Format Incorrect (Must be NE or NDE), Row " + Imp, true); return false; }
                    }

                    // Linked rows keep LogicExpression null here; the second pass supplies it.
                    if (!pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].IsLinked)
                        pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].LogicExpression = TableauExcel.GetValue(i + 1, 6).ToString();

                }
                else
                {
                    // RESET rows never carry their own latch, inversion or conf time; only column
                    // 6 is read, and a blank cell means linked.
                    pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].Latch = false;
                    pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].RLY_INV = false;
                    pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].ConfTime = 0;

                    if (TableauExcel.GetValue(i + 1, 6) == null || (TableauExcel.GetValue(i + 1, 6) != null && TableauExcel.GetValue(i + 1, 6).ToString().Trim() == ""))
                    {
                        pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].IsLinked = true;
                    }
                    else pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].LogicExpression = TableauExcel.GetValue(i + 1, 6).ToString();
                }
                // Analyse le format Logic
                if (pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].LogicExpression != null)
                {
                    // Normalises the expression: newlines become spaces, the ends are trimmed,
                    // then each parenthesis gets a space on both sides, so "A AND(B)" becomes "A
                    // AND ( B ) ". Trimming comes first, so padding added around a final
                    // parenthesis stays.
                    pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].LogicExpression = pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].LogicExpression.Replace("\n", " ");
                    pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].LogicExpression = pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].LogicExpression.Trim();
                    pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].LogicExpression = pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].LogicExpression.Replace("(", " ( ");
                    pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].LogicExpression = pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].LogicExpression.Replace(")", " ) ");
                }
            }

            // Trouve les relais Linked
            Byte JId = 0;
            RelayConfiguration Rout;

            // Second pass, run only after every row is parsed so partner lookups see complete
            // data; rows are resolved in table order, and changes made to earlier rows affect
            // later ones.
            for (int i = 0; i < TableauExcel.GetLength(0); i++)
            {

                if (pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].IsLinked)
                {
                    // A linked RESET row first looks for the LOGIC row with the same relay number;
                    // if that row has its own expression, the reset gets "(AR)" and becomes
                    // unlinked instead of following a partner.
                    if (pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].LogicType == LogicalType.RLY_RESET)
                    {
                        Rout = pConfigIRC[IdxIRCBoard].VM600.FindRelay(pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].RelayNumber, LogicalType.RLY_LOGIC);

                        // A FindRelay result with RelayNumber 0 is treated as no match, which
                        // fails the board.
                        if (Rout.RelayNumber == 0)
                        {
                            MessageIHM("Error : Master Relay not find.", true);
                            return false;
                        }
                        else
                        {
                            if (!Rout.IsLinked)
                            {
                                pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].IsLinked = false;
                                pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].LogicExpression = "(AR)";
                                continue;
                            }
                        }
                    }

                    // Relays pair as 1-2, 3-4 and so on: an even relay such as 4 looks to 3, an
                    // odd relay such as 3 looks to 4.
                    if (pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].RelayNumber % 2 == 0)
                        JId = (Byte)(pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].RelayNumber - 1);
                    else JId = (Byte)(pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].RelayNumber + 1);


                    // recherche du relai correspondant
                    Rout = pConfigIRC[IdxIRCBoard].VM600.FindRelay(JId, pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].LogicType);
                    if (Rout.RelayNumber == 0)
                    {
                        MessageIHM("Error : Master Relay not find.", true);
                        return false;
                    }
                    // Pas de correspondance de relai
                    if (Rout.IsLinked || Rout.NotUsed)
                    {
                        // A partner that is itself linked or unused cannot supply settings, so
                        // this relay is marked not used. If relays 1 and 2 are both linked, 1
                        // finds 2 linked and becomes not used, then 2 finds 1 not used and is
                        // marked the same way.
                        pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].NotUsed = true;
                        pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].IsLinked = false;
                        pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].LogicExpression = "Not Used.";
                    }
                    else
                    {

                        // Otherwise the partner's latch, conf time and NE/NDE overwrite this
                        // relay's values; each mismatch is sent with the error flag set, yet the
                        // board does not fail.
                        if (pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].Latch != Rout.Latch)
                        {
                            MessageIHM("Warning : Linked Relay " + pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].RelayNumber + " LATCH doesn't correspond to Relay " + Rout.RelayNumber, true);
                            MessageIHM("Linked relay " + pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].RelayNumber + " LATCH value overwritten.", false);
                            pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].Latch = Rout.Latch;

                        }
                        if (pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].ConfTime != Rout.ConfTime)
                        {
                            MessageIHM("Warning : Linked Relay " + pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].RelayNumber + " CONF TIME doesn't correspond to Relay " + Rout.RelayNumber, true);
                            MessageIHM("Linked relay " + pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].RelayNumber + " CONF TIME value overwritten.", false);
                            pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].ConfTime = Rout.ConfTime;
                        }
                        if (pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].RLY_INV != Rout.RLY_INV)
                        {
                            MessageIHM("Warning : Linked Relay " + pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].RelayNumber + " NE/NDE doesn't correspond to Relay " + Rout.RelayNumber, true);
                            MessageIHM("Linked relay " + pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].RelayNumber + " NE/NDE value overwritten.", false);
                            pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].RLY_INV = Rout.RLY_INV;
                        }
                        // The linked relay takes the partner's already normalised expression as it
                        // is.
                        pConfigIRC[IdxIRCBoard].VM600.RelayConfig[i].LogicExpression = Rout.LogicExpression;
                    }
                }
            }
            return true;
        }


        //---------------------------------------------------
        // Envoi le message vers l'IHM
        //---------------------------------------------------
        private void MessageIHM(String Message, bool Error)
        {
            // Raises the event only when a handler is attached, then Application.DoEvents lets the
            // window process pending messages so each message can appear while the load is still
            // running.
            if (MessageIHMEvent != null)
                MessageIHMEvent(Message, Error);
            Application.DoEvents();
        }

        #endregion

        #region | Propriétés |
        // Retourne la structure de type VM (Pou l'Ecriture IHM)
        public VM_Config Struct_VMConfig
        {
            // Holds the board last passed to StructToListView(IRC_Config, ListView), or the
            // default value before that call.
            get { return pVMConfig; }
        }

        // Retourne le tableau de structures des config de chaque IRC 
        public IRC_Config[] GetIRC4ConfigArray
        {
            // Null until LoadExcelFile reaches the slot scan; after a failed analysis the entries
            // may be only partly filled, so check the load's return value first.
            get { return pConfigIRC; }
        }
        #endregion
    }
}
