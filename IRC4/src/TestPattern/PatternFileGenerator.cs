/*
 * Writes test patterns to a file, using an off-screen ListView as a grid of string rows. Each
 * PatternResult that has patterns adds one header row of symbol names, then one row per pattern
 * step. Each row is then written to the file as tab-separated text. Column 0 holds the step label,
 * the next columns hold the inputs, and the last 8 columns hold relays 1 to 8.
 */
namespace IRC4.TestPattern
{
	using System.Windows.Forms ;
	using System.IO ;
	using System.Threading;
	using IRC4.Structures ;
	using System ;

	/// <summary>
	/// Writes generated test patterns to a tab separated text file.
	/// </summary>
	public class PatternFileGenerator
	{
		private string pFileName ;
		public PatternFileGenerator(string FileName)
		{
			pFileName = FileName ;
		}

		public bool CreatePatternFile (PatternResult [] Results)
		{
			ListView lvPatternList = new ListView() ;
			int StepNumbers = 0 ;

			lvPatternList.Clear() ;
			lvPatternList.View = View.Details ;
			// ok on détermine le nombre d'entrée maximum en cherchant dans chaque tableau le
			// plus gros !
			int MaxPattern = 0 ;
			// Results and each UsedSymbol must be non-null. The widest symbol list sets the input
			// width used for every result.
			foreach (PatternResult p in Results)
			{
				if (p.UsedSymbol.Count > MaxPattern)
					MaxPattern = p.UsedSymbol.Count ;
			}
			// Adds one step column and eight relay columns. With at most 5 symbols there are 14
			// columns: 0 is the step, 1 to 5 are inputs, and 6 to 13 are relays.
			MaxPattern += 9 ;
			for (int i = 0 ; i < MaxPattern ; i ++)
			{
				lvPatternList.Columns.Add  ("Colonne", -2, HorizontalAlignment.Center) ;
			}
			// ok les colonnes existent !
			string [] TestResult = new string [MaxPattern] ;
			for (int i = 0 ; i < TestResult.Length ; i ++)
				TestResult[i] = " " ;
			foreach (PatternResult result in Results)
			{
				// Results with no patterns produce no rows at all, not even a header.
				if (result.PatternArray.Count > 0)
				{
					for (int i = 0 ; i < TestResult.Length ; i ++)
						TestResult[i] = "-" ;
					// symbols
					for (int i = 0 ; i < result.UsedSymbol.Count ; i ++)
					{
						TestResult [i+1 ] = (string) result.UsedSymbol[i] ;
					}
					// for relay
					for(int i = 0 ; i < 8 ; i ++)
					{
						TestResult[TestResult.Length - 8 +i] = "RLY_" + Convert.ToString (i + 1) ;
					}
					TestResult[0] = "Steps" ;
					// The item takes the current strings. Overwriting TestResult elements
					// afterwards does not change rows already added.
					lvPatternList.Items.Add (new ListViewItem (TestResult)) ;
					foreach (OnePattern op in result.PatternArray)
					{
						// StepNumbers is never reset, so step numbering continues across results.
						StepNumbers ++ ;
						for (int i = 0 ; i < TestResult.Length ; i ++)
							TestResult[i] = "-" ;
						// on remet les entrées
						for (int i = 0 ; i < op.InputState.Length ; i ++)
						{
							TestResult [i+1 ] = op.InputState[i].ToString() ;
						}
						// on met les sorties
						for (int i = 0 ; i < op.OutputRelay.Length ; i ++)
						{
							TestResult[TestResult.Length - 8 +i] = op.OutputRelay[i].ToString();
						}

						TestResult[0] = StepNumbers.ToString() ;
						lvPatternList.Items.Add ( new ListViewItem (TestResult)) ;
					}
				}
			}
			// on log elle en fichier texte
			StreamWriter sw = File.CreateText (pFileName) ;
			string Temp = "" ;
			foreach (ListViewItem lv in lvPatternList.Items)
			{
				Temp = "" ;
				foreach (ListViewItem.ListViewSubItem lvi in lv.SubItems)
				{
					// Each cell, including the last, is followed by a tab, so every line ends with
					// a tab.
					Temp = Temp + lvi.Text + "\t"  ;
				}
				sw.WriteLine (Temp) ;
				Thread.Sleep(1) ;
			}
			sw.Flush() ;
			sw.Close() ;
			return true ;
		}
	}
}
