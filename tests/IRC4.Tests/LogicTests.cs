/*
 * Tests the check-and-generate chain end to end. Each test builds one-relay slots on the default
 * MPS symbols, passes them through SyntaxicAnalyser and then LIGenerator, and runs the resulting
 * LI code in MC9S12Core for every combination of the relay's symbols. The outputs form a
 * truth-table string to compare. Messages from both the analyser and the generator are collected
 * so that the error tests can assert on their text.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using IRC4.Analyser;
using IRC4.LIManager;
using IRC4.MC9S12;
using IRC4.Structures;
using Xunit;

namespace IRC4.Tests
{
	/// <summary>
	/// The "check and generate" chain: SyntaxicAnalyser.Analyse, then LIGenerator.GenerateLICode,
	/// run by MC9S12Core and turned back by ReverseGeneration.
	/// </summary>
	public class LogicTests
	{
		/// <summary>
		/// xUnit creates a new instance for each test, so messages never carry over from one test
		/// to the next.
		/// </summary>
		private List<string> Messages = new List<string>();

		/// <summary>A one-relay slot with the default symbols.</summary>
		private static IRC_Config Slot(string Equation)
		{
			IRC_Config Config = new IRC_Config();
			Config.FillMPSDicoWithDefaultSymbols();
			Config.VM600.RelayConfig = new RelayConfiguration[1];
			// Relay 1 appears in the listing as the BEGINRLY argument 0x81, and ReverseGeneration
			// must recover it as RelayNumber 1.
			Config.VM600.RelayConfig[0].RelayNumber = 1;
			// Pads each parenthesis with spaces, so "(RAW_1)" becomes " ( RAW_1 ) ".
			Config.VM600.RelayConfig[0].LogicExpression = Equation.Replace("(", " ( ").Replace(")", " ) ");
			return Config;
		}

		/// <summary>The slots checked together; true when the check passes.</summary>
		private IRC_Config[] Check(bool Expected, params IRC_Config[] Slots)
		{
			SyntaxicAnalyser Analyser = new SyntaxicAnalyser(Slots);
			Analyser.MessageIHMEvent += delegate(string Message, bool Error) { Messages.Add(Message); };
			Analyser.MessageToRelay += delegate { };
			// The configs are returned even when the check fails, so the error tests can inspect
			// each relay's flags.
			Assert.Equal(Expected, Analyser.Analyse());
			return Analyser.GetIRCConfig;
		}

		/// <summary>A one-relay slot with the default symbols, checked then generated.</summary>
		private IRC_Config Generate(string Equation, bool Expected)
		{
			IRC_Config[] Configs = Check(Expected, Slot(Equation));
			LIGenerator Generator = new LIGenerator();
			Generator.MessageIHMEvent += delegate(string Message, bool Error) { Messages.Add(Message); };
			// Generation also runs after a failed check; the error tests expect it to leave
			// LICodeArray null.
			Generator.GenerateLICode(ref Configs[0]);
			return Configs[0];
		}

		/// <summary>The relay's value for each combination of its symbols, symbol 0 in bit 0.</summary>
		private static string TruthTable(IRC_Config Config)
		{
			RelayConfiguration Relay = Config.VM600.RelayConfig[0];
			string Table = "";
			// There are 2^n combinations for n used symbols. Bit j of s sets UsedSymbols[j], and
			// every other symbol stays false. For "(RAW_1 AND RAW_2)", s runs 0 to 3 and only s=3
			// sets both symbols, giving "0001".
			for (int s = 0; s < 1 << Relay.UsedSymbols.Count; s++)
			{
				bool[] Inputs = new bool[Config.MPSSymbol.Count];
				for (int j = 0; j < Relay.UsedSymbols.Count; j++)
					Inputs[Config.MPSSymbol.IndexOf(Relay.UsedSymbols[j])] = (s >> j & 1) == 1;
				// A new core is built for each combination, so no state is carried between rows.
				Table += new MC9S12Core(Relay).ComputeLogic(Inputs) ? "1" : "0";
			}
			return Table;
		}

		/// <summary>
		/// Character s of the table is the output for combination s. For example, "(RAW_1 AND NOT
		/// RAW_2)" gives "0100": only s=1 (RAW_1 on, RAW_2 off) is true. The "# … #" case must give
		/// the same table as the plain AND.
		/// </summary>
		[Theory]
		[InlineData("(RAW_1 AND RAW_2)", "0001")]
		[InlineData("(RAW_1 OR RAW_2)", "0111")]
		[InlineData("(NOT RAW_1)", "10")]
		[InlineData("(RAW_1 AND NOT RAW_2)", "0100")]
		[InlineData("(RAW_1 AND (RAW_2 OR RAW_3))", "00010101")]
		[InlineData("((RAW_1 OR RAW_2) AND NOT (RAW_3))", "01110000")]
		[InlineData("(VOTE (2,(RAW_1),(RAW_2),(RAW_3)))", "00010111")]
		[InlineData("(RAW_1 # trip on both # AND RAW_2)", "0001")]
		[InlineData("(VOTE (2,(NOT (RAW_1)),(RAW_2),(RAW_3)))", "00101011")]
		public void GeneratedCodeComputesTheEquation(string Equation, string Table)
		{
			Assert.Equal(Table, TruthTable(Generate(Equation, true)));
		}

		/// <summary>
		/// Each malformed equation must fail the check and add its exact message. It must also flag
		/// the relay NOK, and the generator must leave no code.
		/// </summary>
		[Theory]
		[InlineData("(RAW_1 AND RAW_X)", "Unknown Symbol : RAW_X")]
		[InlineData("(RAW_1 AND (RAW_2)", "Parenthesis Missing.")]
		[InlineData("RAW_1 AND RAW_2", "Logical Expression must start with \"(\" and end with \")\" ")]
		[InlineData("(RAW_1 RAW_2)", "Operator Missing : RAW_2")]
		[InlineData("(VOTE (3,(RAW_1),(RAW_2)))", "Number of Equations doesn't match in VOTE")]
		[InlineData("(RAW_1 AND)", "Incorrect Syntax (\"Symbol Missing After\") :  RAW_1 AND ")]
		public void AnalyserErrorsFailTheCheckWithTheirMessage(string Equation, string Message)
		{
			IRC_Config Config = Generate(Equation, false);
			Assert.Contains(Message, Messages);
			Assert.True(Config.VM600.RelayConfig[0].RelayConfigurationNOK);
			Assert.Null(Config.VM600.RelayConfig[0].LICodeArray);
		}

		[Fact]
		public void ErrorInAnEarlierSlotFailsTheCheck()
		{
			// Both slots are checked in one analyser. The overall result is false, but only the
			// first slot's StatusOK is false.
			IRC_Config[] Configs = Check(false, Slot("(RAW_1 RAW_2)"), Slot("(RAW_1)"));
			Assert.False(Configs[0].VM600.StatusOK);
			Assert.True(Configs[1].VM600.StatusOK);
		}

		[Fact]
		public void ProgramWithoutEndRelayStopsAtItsLastWord()
		{
			IRC_Config Config = Generate("(RAW_1 AND RAW_2)", true);
			ArrayList Code = Config.VM600.RelayConfig[0].LICodeArray;
			// The last word is ENDRLY: the listing test shows nine instruction words making 18
			// bytes, the ninth being ENDRLY. Without it, the core must still reach the same table.
			Code.RemoveAt(Code.Count - 1);
			Assert.Equal("0001", TruthTable(Config));
		}

		[Fact]
		public void ListingNamesEachInstruction()
		{
			ListBox Listing = new ListBox();
			new LIGenerator().LIArrayToListBox(ref Listing, Generate("(RAW_1 AND NOT RAW_2)", true).VM600.RelayConfig[0].LICodeArray);
			// Item 0 gives the size, and item n shows word n-1 with its hex value, opcode name and
			// argument.
			Assert.Equal("LI Code Size (Bytes) : 18", Listing.Items[0]);
			Assert.Equal("(0x181) Instruction : BEGINRLY / Argument : 0x81", Listing.Items[1]);
			Assert.Equal("(0x1100) Instruction : LATCH / Argument : 0x0", Listing.Items[2]);
			Assert.Equal("(0x512) Instruction : NAND / Argument : 0x12", Listing.Items[7]);
			Assert.Equal("(0xf00) Instruction : ENDRLY / Argument : 0x0", Listing.Items[9]);
		}

		[Fact]
		public void RelayOver512BytesIsReported()
		{
			string Equation = "(RAW_0";
			for (int i = 1; i < 250; i++)
				Equation += " OR RAW_" + (i % 64);
			Generate(Equation + ")", true);
			Assert.Contains("LI Code Size Exceed 512 Bytes.", Messages);
		}

		[Fact]
		public void ReverseGenerationGivesAnEquivalentEquation()
		{
			IRC_Config Generated = Generate("((RAW_1 OR NOT RAW_2) AND NOT (RAW_5 AND RAW_6) AND (VOTE (1,(RAW_3),(NOT RAW_4))))", true);
			// Only the MPS data and the LI code are copied into a fresh config, so
			// ReverseGeneration must rebuild the relay number, logic type and equation from the
			// code alone.
			IRC_Config Read = new IRC_Config();
			Read.MPS = Generated.MPS;
			Read.VM600.RelayConfig = new RelayConfiguration[1];
			Read.VM600.RelayConfig[0].LICodeArray = Generated.VM600.RelayConfig[0].LICodeArray;
			new LIGenerator().ReverseGeneration(ref Read);
			Assert.Equal(1, Read.VM600.RelayConfig[0].RelayNumber);
			Assert.Equal(LogicalType.RLY_LOGIC, Read.VM600.RelayConfig[0].LogicType);
			// The rebuilt equation need not match the text. Checked and generated again, it must
			// give the same truth table.
			Assert.Equal(TruthTable(Generated), TruthTable(Generate(Read.VM600.RelayConfig[0].LogicExpression, true)));
		}
	}
}
