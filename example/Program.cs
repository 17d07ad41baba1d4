/*
 * Builds a mail corpus and a spam corpus from fixed sample texts, then ranks one message taken
 * from the command line against them. It stores both corpora in the given folder and reads them
 * back through CorpusManager. The ranking uses the corpora as read back from disk. It prints the
 * rank, the sender address and each token's probability, adds one to a received-message counter
 * kept in a statistics file, and logs the steps to a log that is closed last.
 */
using System;
using System.Collections;
using System.IO;
using Matador.SpamFighter;
using Matador.SpamFighter.Managers;

namespace Matador.SpamFighter.Example
{
	/// <summary>
	/// Trains a mail and a spam corpus, keeps them in the folder given as first argument and
	/// ranks the message whose subject and body are the next two arguments.
	/// </summary>
	public class Program
	{
		public static void Main(string[] args)
		{
			// With fewer than three arguments it prints the usage line and returns before anything
			// is written to disk.
			if (args.Length < 3) {
				Console.WriteLine("usage: dotnet run --project example -- <folder> <subject> <body>");
				return;
			}
			string folder = args[0];
			// The folder must exist before LogManager and the saves below write into it;
			// CreateDirectory does nothing if it is already there.
			Directory.CreateDirectory(folder);
			LogManager log = new LogManager(folder);

			BayesianCorpus mail = Train(
				"Hi team, the meeting agenda for Monday is attached. Please review the project report.",
				"The project report is ready. Let us discuss it at the meeting on Monday, team.",
				"Thanks for the report. The meeting notes and the project plan are attached.");
			BayesianCorpus spam = Train(
				"Buy cheap pills now! Cheap viagra, cheap pills, free offer. Click http://pills.example.com/buy",
				"Free offer: cheap viagra and cheap pills. Buy now, limited offer, click here.",
				"Cheap pills, cheap viagra! Free shipping on every offer. Buy now.");

			string mailFile = Path.Combine(folder, "mail.corpus");
			string spamFile = Path.Combine(folder, "spam.corpus");
			CorpusManager.SaveCorpus(mail, mailFile);
			CorpusManager.SaveCorpus(spam, spamFile);
			// Reloading right after saving makes the ranking below run on the corpora as read back
			// from disk.
			mail = CorpusManager.LoadCorpus(mailFile);
			spam = CorpusManager.LoadCorpus(spamFile);
			log.LogMessage("Corpora saved and loaded: " + mail.Sources + " mail, " + spam.Sources + " spam sources");

			// The bracketed address in this Received header is what SenderIP reports; the tests
			// expect the same for their header.
			Message msg = new Message("1", "example", "someone@example.org", "me@example.org", args[1],
				"Received: from mx.example.org [192.0.2.25]", args[2], null);
			ContentFilter.ProcessMessage(ref msg, mail, spam);
			Console.WriteLine("SpamRank: " + msg.SpamRank);
			Console.WriteLine("SenderIP: " + msg.SenderIP);
			foreach (DictionaryEntry token in msg.MessageTokensProbabilities) {
				Console.WriteLine("  " + token.Key + " = " + token.Value);
			}

			string statsFile = Path.Combine(folder, "statistics.txt");
			// Load, increment and save means the counter grows by one on each run.
			Stats stats = Statistics.LoadStatistics(statsFile);
			stats.MessagesReceived++;
			Statistics.SaveStatistics(statsFile, stats);
			Console.WriteLine("Messages received: " + stats.MessagesReceived);

			log.LogMessage("Ranked \"" + msg.Subject + "\" at " + msg.SpamRank);
			// Close comes after the last LogMessage because it appends the closing line.
			log.Close();
		}

		/// <summary>
		/// Each body becomes a message with only a body, which is tokenized against one shared
		/// empty corpus and then counted into bc. The rank that processing computes is ignored;
		/// only the extracted tokens are used.
		/// </summary>
		private static BayesianCorpus Train(params string[] bodies)
		{
			BayesianCorpus bc = new BayesianCorpus();
			bc.Initialize();
			BayesianCorpus none = new BayesianCorpus();
			none.Initialize();
			foreach (string body in bodies) {
				Message msg = new Message(null, null, null, null, null, "", body, null);
				ContentFilter.ProcessMessage(ref msg, none, none);
				ContentFilter.AddMessageToCorpus(msg, ref bc);
			}
			return bc;
		}
	}
}
