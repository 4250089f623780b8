namespace IRC4.Structures
{
	using System;
	/// <summary>
	/// holding an inversion map
	/// </summary>
	[Serializable]
	public struct InvMAP
	{
		/// <summary>
		/// Bit n corresponds to raw line n.
		/// </summary>
		public ulong RawBus ;
		/// <summary>
		/// Bit n corresponds to OC line n.
		/// </summary>
		public ushort OCBus ;
	}
}
