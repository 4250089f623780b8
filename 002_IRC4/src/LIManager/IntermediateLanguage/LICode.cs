namespace IRC4.LIManager.IntermediateLanguage
{
	using IRC4.Structures ;

	/// <summary>
	/// Instruction mapping
	/// </summary>
	public class LICode
	{
		public LIWord BEGINRLY	;
		public LIWord LDA		;
		public LIWord LDAN		;
		public LIWord AND		;
		public LIWord NAND		;
		public LIWord OR		;
		public LIWord NOR		;
		public LIWord BEGINEQ	;
		public LIWord ENDEQ		;
		public LIWord BEGINVOTE	;
		public LIWord ENDVOTE	;
		public LIWord ANDEQ		;
		public LIWord OREQ		;
		public LIWord NENDEQ	;
		public LIWord ENDRLY	;
		public LIWord CONFTIME	;
		public LIWord LATCH		;
		// in memory only
		public LIWord INVERTER	;
	}
}
