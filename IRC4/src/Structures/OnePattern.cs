namespace IRC4.Structures 
{
	using System.Collections ;
	/// <summary>
	/// la structure pour la génération de pattern
	/// </summary>
	public struct  OnePattern
	{
		/// <summary>
		/// Characters for the inputs, in the same order as UsedSymbol.
		/// </summary>
		public char [] InputState ;
		/// <summary>
		/// At most eight entries are written, one per relay column.
		/// </summary>
		public char [] OutputRelay ;
	}
	/// <summary>
	/// resultat de la génération de patterns
	/// </summary>
	public struct PatternResult
	{
		/// <summary>
		/// Symbol names used as column headers in the pattern file.
		/// </summary>
		public ArrayList UsedSymbol ;
		public ArrayList PatternArray ;
	}
}
