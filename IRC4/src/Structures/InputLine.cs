namespace IRC4.Structures
{
	using System;

	/// <summary>
	/// Input line informations
	/// </summary>
	public enum InputType
	{
		RAW_BUS = 0 ,
		OC_BUS
	}
	[Serializable]
	public struct InputLine
	{
		/// <summary>
		/// Selects whether LineNumber refers to the OC bus or the raw bus.
		/// </summary>
		public InputType InputBus ;
		// if an MPS card have 64 inputs and 16 OCinputs
		// valid values are
		// RAW BUS : 0 <= value <= 63
		// OC  BUS : 0 <= value <= 15
		public byte LineNumber ;
		public string SymbolicName ;
		/// <summary>
		/// A non-zero value sets this line's bit in the inversion map.
		/// </summary>
		public byte NormalState ;
	}
}
