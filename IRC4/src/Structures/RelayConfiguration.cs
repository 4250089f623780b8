namespace IRC4.Structures
{
	using System.Collections ;

	/// <summary>
	/// Relay configuration definition
	/// </summary>
	[System.Serializable]
	public struct RelayConfiguration
	{
		/// <summary>
		/// Tells whether the relay carries a logic equation or acts as a reset.
		/// </summary>
		public LogicalType LogicType ;
		public byte RelayNumber ;

		public string OutputTag ;
		public bool Latch ;
		/// <summary>
		/// Limited to a byte, so the range is 0 to 255.
		/// </summary>
		public byte ConfTime ;
		public bool RLY_INV ;

		// parsed informations
		public string LogicExpression ;
		/// <summary>
		/// Holds the instructions encoded from LogicExpression.
		/// </summary>
		public ArrayList LICodeArray ;
		// raw equation analysed !
		public ArrayList EquationBuffer ;
		// check if configuration has a problem
		public bool RelayConfigurationNOK ;
		// use or not in the logic
		public bool NotUsed ;
		// that can be set when another relay as the same equation and is using it !
		// permit to avoid to reallocate Step that are THE SAME for two different relays !
		public bool IsLinked ;
		/// <summary>
		/// Symbols referenced by LogicExpression.
		/// </summary>
		public ArrayList UsedSymbols ;
	}
}
