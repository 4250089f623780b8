/*
 * Checks the tab-separated text file PatternFileGenerator writes from eight PatternResult entries,
 * one per relay. Only relays with patterns get rows: a header of their symbols and RLY_1 to RLY_8,
 * then one numbered row per pattern. Step numbers run on across relays, and a relay with two
 * symbols is padded with "-" to the three symbol columns used here.
 */
using System.Collections;
using System.IO;
using IRC4.Structures;
using IRC4.TestPattern;
using Xunit;

namespace IRC4.Tests
{
	public class PatternFileGeneratorTests
	{
		private static OnePattern Pattern(string Inputs, string Relays)
		{
			OnePattern Pattern = new OnePattern();
			Pattern.InputState = Inputs.ToCharArray();
			Pattern.OutputRelay = Relays.ToCharArray();
			return Pattern;
		}

		[Fact]
		public void EachRelayGetsItsHeaderAndOneRowPerTrippingCombination()
		{
			PatternResult[] Results = new PatternResult[8];
			// Both lists are filled for all eight entries; entries 1 and 3 to 7 stay empty and
			// write nothing.
			for (int i = 0; i < Results.Length; i++)
			{
				Results[i].UsedSymbol = new ArrayList();
				Results[i].PatternArray = new ArrayList();
			}
			Results[0].UsedSymbol.AddRange(new string[] { "RAW_1", "RAW_2" });
			Results[0].PatternArray.Add(Pattern("11", "x-x-----"));
			Results[2].UsedSymbol.AddRange(new string[] { "OC_0", "RAW_1", "DB" });
			Results[2].PatternArray.Add(Pattern("110", "--x-----"));
			Results[2].PatternArray.Add(Pattern("101", "x-x-----"));
			string File = Path.GetTempFileName();
			try
			{
				Assert.True(new PatternFileGenerator(File).CreatePatternFile(Results));
				Assert.Equal(new string[] {
					"Steps\tRAW_1\tRAW_2\t-\tRLY_1\tRLY_2\tRLY_3\tRLY_4\tRLY_5\tRLY_6\tRLY_7\tRLY_8\t",
					"1\t1\t1\t-\tx\t-\tx\t-\t-\t-\t-\t-\t",
					"Steps\tOC_0\tRAW_1\tDB\tRLY_1\tRLY_2\tRLY_3\tRLY_4\tRLY_5\tRLY_6\tRLY_7\tRLY_8\t",
					"2\t1\t1\t0\t-\t-\tx\t-\t-\t-\t-\t-\t",
					"3\t1\t0\t1\tx\t-\tx\t-\t-\t-\t-\t-\t" }, System.IO.File.ReadAllLines(File));
			}
			finally
			{
				System.IO.File.Delete(File);
			}
		}
	}
}
