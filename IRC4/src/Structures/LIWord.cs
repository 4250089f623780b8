namespace IRC4.Structures
{
	/// <summary>
	/// Before creating different view, it's important to say
	/// that in the structure words are stored normally
	/// even the argument and instruction reversed stored !
	/// </summary>
	[System.Serializable]
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
	public struct LIWord
	{
		/// <summary>
		/// Explicit layout overlays Word on both bytes: on a little-endian machine Argument is the
		/// low byte and Instruction the high byte.
		/// </summary>
		[System.Runtime.InteropServices.FieldOffset ( 1 ) ]
		public byte		Instruction ;
		[System.Runtime.InteropServices.FieldOffset ( 0 ) ]
		public byte		Argument ;
		[System.Runtime.InteropServices.FieldOffset ( 0 ) ]
		public ushort	Word ;
		/// <summary>
		/// Word is cleared before Instruction is set, because writing Word afterwards would wipe
		/// the instruction byte.
		/// </summary>
		public LIWord (byte CodeInstruction)
		{
			Argument = 0;
			Word = 0;
			Instruction = CodeInstruction ;
		}
	}
}
