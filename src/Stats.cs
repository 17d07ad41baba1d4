namespace Matador.SpamFighter
{
	/// <summary>
	/// Contains Counter Structure for stats
	/// </summary>
	public class Stats
	{
		/// <summary>
		/// All Messages arrived
		/// </summary>
		public int MessagesReceived;
		/// <summary>
		/// All Spam-Messages catched 
		/// </summary>
		public int SpamCatched;
		/// <summary>
		/// Spam-Messages uncatched
		/// </summary>
		public int SpamUncatched;
		/// <summary>
		/// False positive classifications
		/// </summary>
		public int FalsePositives;
	}
}
