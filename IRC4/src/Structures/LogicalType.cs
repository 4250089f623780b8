namespace IRC4.Structures
{
	/// <summary>
	/// Define the type of logic element RELAY USE.
	/// </summary>
	public enum LogicalType
	{
		/// <summary>
		/// Values 0 and 1 are fixed numbers, so stored configurations depend on them.
		/// </summary>
		RLY_LOGIC = 0,
		RLY_RESET = 1
	} ;
}
