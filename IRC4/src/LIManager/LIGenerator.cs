/*
 * Compiles each relay's logic equations into lists of two-byte LI words, turns such lists back
 * into expression text, and shows them in WinForms controls. GenerateLICode walks the relays in
 * array order. For each one it writes a header (relay number and type, latch, confirmation time,
 * inverter), then the words MakeLICode builds recursively for every equation and sub-equation,
 * then an end word. A linked relay copies its result from the relay numbered one below it. The
 * configuration given to GenerateLICode or to the two-argument StructToTreeView is kept in
 * pConfigIRC, which the display and code-building methods read afterwards. Progress and errors go
 * out through MessageIHMEvent.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using IRC4.LIManager.IntermediateLanguage;
using IRC4.Structures;

namespace IRC4.LIManager
{
    /// <summary>
    /// Classe permettant la génération du code.
    /// </summary>
    public class LIGenerator
    {
        /// <summary>
        /// LIArrayToLogic compares each word's Instruction against these opcode values, while
        /// generation takes its words from LICode. Each value here must therefore equal the
        /// matching LICode instruction, or decoding will not give back what was encoded. MC9S12Core
        /// uses the same values.
        /// </summary>
        private const byte BEGINRLY = 0x01;
        private const byte LDA = 0x02;
        private const byte LDAN = 0x03;
        private const byte AND = 0x04;
        private const byte NAND = 0x05;
        private const byte OR = 0x06;
        private const byte NOR = 0x07;
        private const byte BEGINEQ = 0x08;
        private const byte ENDEQ = 0x09;
        private const byte BEGINVOTE = 0x0A;
        private const byte ENDVOTE = 0x0B;
        private const byte ANDEQ = 0x0C;
        private const byte OREQ = 0x0D;
        private const byte NENDEQ = 0x0E;
        private const byte ENDRLY = 0x0F;
        private const byte CONFTIME = 0x10;
        private const byte LATCH = 0x11;
        private const byte INVERTER = 0x12;

        /// <summary>
        /// GenerateLICode and the two-argument StructToTreeView set this field. MakeLICode then
        /// reads it for the symbol and operator lists, and the one-argument StructToTreeView
        /// displays whatever configuration was stored last.
        /// </summary>
        private IRC_Config pConfigIRC;          //Structure contenant les informations relatives à la voie IRC.
        /// <summary>
        /// A single LICode instance whose words serve as templates: each use sets the word's
        /// Argument just before adding it to a list.
        /// </summary>
        LICode CodeLI = new LICode();           //Structure contenant le code LI.

        /// <summary>
        /// Point d'entrée du gestionnaire d'événement.
        /// </summary>
        public event MessageIHMManager MessageIHMEvent;

        /// <summary>
        /// Constructeur vide de la classe.
        /// </summary>
        public LIGenerator()
        {
        }

        /// <summary>
        /// Méthode de génération du code LI.
        /// </summary>
        /// <param name="ConfigIRC">Structure de la voie IRC. La structure est modifiée dans cette méthode. Elle retourne le code LI pour chaque relai</param>
        public void GenerateLICode(ref IRC_Config ConfigIRC)
        {
            // All work is done through pConfigIRC and handed back through ConfigIRC at the end.
            // Nothing is written back on the early return below.
            pConfigIRC = ConfigIRC;

            // Generation requires the VM600 data to be marked valid. Otherwise one error is
            // reported and no relay is processed.
            if (!pConfigIRC.VM600.StatusOK)
            {
                MessageIHM("VM600 Excel File Structure Not OK", true);
                return;
            }

            MessageIHM("Starting LI Code Generation...", false);

            // Relays are handled in array order, and each result is stored back before the next
            // relay starts. A linked relay later in the array therefore finds its source's fresh
            // LICodeArray. A source placed after its linked relay is read before this pass
            // rebuilds it.
            for (int RelayIndex = 0; RelayIndex < pConfigIRC.VM600.RelayConfig.Length; RelayIndex++)
            {
                RelayConfiguration RlyConf = pConfigIRC.VM600.RelayConfig[RelayIndex];

                if (!RlyConf.IsLinked)
                {
                    MessageIHM("Starting Relay "+RlyConf.OutputTag+" Code Generation...", false);

                    //Creation de la pile de code LI
                    RlyConf.LICodeArray = new ArrayList();

                    //Creation Header LI code............

                    //Inscription de l'identifiant relai + type de relai...
                    CodeLI.BEGINRLY.Argument = RlyConf.RelayNumber;
                    // In the header argument, the low seven bits carry the relay number and bit 7
                    // marks RLY_LOGIC. Relay 5 gives 0x05 as a reset relay and 0x85 as a logic
                    // relay, and LIArrayToLogic splits the byte the same way. Relay numbers must
                    // stay below 128 to keep the flag bit free.
                    if (RlyConf.LogicType == LogicalType.RLY_LOGIC)
                    {
                        CodeLI.BEGINRLY.Argument |= 0x80;
                    }
                    RlyConf.LICodeArray.Add(CodeLI.BEGINRLY);

                    // A NotUsed relay gets only its BEGINRLY and ENDRLY words, which is two words
                    // or four bytes, with no configuration words and no equations.
                    if (!RlyConf.NotUsed)
                    {

                        //Inscription du flag Latch
                        if (RlyConf.Latch)
                        {
                            CodeLI.LATCH.Argument = 1;
                        }
                        else
                        {
                            CodeLI.LATCH.Argument = 0;
                        }
                        // The latch flag is encoded as 1 or 0. When decoding, LIArrayToLogic
                        // treats any nonzero argument as set.
                        RlyConf.LICodeArray.Add(CodeLI.LATCH);

                        //Temps d'activation ou de libération
                        CodeLI.CONFTIME.Argument = RlyConf.ConfTime;
                        // The confirmation time is the word's argument, and LIArrayToLogic copies
                        // it straight back into ConfTime.
                        RlyConf.LICodeArray.Add(CodeLI.CONFTIME);

                        //Inscription de l'inverteur
                        if (RlyConf.RLY_INV)
                        {
                            CodeLI.INVERTER.Argument = 1;
                        }
                        else
                        {
                            CodeLI.INVERTER.Argument = 0;
                        }
                        // The inverter flag is encoded as 1 or 0. MC9S12Core reads this word but
                        // does not apply it to its result.
                        RlyConf.LICodeArray.Add(CodeLI.INVERTER);

                        // MakeLICode fills each equation's LIArray, recursing into sub-equations,
                        // and stores the equations back in EquationBuffer. Only after that can
                        // ConcatLICodeArray copy the top-level lists after the header.
                        MakeLICode(ref RlyConf.EquationBuffer);

                        ConcatLICodeArray(ref RlyConf);
                    }

                    // ENDRLY closes every relay program, used or not. MC9S12Core stops its loop on
                    // this word.
                    RlyConf.LICodeArray.Add(CodeLI.ENDRLY);

                    // Writes the updated relay back at its index, so the configuration and any
                    // linked relays processed later see the new LICodeArray.
                    pConfigIRC.VM600.RelayConfig[RelayIndex] = RlyConf;

                    // Each LI word counts as two bytes. For example, 257 words make 514 bytes,
                    // which is over the 512-byte limit and is reported as an error. The words stay
                    // in LICodeArray either way.
                    if ((RlyConf.LICodeArray.Count * 2) > CONSTS.MaxLICodeSize)
                        MessageIHM("LI Code Size Exceed " + CONSTS.MaxLICodeSize.ToString() + " Bytes.", true);
                    else
                        MessageIHM(RlyConf.OutputTag + " Code Generation Successfull.", false);
                }
                else if (RlyConf.IsLinked)
                {
                    try
                    {
                        MessageIHM("Linked Relay...Copying results from Source Relay...", false);

                        // This stays a fresh default when no relay matches. Any exception raised
                        // while copying from it lands in the catch below and is reported as an
                        // error.
                        RelayConfiguration OriginalRlyConf = new RelayConfiguration();

                        foreach (RelayConfiguration RelayConfig in pConfigIRC.VM600.RelayConfig)
                        {
                            // The source is the first relay numbered one below this one with the
                            // same logic type. For example, linked relay 4 of type RLY_LOGIC
                            // copies relay 3 of type RLY_LOGIC.
                            if (RelayConfig.RelayNumber == (RlyConf.RelayNumber - 1) && RelayConfig.LogicType == RlyConf.LogicType)
                            {
                                OriginalRlyConf = RelayConfig;
                                break;
                            }
                        }

                        RlyConf.EquationBuffer = new ArrayList();
                        RlyConf.LICodeArray = new ArrayList();
                        RlyConf.ConfTime = OriginalRlyConf.ConfTime;
                        RlyConf.Latch = OriginalRlyConf.Latch;
                        RlyConf.RLY_INV = OriginalRlyConf.RLY_INV;

                        // An unused source has no equations to copy, so the linked relay keeps the
                        // empty buffer created above.
                        if (!OriginalRlyConf.NotUsed)
                        {
                            RlyConf.EquationBuffer = (ArrayList)OriginalRlyConf.EquationBuffer.Clone();
                        }

                        // ArrayList.Clone is shallow: the list is new, but it holds the same
                        // elements as the source's list.
                        RlyConf.LICodeArray = (ArrayList)OriginalRlyConf.LICodeArray.Clone();

                        //Inscription de l'identifiant relai + type de relai...
                        CodeLI.BEGINRLY.Argument = RlyConf.RelayNumber;
                        if (RlyConf.LogicType == LogicalType.RLY_LOGIC)
                        {
                            CodeLI.BEGINRLY.Argument |= 0x80;
                        }
                        // The copied program starts with the source's BEGINRLY word. Replacing
                        // index 0 gives this relay its own number and type flag, while the
                        // source's configuration and equation words are kept.
                        RlyConf.LICodeArray.RemoveAt(0);
                        RlyConf.LICodeArray.Insert(0, CodeLI.BEGINRLY);

                        RlyConf.LogicExpression = OriginalRlyConf.LogicExpression;
                        RlyConf.RelayConfigurationNOK = OriginalRlyConf.RelayConfigurationNOK;

                        pConfigIRC.VM600.RelayConfig[RelayIndex] = RlyConf;
                        
                        // This is the same two-bytes-per-word limit used for generated relays.
                        // Unlike that branch, the message below is sent even when the limit is
                        // exceeded.
                        if((RlyConf.LICodeArray.Count * 2) > CONSTS.MaxLICodeSize)
                            MessageIHM("LI Code Size Exceed " + CONSTS.MaxLICodeSize.ToString() + " Bytes.", true);

                        MessageIHM("Linked Relay Updated.", false);

                    }
                    catch
                    {
                        MessageIHM("Error during extracting data from Source Relay.", true);
                    }
                }
            }

            // Hands the updated configuration back to the caller. The final success message is
            // sent even if some relays reported errors.
            ConfigIRC = pConfigIRC;
            MessageIHM("Relays Code Generation Successfull.", false);
        }

        /// <summary>
        /// Affichage des informations relatives à la voie IRC et au programme LI généré à partir d'un arbre.
        /// </summary>
        /// <param name="TView">Pointeur vers le control TreeView où les informations seront affichées. Le control est modifié dans cette méthode. Le contenu du TreeView est effacé avant écriture.</param>
        public void StructToTreeView(ref TreeView TView)
        {
            String DisplayValue;
            int SizeCodeLI;
            bool RlyAlreadyExistingInList;
            int RelayNode;

            // The tree is rebuilt from scratch from pConfigIRC, so GenerateLICode or the
            // two-argument overload must have set that field first.
            TView.Nodes.Clear();

            foreach (RelayConfiguration RlyConf in pConfigIRC.VM600.RelayConfig)
            {

                // A relay without LI words stops the whole display with an error. Nodes already
                // added for earlier relays stay in the tree.
                if (RlyConf.LICodeArray == null)
                {
                    MessageIHM("LI Array Not Initialized. Relay N° : " + RlyConf.RelayNumber.ToString(), true);
                    return;
                }

                // Each relay gets one node holding its settings and LI words. That node is hung
                // below a top-level node named after the relay number.
                TreeNode MainNode = new TreeNode();

                MainNode.Nodes.Add("Output Tag : " + RlyConf.OutputTag);
                // Only logic relays show latch, confirmation time and inverter. The inverter reads
                // NE when RLY_INV is set and NDE otherwise.
                if (RlyConf.LogicType == LogicalType.RLY_LOGIC)
                {
                    DisplayValue = "LOGIC";

                    MainNode.Text = DisplayValue;
                    MainNode.Nodes.Add("Logic Type : " + DisplayValue);
                    MainNode.Nodes.Add("Latch : " + RlyConf.Latch.ToString());
                    MainNode.Nodes.Add("Conf Time : " + RlyConf.ConfTime.ToString());
                    if (RlyConf.RLY_INV)
                        DisplayValue = "NE";
                    else
                        DisplayValue = "NDE";
                    MainNode.Nodes.Add("Inverter : " + DisplayValue);
                }
                else
                {
                    DisplayValue = "RESET";
                    MainNode.Text = DisplayValue;
                    MainNode.Nodes.Add("Logic Type : " + DisplayValue);
                }

                // At this point the LI Code node is the last child, so Nodes.Count - 1 below
                // addresses it for the size line and for one line per word.
                MainNode.Nodes.Add("LI Code");
                // Uses two bytes per word, as in the size check of GenerateLICode.
                SizeCodeLI = RlyConf.LICodeArray.Count * 2;

                MainNode.Nodes[MainNode.Nodes.Count - 1].Nodes.Add("Size (Bytes) : " + SizeCodeLI.ToString());

                foreach (LIWord LI in RlyConf.LICodeArray)
                {
                    MainNode.Nodes[MainNode.Nodes.Count - 1].Nodes.Add(CodeLIToString(LI.Word));
                }

                //Insertion dans arbre
                if (TView.Nodes.Count != 0)
                {
                    // Relays sharing a number, such as a LOGIC relay and a RESET relay both
                    // numbered 3, end up as two children of the same top-level node.
                    RlyAlreadyExistingInList = false;
                    for (RelayNode = 0; RelayNode < TView.Nodes.Count; RelayNode++)//Test si le relais a déjà été ajouté
                    {
                        // The whole node text is compared, so relay 1 does not match relay 11.
                        if (TView.Nodes[RelayNode].Text == "Relay N° " + RlyConf.RelayNumber)
                        {
                            RlyAlreadyExistingInList = true;
                            break;
                        }
                    }

                    //ajout dans structure arbre
                    if (RlyAlreadyExistingInList)
                    {
                        // RelayNode still holds the index where the search loop broke, which is
                        // the matching top-level node.
                        TView.Nodes[RelayNode].Nodes.Add(MainNode);
                    }
                    else
                    {
                        TView.Nodes.Add("Relay N° " + RlyConf.RelayNumber);
                        TView.Nodes[TView.Nodes.Count - 1].Nodes.Add(MainNode);
                    }
                }
                else
                {
                    // With an empty tree this is the same as the not-found case, and the new
                    // top-level node sits at index 0.
                    TView.Nodes.Add("Relay N° " + RlyConf.RelayNumber);
                    TView.Nodes[0].Nodes.Add(MainNode);
                }
            }
        }

        /// <summary>
        /// Affichage des informations relatives à la voie IRC et au programme LI généré à partir d'un arbre.
        /// </summary>
        /// <param name="ConfigIRC">Pointeur sur la structure IRC_Config qui contient les informations relatives à la voie IRC</param>
        /// <param name="TView">Pointeur sur le control TreeView. Le contenu est efacé avant ecriture.</param>
        public void StructToTreeView(IRC_Config ConfigIRC, ref TreeView TView)
        { 
            // Replaces the stored configuration, which the one-argument overload then displays.
            pConfigIRC = ConfigIRC;
            StructToTreeView(ref TView);
        }

        /// <summary>
        /// Affichage des information relatives au programme LI à partir d'une liste.
        /// </summary>
        /// <param name="Liste">Pointeur vers un contrôle ListBox. Le contenu est 'effacé avant écriture.</param>
        /// <param name="LIArray">Structure de type ArrayList qui contient le code LI de la voie IRC.</param>
        public void LIArrayToListBox(ref ListBox Liste, ArrayList LIArray)
        {
            // The list shows a size line first, then one formatted line per word from
            // CodeLIToString.
            Liste.Items.Clear();

            Liste.Items.Add("LI Code Size (Bytes) : " + Convert.ToString(LIArray.Count * 2));

            // Every element must be an LIWord; any other type in LIArray makes the foreach cast
            // throw InvalidCastException.
            foreach (LIWord Instruction in LIArray)
            {
                Liste.Items.Add(CodeLIToString(Instruction.Word));

            }
        }

        /// <summary>
        /// Méthode de reverse-engineering
        /// </summary>
        /// <param name="ConfigIRC">Structure de données de la voie IRC. Elle est modifiée par la méthode directement.</param>
        public void ReverseGeneration(ref IRC_Config ConfigIRC)
        {
            // FillMPSDictionnary runs first, because LIArrayToLogic then names each word argument
            // by indexing ConfigIRC.MPSSymbol.
            ConfigIRC.FillMPSDictionnary();
            LIArrayToLogic(ref ConfigIRC);
        }


        private void MessageIHM(string Message, bool Error)
        {
            // The event is raised without a null check, so a handler must be attached before any
            // method that reports messages runs. DoEvents then lets the form process pending
            // messages, so the text shows while generation is still running.
            MessageIHMEvent(Message, Error);
            Application.DoEvents();
        }

        /// <summary>
        /// Méthode récursive permettant de générer le code LI à partir d'un ensemble d'équations.
        /// </summary>
        /// <param name="EquationBuffer">Pointeur sur un ensemble d'équations.</param>
        private void MakeLICode(ref ArrayList EquationBuffer)
        {
            string[] SplitTab;
            byte MPSIndex;
            byte IndexSousEq = 0;
            // One operator stack serves the whole call. AND, OR and NOT are pushed as they arrive
            // and popped when the next known symbol is emitted. An operator left over at the end
            // of one equation therefore applies to the first symbol of the next equation in this
            // buffer. Each recursive call has its own stack.
            Stack StackOperator = new Stack();

            // Each equation is rewritten in place: first its sub-equations are compiled by the
            // recursive call, then its own tokens, then its closing words, and finally it is
            // stored back at index J.
            for (int J = 0; J < EquationBuffer.Count;J++ )
            {
                //Utilisé pour identifié les sous-équations.
                IndexSousEq = 0;

                //Extraction d'une équation
                LogicEq Equation = (LogicEq)EquationBuffer[J];

                //Génération des instructions
                if (Equation.SubEquations != null)
                {
                    //On remplace les sous-équations par les symboles @@@@
                    for (int K = Equation.SubEquations.Count - 1; K >= 0; K--)
                    {
                        // Each sub-equation is replaced in the parent by the placeholder at its own
                        // position, last first, so the same text elsewhere is left alone. The
                        // sub-equation order must match the order the placeholders appear in,
                        // because IndexSousEq takes them in sequence.
                        LogicEq SousEquation = (LogicEq)Equation.SubEquations[K];
                        // Start and End are inclusive character positions. For example, Start 4
                        // and End 10 remove 7 characters and put the four-character placeholder at
                        // 4. Working from the last sub-equation keeps the Start of earlier ones
                        // valid, because only text after them changes length.
                        Equation.Equation = Equation.Equation.Remove(SousEquation.Start, SousEquation.End - SousEquation.Start + 1).Insert(SousEquation.Start, CONSTS.SubstEquation);
                    }

                    //On appelle recursivement MakeLICode avec les sous-équations
                    MakeLICode(ref Equation.SubEquations);
                }

                //Séparation de l'équation en plusieurs mots-clés.
                if (Equation.IsVote)
                    SplitTab = Equation.Equation.Split(',');
                else
                    SplitTab = Equation.Equation.Split(' ');

                // Splitting on one character leaves empty entries where separators repeat. These
                // are dropped and the rest trimmed, which also strips the spaces around vote
                // fields split on commas.
                RemoveEmptyString(ref SplitTab);
                
                if (Equation.IsVote)
                {
                    // The first comma field of a vote is discarded and the threshold is encoded
                    // from MinTrueVote instead. The remaining fields are the vote's members.
                    SplitTab[0] = "";

                    RemoveEmptyString(ref SplitTab);
                }

                if (Equation.SubEquations != null && !Equation.IsVote)
                {
                    //Boucle pour timmer les ( inutiles.
                    for (int L = 0; L < SplitTab.Length; L++)
                    {
                        // Up to two operators written just before a parenthesized placeholder are
                        // removed, such as AND NOT. The sub-equation's own closing words, chosen
                        // from its OperatorBeforeEq, already combine it with what comes before. If
                        // left in, those operators would be pushed and applied to the next symbol.
                        // For example, A AND NOT (@@@@) reduces to A (@@@@).
                        if (SplitTab[L] == "(" + CONSTS.SubstEquation + ")")
                        {
                            // The checks on L keep L-1 and L-2 inside the array when the
                            // placeholder is the first or second token.
                            if (L != 0 && pConfigIRC.LogicOperator.Contains(SplitTab[L - 1]))
                            {
                                SplitTab[L - 1] = "";
                            }

                            if (L > 1 && pConfigIRC.LogicOperator.Contains(SplitTab[L - 2]))
                            {
                                SplitTab[L - 2] = "";
                            }
                        }
                    }
                }

                // Blanked operators are squeezed out again, leaving only symbols, the remaining
                // operators and placeholders.
                RemoveEmptyString(ref SplitTab);

                // An existing LIArray is kept and appended to, not cleared.
                if (Equation.LIArray == null)
                    Equation.LIArray = new ArrayList();
                //Ajout du débuteur d'équation
                if (Equation.IsVote)
                {
                    // A vote header carries the minimum number of members that must be true. A
                    // plain equation opens with BEGINEQ, and no argument is set for it here.
                    CodeLI.BEGINVOTE.Argument = Equation.MinTrueVote;
                    Equation.LIArray.Add(CodeLI.BEGINVOTE);
                }
                else
                    Equation.LIArray.Add(CodeLI.BEGINEQ);

                for (int I = 0; I < SplitTab.Length; I++)
                {
                    switch (SplitTab[I])
                    {
                        // For a placeholder token, the next sub-equation's already compiled words
                        // are copied in, in the order the placeholders appear. This case matches
                        // only when the parentheses touch the placeholder, as in (@@@@).
                        case "(" + CONSTS.SubstEquation + ")":
                            IndexSousEq++;
                            LogicEq SubEquation = (LogicEq)Equation.SubEquations[IndexSousEq - 1];
                            for (int SousEquation = 0; SousEquation < SubEquation.LIArray.Count; SousEquation++)
                                Equation.LIArray.Add(SubEquation.LIArray[SousEquation]);
                            break;
                        case "AND":
                            StackOperator.Push("AND");
                            break;
                        case "OR":
                            StackOperator.Push("OR");
                            break;
                        case "NOT":
                            StackOperator.Push("NOT");
                            break;
                        default:
                            // A token not found in MPSSymbol produces no word and leaves the
                            // operator stack untouched, so any pending operator moves on to the
                            // next known symbol.
                            if (pConfigIRC.MPSSymbol.Contains(SplitTab[I]))
                            {
                                // The symbol's position in MPSSymbol becomes the argument. The
                                // byte cast keeps only the low eight bits, so index 256 would be
                                // encoded as 0.
                                MPSIndex = (byte)pConfigIRC.MPSSymbol.IndexOf(SplitTab[I]);
                                // Example with A AND NOT B. A meets an empty stack and gives LDA
                                // A. AND and NOT are pushed. At B, NOT is popped, AND is found
                                // under it and popped, giving NAND B. NOT B on its own gives LDAN
                                // B.
                                if (StackOperator.Count != 0 && (string)StackOperator.Peek() == "NOT")
                                {
                                    StackOperator.Pop();
                                    if (StackOperator.Count != 0)
                                    {
                                        switch ((string)StackOperator.Peek())
                                        {
                                            case "AND":
                                                StackOperator.Pop();
                                                CodeLI.NAND.Argument = MPSIndex;
                                                Equation.LIArray.Add(CodeLI.NAND);
                                                break;
                                            case "OR":
                                                StackOperator.Pop();
                                                CodeLI.NOR.Argument = MPSIndex;
                                                Equation.LIArray.Add(CodeLI.NOR);
                                                break;
                                            default:
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        CodeLI.LDAN.Argument = MPSIndex;
                                        Equation.LIArray.Add(CodeLI.LDAN);
                                    }
                                }
                                else if (StackOperator.Count != 0)
                                {
                                    switch ((string)StackOperator.Peek())
                                    {
                                        case "AND":
                                            StackOperator.Pop();
                                            CodeLI.AND.Argument = MPSIndex;
                                            Equation.LIArray.Add(CodeLI.AND);
                                            break;
                                        case "OR":
                                            StackOperator.Pop();
                                            CodeLI.OR.Argument = MPSIndex;
                                            Equation.LIArray.Add(CodeLI.OR);
                                            break;
                                        default:
                                            CodeLI.LDA.Argument = MPSIndex;
                                            Equation.LIArray.Add(CodeLI.LDA);
                                            break;
                                    }

                                }
                                else
                                {
                                    // The first symbol of an equation, with no operator pending,
                                    // loads the accumulator.
                                    CodeLI.LDA.Argument = MPSIndex;
                                    Equation.LIArray.Add(CodeLI.LDA);
                                }
                            }
                            break;
                    }
                }

                //Ajout de instructions pour Libérer Energiser l'équation
                switch (Equation.OperatorBeforeEq)
                {
                    case "NOT":
                        Equation.LIArray.Add(CodeLI.NENDEQ);
                        break;
                    case "AND":
                        Equation.LIArray.Add(CodeLI.ENDEQ);
                        Equation.LIArray.Add(CodeLI.ANDEQ);
                        break;
                    case "OR":
                        Equation.LIArray.Add(CodeLI.ENDEQ);
                        Equation.LIArray.Add(CodeLI.OREQ);
                        break;
                    case "AND NOT":
                        Equation.LIArray.Add(CodeLI.NENDEQ);
                        Equation.LIArray.Add(CodeLI.ANDEQ);
                        break;
                    case "OR NOT":
                        Equation.LIArray.Add(CodeLI.NENDEQ);
                        Equation.LIArray.Add(CodeLI.OREQ);
                        break;
                    default:
                        if (!Equation.IsVote)
                            Equation.LIArray.Add(CodeLI.ENDEQ);
                        else
                            Equation.LIArray.Add(CodeLI.ENDVOTE);
                        break;
                }

                // Writes the updated equation back at index J. The parent's placeholder loop and
                // ConcatLICodeArray then read its LIArray and rewritten text from the buffer.
                EquationBuffer.RemoveAt(J);
                EquationBuffer.Insert(J, Equation);
            }
        }

        /// <summary>
        /// Méthode qui ajoute les codes LI calculés après le code d'entête
        /// </summary>
        /// <param name="Relay">Structure IRc relative au relai que l'on souhaite ajouté les codes LI</param>
        private void ConcatLICodeArray(ref RelayConfiguration Relay)
        {
            // Only top-level equations are walked. MakeLICode already copied sub-equation words
            // into their parents, so nothing is added twice. Words follow the header in buffer
            // order.
            foreach (LogicEq Equation in Relay.EquationBuffer)
            {
                //Contenu équation
                foreach (object Instruction in Equation.LIArray)
                {
                    Relay.LICodeArray.Add(Instruction);
                }
            }
        }

        /// <summary>
        /// Méthode de conversion d'un code LI en une chaine de caractère.
        /// </summary>
        /// <param name="Code">Code LI au format exadécimal.</param>
        /// <returns></returns>
        private string CodeLIToString(UInt16 Code)
        {
            // Word is set right after construction, so the Instruction and Argument read below
            // come from the full 16-bit code.
            LIWord Test = new LIWord(Convert.ToByte(Code >> 8));
            LICode LIMnemo = new LICode();

            // Base-16 Convert.ToString gives lowercase digits without leading zeros, so code
            // 0x0203 prints as (0x203).
            string A = "(0x" + Convert.ToString(Code, 16) + ") Instruction : ";

            Test.Word = Code;

            // Every mnemonic is tested without else. A code that matches none adds no name, and
            // the line shows only the hex value and the argument.
            if (Test.Instruction == LIMnemo.AND.Instruction)
                A += "AND";
            if (Test.Instruction == LIMnemo.ANDEQ.Instruction)
                A += "ANDEQ";
            if (Test.Instruction == LIMnemo.BEGINEQ.Instruction)
                A += "BEGINEQ";
            if (Test.Instruction == LIMnemo.BEGINRLY.Instruction)
                A += "BEGINRLY";
            if (Test.Instruction == LIMnemo.BEGINVOTE.Instruction)
                A += "BEGINVOTE";
            if (Test.Instruction == LIMnemo.ENDEQ.Instruction)
                A += "ENDEQ";
            if (Test.Instruction == LIMnemo.ENDRLY.Instruction)
                A += "ENDRLY";
            if (Test.Instruction == LIMnemo.LDA.Instruction)
                A += "LDA";
            if (Test.Instruction == LIMnemo.LDAN.Instruction)
                A += "LDAN";
            if (Test.Instruction == LIMnemo.NAND.Instruction)
                A += "NAND";
            if (Test.Instruction == LIMnemo.NENDEQ.Instruction)
                A += "NENDEQ";
            if (Test.Instruction == LIMnemo.NOR.Instruction)
                A += "NOR";
            if (Test.Instruction == LIMnemo.OR.Instruction)
                A += "OR";
            if (Test.Instruction == LIMnemo.OREQ.Instruction)
                A += "OREQ";

            if (Test.Instruction == LIMnemo.CONFTIME.Instruction)
                A += "CONFTIME";
            if (Test.Instruction == LIMnemo.INVERTER.Instruction)
                A += "INVERTER";
            if (Test.Instruction == LIMnemo.LATCH.Instruction)
                A += "LATCH";
            if (Test.Instruction == LIMnemo.ENDVOTE.Instruction)
                A += "ENDVOTE";

            A += " / Argument : 0x" + Convert.ToString(Test.Argument, 16);

            return A;
        }

        /// <summary>
        /// Méthode utilisé pour supprimé les chaines vide dans un StringArray.
        /// </summary>
        /// <param name="TabStr">Pointeur sur un stringArray</param>
        private void RemoveEmptyString(ref string[] TabStr)
        {
            // Null and empty entries are skipped before trimming, so an entry of only spaces
            // survives as an empty string. For example, { " A", "", "B " } gives { "A", "B" },
            // while { " " } gives { "" }.
            ArrayList StrList = new ArrayList();
            for (int I = 0; I < TabStr.Length; I++)
                if (TabStr[I] != null && TabStr[I] != "")
                    StrList.Add(TabStr[I].Trim());

            // The caller's array reference is replaced by a new, possibly shorter array.
            TabStr = new string[StrList.Count];

            for (int I = 0; I < StrList.Count; I++)
                TabStr[I] = (string)StrList[I];

        }

        /// <summary>
        /// Méthode de reverse-engineering
        /// </summary>
        /// <param name="ConfigIRC">Structure de données de la voie IRC. Elle est modifiée par la méthode directement.</param>
        private void LIArrayToLogic(ref IRC_Config ConfigIRC)
        {
            // The stacks, vote flag, depth and VoteBegin below are set up once and not reset
            // between relays, so each relay's decoding starts from the state the previous relay
            // left.
            string LogicExpr = "";
            // ParamStart holds the string positions of '(' opened outside a vote, and
            // ParamStartSousExp those opened inside one. ANDEQ, OREQ and NENDEQ pop these
            // positions to know where to insert their operator text.
            Stack ParamStart = new Stack();
            Stack ParamStartSousExp = new Stack();
            bool IsVote = false;
            byte ParamOuv = 0;
            // Zero means no position is pending. A recorded position is never zero: outside a vote
            // the first character is not pushed, and inside one the text already holds the VOTE
            // prefix.
            int VoteBegin = 0;
            ArrayList LIArray = new ArrayList();
            ArrayList MPSSymbol = ConfigIRC.MPSSymbol;

            for (int I = 0; I < ConfigIRC.VM600.RelayConfig.Length; I++)//Pour chaque Relai
            {
                LogicExpr = "";
                // Each relay's words are decoded in order, with LogicExpr rebuilt from empty.
                LIArray = ConfigIRC.VM600.RelayConfig[I].LICodeArray;

                foreach (LIWord LI in LIArray)
                {
                    switch (LI.Instruction)
                    {
                        case BEGINRLY://Header
                            // This is the inverse of the header built in GenerateLICode: 0x85
                            // gives relay 5 of type RLY_LOGIC, and 0x05 gives relay 5 of type
                            // RLY_RESET.
                            ConfigIRC.VM600.RelayConfig[I].RelayNumber = (byte)(LI.Argument & 0x7f);
                            if ((LI.Argument & 0x80) == 0)
                                ConfigIRC.VM600.RelayConfig[I].LogicType = LogicalType.RLY_RESET;
                            else
                                ConfigIRC.VM600.RelayConfig[I].LogicType = LogicalType.RLY_LOGIC;
                            break;
                        case LDA:
                            // Arguments index MPSSymbol directly, so an argument past the end of
                            // the list throws ArgumentOutOfRangeException.
                            LogicExpr += (string)MPSSymbol[LI.Argument];
                            break;
                        case LDAN:
                            LogicExpr += " NOT " + (string)MPSSymbol[LI.Argument];
                            break;
                        case AND:
                            LogicExpr += " AND " + (string)MPSSymbol[LI.Argument];
                            break;
                        case NAND:
                            LogicExpr += " AND NOT " + (string)MPSSymbol[LI.Argument];
                            break;
                        case OR:
                            LogicExpr += " OR " + (string)MPSSymbol[LI.Argument];
                            break;
                        case NOR:
                            LogicExpr += " OR NOT " + (string)MPSSymbol[LI.Argument];
                            break;
                        case BEGINEQ://Début équation
                            LogicExpr += "(";

                            if (!IsVote)
                            {
                                // An opening '(' at position 0 is not recorded, so no operator
                                // text is ever inserted before the first equation of a relay.
                                if (LogicExpr.Length != 1)
                                    ParamStart.Push(LogicExpr.Length - 1);
                            }
                            else
                            {
                                // Inside a vote the depth is counted, so a comma follows only the
                                // ')' that closes a whole member.
                                ParamOuv++;
                                ParamStartSousExp.Push(LogicExpr.Length - 1);
                            }

                            break;
                        case ENDEQ://Fin équation
                            LogicExpr += ")";

                            if (IsVote)
                            {
                                ParamOuv--;
                                // Back at depth 0, a comma separates this member from the next
                                // one.
                                if (ParamOuv == 0)
                                    LogicExpr += ",";
                            }

                            break;
                        case BEGINVOTE://Début vote
                            // Example: BEGINVOTE 2 with members A, B and C builds VOTE
                            // (2,(A),(B),(C), and ENDVOTE then drops the trailing comma and closes
                            // the vote as VOTE (2,(A),(B),(C)).
                            LogicExpr += " VOTE (" + LI.Argument.ToString() + ",";
                            IsVote = true;
                            break;
                        case ENDVOTE://Fin vote
                            // Removes the comma left by the last member's ENDEQ.
                            LogicExpr = LogicExpr.Remove(LogicExpr.Length - 1, 1);
                            LogicExpr += ")";
                            IsVote = false;
                            break;
                        case ANDEQ://Et d'une equation
                            // ANDEQ comes after the ENDEQ of the equation it joins, so that
                            // equation's text is already written and AND goes in front of its '('.
                            // For example, (A)(B) with B's '(' recorded at 3 becomes (A) AND (B).
                            if (!IsVote)
                            {
                                if (VoteBegin == 0)
                                {
                                    // When the recorded '(' directly follows another '(', that
                                    // entry is dropped and the earlier recorded position is used
                                    // instead.
                                    if (LogicExpr[(int)ParamStart.Peek() - 1] == '(')
                                        ParamStart.Pop();

                                    // GetStackPosition pops the insert position and shifts every
                                    // recorded position after it by 5, the length of " AND ".
                                    LogicExpr = LogicExpr.Insert(GetStackPosition(ref ParamStart, 5), " AND ");
                                }
                                else
                                {
                                    // Right after NENDEQ, VoteBegin points just before the
                                    // inserted NOT. So (A) NOT (B) becomes (A) AND  NOT (B).
                                    LogicExpr = LogicExpr.Insert(VoteBegin, " AND ");
                                    VoteBegin = 0;
                                }
                            }
                            else
                            {
                                if (VoteBegin == 0)
                                {
                                    if (LogicExpr[(int)ParamStartSousExp.Peek() - 1] == '(')
                                        ParamStartSousExp.Pop();

                                    LogicExpr = LogicExpr.Insert(GetStackPosition(ref ParamStartSousExp, 5), " AND ");
                                }
                                else
                                {
                                    LogicExpr = LogicExpr.Insert(VoteBegin, " AND ");
                                    VoteBegin = 0;
                                }
                            }

                                break;
                        case OREQ://Ou d'une équation
                            if (!IsVote)
                            {
                                if (VoteBegin == 0)
                                {
                                    if (LogicExpr[(int)ParamStart.Peek() - 1] == '(')
                                        ParamStart.Pop();

                                    // " OR " is four characters long, so later recorded positions
                                    // shift by 4.
                                    LogicExpr = LogicExpr.Insert(GetStackPosition(ref ParamStart, 4), " OR ");
                                }
                                else
                                {
                                    LogicExpr = LogicExpr.Insert(VoteBegin, " OR ");
                                    VoteBegin = 0;
                                }
                            }
                            else
                            {
                                if (VoteBegin == 0)
                                {
                                    if (LogicExpr[(int)ParamStartSousExp.Peek() - 1] == '(')
                                        ParamStartSousExp.Pop();

                                    LogicExpr = LogicExpr.Insert(GetStackPosition(ref ParamStartSousExp, 4), " OR ");
                                }
                                else
                                {
                                    LogicExpr = LogicExpr.Insert(VoteBegin, " OR ");
                                    VoteBegin = 0;
                                }
                            }

                            break;
                        case NENDEQ://Fin d'une équation NOT
                            // NENDEQ closes the group and then puts NOT in front of it. For
                            // example, (A)(B) with B's '(' at 3 becomes (A) NOT (B).
                            LogicExpr += ")";
                            if (!IsVote)
                            {
                                // The position after NOT is kept for one word, so a directly
                                // following ANDEQ or OREQ goes in front of that group; the check
                                // after the switch clears it after any other word.
                                VoteBegin = (int)ParamStart.Peek();
                                LogicExpr = LogicExpr.Insert(GetStackPosition(ref ParamStart, 5), " NOT ");
                            }
                            else
                            {
                                VoteBegin = (int)ParamStartSousExp.Peek();
                                LogicExpr = LogicExpr.Insert(GetStackPosition(ref ParamStartSousExp, 5), " NOT ");
                            }
                            break;
                        case CONFTIME://Temps de retombée activation
                            ConfigIRC.VM600.RelayConfig[I].ConfTime = LI.Argument;
                            break;
                        case LATCH:
                            // A nonzero LATCH or INVERTER argument means true; only 0 means false.
                            if (LI.Argument == 0)
                                ConfigIRC.VM600.RelayConfig[I].Latch = false;
                            else
                                ConfigIRC.VM600.RelayConfig[I].Latch = true;
                            break;
                        case INVERTER:
                            if (LI.Argument == 0)
                                ConfigIRC.VM600.RelayConfig[I].RLY_INV = false;
                            else
                                ConfigIRC.VM600.RelayConfig[I].RLY_INV = true;
                            break;
                    }


                    if (VoteBegin != 0 && LI.Instruction != NENDEQ)
                        VoteBegin = 0;
                }

                // A relay with no expression text, such as one holding only header and
                // configuration words, is marked NotUsed. The flag is never cleared here.
                if (LogicExpr == "")
                    ConfigIRC.VM600.RelayConfig[I].NotUsed = true;

                // Pads every parenthesis with spaces, so (A) AND (B) becomes ( A )  AND  ( B )
                // after the trim below. Repeated spaces are kept.
                LogicExpr = LogicExpr.Replace("(", " ( ");
                LogicExpr = LogicExpr.Replace(")", " ) ");

                LogicExpr = LogicExpr.Trim();

                ConfigIRC.VM600.RelayConfig[I].LogicExpression = LogicExpr;
            }
        }

        /// <summary>
        /// Méthode utilisé pour récupéré la position dans une pile (avec un décalage possible lié à un insertion de test dans une chaine de caractère).
        /// </summary>
        /// <param name="Pile">Pointeur sur la pile où seront recherché les informations</param>
        /// <param name="LenInsert">Taille de la chaine de caractère à insérer.</param>
        /// <returns>Position dans la chaine</returns>
        private int GetStackPosition(ref Stack Pile, int LenInsert)
        {
            // Returns the top position and removes it. Every remaining entry greater than it moves
            // by LenInsert, because text inserted at Pos pushes it right. For example, a stack of
            // 3, 8, 1 from the top with LenInsert 5 returns 3 and leaves 13, 1.
            int Pos = (int)Pile.Pop();
            Stack OtherPos = new Stack();

            if (Pile.Count != 0)
            {
                while (Pile.Count != 0)
                {
                    int Risk = (int)Pile.Pop();
                    if (Risk > Pos)
                        Risk += LenInsert;

                    OtherPos.Push(Risk);
                }

                // Popping into OtherPos and then pushing back reverses the entries twice, so the
                // original order is kept.
                while (OtherPos.Count != 0)
                {
                    Pile.Push((int)OtherPos.Pop());
                }
            }
            
            return Pos;
        }
    }
}
