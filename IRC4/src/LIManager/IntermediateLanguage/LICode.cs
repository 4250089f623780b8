/*
 * Defines the intermediate-language opcode table: one public LIWord field per instruction, each
 * built from its own byte code, running without gaps from 0x01 to 0x12.
 */
namespace IRC4.LIManager.IntermediateLanguage
{
	using IRC4.Structures ;

	/// <summary>
	/// Instruction mapping
	/// </summary>
	public class LICode
	{
		/// <summary>
		/// These are instance fields, so each new LICode builds its own LIWord objects instead of
		/// sharing one table.
		/// </summary>
		public LIWord BEGINRLY	= new LIWord(0x01);
		public LIWord LDA		= new LIWord(0x02);
		public LIWord LDAN		= new LIWord(0x03);
		public LIWord AND		= new LIWord(0x04);
		public LIWord NAND		= new LIWord(0x05);
		public LIWord OR		= new LIWord(0x06);
		public LIWord NOR		= new LIWord(0x07);
		public LIWord BEGINEQ	= new LIWord(0x08);
		public LIWord ENDEQ		= new LIWord(0x09);
		public LIWord BEGINVOTE	= new LIWord(0x0A);
		public LIWord ENDVOTE	= new LIWord(0x0B);
		public LIWord ANDEQ		= new LIWord(0x0C);
		public LIWord OREQ		= new LIWord(0x0D);
		public LIWord NENDEQ	= new LIWord(0x0E);
		public LIWord ENDRLY	= new LIWord(0x0F);
		public LIWord CONFTIME	= new LIWord(0x10);
		public LIWord LATCH		= new LIWord(0x11);
		// in memory only
		public LIWord INVERTER	= new LIWord(0x12);
	}
}
