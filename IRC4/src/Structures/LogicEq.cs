namespace IRC4.Structures
{
	using System.Collections ;
  
	// informations concerning 1 équation
	[System.Serializable]
	public struct LogicEq
	{
		// Position de début de l'équation dans l'expression
		public int Start ;
		// Position de fin de l'équation dans l'expression
		public int End ;
		// Ecriture de l'équation
		public string Equation ;
		// si l'équation débute par OR NOR AND NAND
		public string OperatorBeforeEq ;
		// code généré de l'équation
		public ArrayList LIArray ;
		// types de l'équation
		public bool IsVote ;
		// si vote nombre de vote
		public byte MinTrueVote ;
		/// <summary>
		/// Set from the syntax check of the equation.
		/// </summary>
		public bool SyntaxOK ;
		// liste des sous Equations
		public ArrayList SubEquations ;
	}

}
