using System;
using System.IO;

namespace Matador.SpamFighter
{
	/// <summary>
	/// Collection of statistic handling Methods
	/// </summary>
	public class Statistics
	{
		/// <summary>
		/// Standard Constructor
		/// </summary>
		public Statistics()
		{
		}

		/// <summary>
		/// Save Statistical Data
		/// </summary>
		/// <param name="Filename"></param>
		/// <param name="stats"></param>
		public static void SaveStatistics(string Filename, Stats stats)
		{
			// The four counters are stored on one line, separated by "@". LoadStatistics reads
			// them back in this same order.
			string strContent = stats.MessagesReceived + "@" 
				+ stats.SpamCatched + "@" + 
				stats.SpamUncatched + "@" + 
				stats.FalsePositives;
			
			using (StreamWriter file = new StreamWriter(Filename))
			{
				file.WriteLine(strContent);
			}
		}

		/// <summary>
		/// Load Statistical Data, create new entry if not existant
		/// </summary>
		/// <param name="Filename">Filename to use (Absolute Path)</param>
		/// <returns>Stats if entry is successfully loaded</returns>
		public static Stats LoadStatistics(string Filename)
		{
			Stats stats = new Stats();
			if (File.Exists(Filename)) {
				using (StreamReader file = new StreamReader(Filename)) {
					// An empty file, fewer than four fields or a field that is not a number makes
					// this throw rather than fall back to zero.
					string[] contentSplit = file.ReadLine().Split("@".ToCharArray());
					
					stats.MessagesReceived = Int32.Parse(contentSplit[0]);
					stats.SpamCatched = Int32.Parse(contentSplit[1]);
					stats.SpamUncatched = Int32.Parse(contentSplit[2]);
					stats.FalsePositives = Int32.Parse(contentSplit[3]);
				}
			}
			else {
				stats.MessagesReceived = 0;
				stats.SpamCatched = 0;
				stats.SpamUncatched = 0;
				stats.FalsePositives = 0;
			}
			
			return stats;
		}
	}
}
