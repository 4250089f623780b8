/*
 * Runs one relay's LI program in software and returns the boolean it computes. ComputeLogic copies
 * the relay's LICodeArray into 16-bit words and splits each into an opcode (high byte) and an
 * argument (low byte). It dispatches words until ENDRLY, a 512-word cap, or the end of the
 * program. Loads read the input array at the argument index into accumulator A or B. Finished
 * equations are pushed on the AccuEquation stack, then combined by ANDEQ and OREQ or counted for a
 * vote. The relay can only be supplied through the constructor, and it must be set before
 * ComputeLogic is called.
 */
using System;
using IRC4.Structures;
namespace IRC4.MC9S12
{
    /// <summary>
    /// Simule le comportement du µC. NE PAS UTILISER !
    /// </summary>
    public class MC9S12Core
    {
        public MC9S12Core(RelayConfiguration RlyConf)
        {
            Relay = RlyConf;
        }
        public MC9S12Core()
        {
        }

        /// <summary>
        /// These are the same opcode values as LIGenerator's private constants, so programs built
        /// there decode here.
        /// </summary>
        const UInt32 BEGINRLY = 0x01;
        const UInt32 LDA = 0x02;
        const UInt32 LDAN = 0x03;
        const UInt32 AND = 0x04;
        const UInt32 NAND = 0x05;
        const UInt32 OR = 0x06;
        const UInt32 NOR = 0x07;
        const UInt32 BEGINEQ = 0x08;
        const UInt32 ENDEQ = 0x09;
        const UInt32 BEGINVOTE = 0x0A;
        const UInt32 ENDVOTE = 0x0B;
        const UInt32 ANDEQ = 0x0C;
        const UInt32 OREQ = 0x0D;
        const UInt32 NENDEQ = 0x0E;
        const UInt32 ENDRLY = 0x0F;
        const UInt32 CONFTIME = 0x10;
        const UInt32 LATCH = 0x11;
        const UInt32 INVERTER = 0x12;
        /// <summary>
        /// Stack of finished equation results; PushAcc past 20 entries throws
        /// IndexOutOfRangeException.
        /// </summary>
        private bool[] AccuEquation = new bool[20]; //Tableau de stockage des booléans pour l'évaluation des équations.
        private byte IdxAccuEquation = 0;           //Index des équations
        private bool AccuA;                         //Accumulateur A
        private bool AccuB;                         //Accumulateur B
        /// <summary>
        /// A free flag means the next load may overwrite that accumulator's value.
        /// </summary>
        private bool IsAccuAFree, IsAccuBFree;      //Noitification de libération des accumulateurs
        private bool[] InputBuffer;                 //Tableau de boléens des équations
        /// <summary>
        /// Holds the vote threshold from BEGINVOTE, while NbEqVoteOk counts the members that
        /// evaluated true.
        /// </summary>
        private uint NbVOTEOk = 0;                  //Nombre de VOTE valide pour vote evalué
        private uint NbEqVoteOk = 0;         //Nombre d'équation VOTE réalisée

        private IRC4.Structures.RelayConfiguration Relay;   //Relai à calculer

        private UInt16[] BufferRLY;                 //Le programme court LI d'un relai

        /// <summary>
        /// Accumulateur de rang i
        /// </summary>
        /// <param name="Value"></param>
        private void PushAcc(bool Value)
        {
            AccuEquation[IdxAccuEquation] = Value;
            IdxAccuEquation++;
        }

        /// <summary>
        /// Récupération de valeur dans l'accumulateur
        /// </summary>
        /// <returns></returns>
        private bool PopAcc()
        {
            // Pre-decrement pops the last pushed value. With the index at 0, the byte wraps to 255
            // and the array access throws.
            return AccuEquation[--IdxAccuEquation];
        }

        /// <summary>
        /// Chargement de la valeur de l'accumulateur
        /// </summary>
        /// <param name="Offset"></param>
        /// <param name="NotAcc"></param>
        private void LoadAcc(byte Offset, bool NotAcc)
        {
            // The argument indexes the input array, so an index past its end throws.
            bool Value = InputBuffer[Offset];

            if (NotAcc)
                Value = !Value;

            // A load goes to A when A is free, otherwise to B. LDA fills A, and the load done by
            // AND, OR, NAND or NOR then fills B.
            if (IsAccuAFree)
            {
                AccuA = Value;
                IsAccuAFree = false;
            }
            else
            {
                AccuB = Value;
                IsAccuBFree = false;
            }
        }

        /// <summary>
        /// Instruction LI : AND
        /// </summary>
        private void AndAcc()
        {
            // If B is still free, the load went into A, so the second operand comes from the
            // result stack instead. For example, AND x with A free puts x in A and combines it
            // with the last pushed result.
            if(IsAccuBFree)
                AccuB = PopAcc();
            
            AccuA = AccuA & AccuB;
            IsAccuBFree = true;
        }

        /// <summary>
        /// Instruction LI : OR
        /// </summary>
        private void OrAcc()
        {
            if (IsAccuBFree)
                AccuB = PopAcc();
            
            AccuA = AccuA | AccuB;
            IsAccuBFree = true;
        }

        /// <summary>
        /// Instruction LI : ENDEQ
        /// </summary>
        /// <param name="NotEq"></param>
        private void EndEq(bool NotEq)
        {
            if (NotEq)
                AccuA = !AccuA;

            // The result is stacked for ANDEQ, OREQ or the final value. Both accumulators are
            // marked free, but AccuA keeps its value.
            PushAcc(AccuA);
            
            IsAccuBFree = true;
            IsAccuAFree = true;
        }

        /// <summary>
        /// Instruction LI : ENDEQVOTE
        /// </summary>
        /// <param name="NotEqVOTE"></param>
        private void EndEqVOTE(bool NotEqVOTE)
        {
            bool NbVote;

            // Vote members are only counted, never stacked. A NOT member counts when it evaluates
            // false.
            if (NotEqVOTE)
                NbVote = !AccuA;
            else
                NbVote = AccuA;

            if (NbVote)
                NbEqVoteOk++;

            IsAccuBFree = true;
            IsAccuAFree = true;
        }

        /// <summary>
        /// Méthode qui simule le µC par une séquence d'instruction assembleur.
        /// </summary>
        /// <param name="LineBuffer">Tableau des Fugitives Binaires</param>
        /// <returns></returns>
        public bool ComputeLogic(bool[] LineBuffer)
        {
            UInt16 Buffer;
            byte Instruction, Argument;
            byte IdxEq = 0, IdxEqVOTE = 0;
            bool RlyConfNotUsed, SwitchOnVote;
            bool ResultLogic;
            int J;
            UInt16 IndexCompteur = 0;

            InputBuffer = LineBuffer;

            //Cast en UInt16
            BufferRLY = new UInt16[Relay.LICodeArray.Count];

            // Program words are copied into a plain array; every element of LICodeArray must be an
            // LIWord.
            for (int I = 0; I < Relay.LICodeArray.Count; I++)
            {
                BufferRLY[I] = ((LIWord)Relay.LICodeArray[I]).Word;
            }

            RlyConfNotUsed = false;
            IsAccuAFree = true;
            IsAccuBFree = true;

            NbVOTEOk = 0;
 
            J = 0;
            SwitchOnVote = false;
            IdxAccuEquation = 0;

            // The loop runs while RlyConfNotUsed is true, which BEGINRLY sets and ENDRLY clears. A
            // program whose first word is not BEGINRLY stops after one word.
            do
            {
                // A program shorter than 512 words with no ENDRLY ends at its last word.
                if (J >= BufferRLY.Length)
                    break;

                Buffer = BufferRLY[J];
                // Example: 0x0203 splits into opcode 0x02, which is LDA, and argument 3, which
                // loads input 3.
                Instruction = (byte)((Buffer >> 8) & 0xFF);
                Argument = (byte)(Buffer & 0xFF);

                // The counter starts at 0 and is incremented before the check, so words 1 to 512
                // run and the 513th stops the loop.
                if ((++IndexCompteur) > 512)
                    break;

                switch ((UInt32)Instruction)
                {
                    //*********************************************
                    //******** Instructions du code LI... *********
                    //*********************************************
                    case BEGINRLY:
                        RlyConfNotUsed = true;
                        break;

                    case LDA:
                        LoadAcc(Argument, false);
                        break;

                    case LDAN:
                        LoadAcc(Argument, true);
                        break;

                    case AND:
                        LoadAcc(Argument, false);
                        AndAcc();
                        break;

                    case NAND:
                        LoadAcc(Argument, true);
                        AndAcc();
                        break;

                    case OR:
                        LoadAcc(Argument, false);
                        OrAcc();
                        break;

                    case NOR:
                        LoadAcc(Argument, true);
                        OrAcc();
                        break;

                    case BEGINEQ:
                        // A value still held in A is stacked before the new equation starts, so it
                        // survives for a later ANDEQ or OREQ.
                        if (!IsAccuAFree)
                        {
                            PushAcc(AccuA);
                            IsAccuAFree = true;
                        }
                        
                        if (SwitchOnVote)
                            IdxEqVOTE++;
                        else
                            IdxEq++;
                        break;

                    case ENDEQ:
                        if (SwitchOnVote)
                            IdxEqVOTE--;
                        else
                            IdxEq--;

                        // Inside a vote, a member ends when its depth returns to 0 and is then
                        // counted. Ends at greater depth are stacked like plain equations. The &
                        // operator evaluates both operands.
                        if (IdxEqVOTE == 0 & SwitchOnVote)
                            EndEqVOTE(false);
                        else
                            EndEq(false);

                        break;

                    case BEGINVOTE:
                        NbVOTEOk = Argument;
                        SwitchOnVote = true;
                        NbEqVoteOk = 0;
                        break;

                    case ENDVOTE:
                        SwitchOnVote = false;

                        bool NbVoteOk = false;
         
                        // Example: a threshold of 2 with members true, false and true gives a
                        // count of 2, so A becomes true.
                        if (NbEqVoteOk >= NbVOTEOk)
                            NbVoteOk = true;

                        AccuA = NbVoteOk;
                        IsAccuAFree = false;
                       
                        break;

                    case ANDEQ:
                        // Combines the two most recent results. After ENDEQ has pushed both (A)
                        // and (B), ANDEQ leaves A AND B in A. A is marked busy, so the next
                        // BEGINEQ stacks it.
                        AccuA = PopAcc() & PopAcc();
                        IsAccuAFree = false;
                        break;

                    case OREQ:
                        AccuA = PopAcc() | PopAcc();
                        IsAccuAFree = false;
                        break;

                    case NENDEQ:
                        if (SwitchOnVote)
                            IdxEqVOTE--;
                        else
                            IdxEq--;

                        // Same depth rule as ENDEQ.
                        if (IdxEqVOTE == 0 & SwitchOnVote)
                            EndEqVOTE(true);
                        else
                            EndEq(true);
                        break;

                    case ENDRLY:
                        RlyConfNotUsed = false;
                        break;

                    //*********************************************
                    //******** Instructions de configuration ******
                    //*********************************************

                    case CONFTIME:
                        // Configuration words are skipped and do not change the returned value.
                        break;

                    case LATCH:
                        break;

                    case INVERTER:
                        break;
                }

                J++;

            } while (RlyConfNotUsed);

            // The result is whatever AccuA holds when the loop stops. For a relay with no
            // equations, that is the value left by an earlier call on this instance, or false on
            // the first call.
            ResultLogic = AccuA;
            return ResultLogic;
        
        }
    }
}
