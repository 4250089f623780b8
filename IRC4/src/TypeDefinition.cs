namespace IRC4
{
	// list de message
	public delegate void MessageIHMManager (string Message, bool Error) ;
}
