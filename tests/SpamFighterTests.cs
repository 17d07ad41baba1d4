/*
 * xUnit tests for tokenizing and ranking messages, for adding and removing messages from a corpus,
 * and for saving corpora, statistics and the log. Empty and Learn build corpora from plain bodies,
 * and Process runs ContentFilter.ProcessMessage and hands the result back. The persistence tests
 * write into a temporary folder.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Matador.SpamFighter;
using Matador.SpamFighter.Managers;
using Xunit;

namespace Matador.SpamFighter.Tests
{
	public class SpamFighterTests
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so each test gets its own temporary directory.
		/// </summary>
		private readonly string folder = Directory.CreateTempSubdirectory().FullName;

		/// <summary>
		/// Every message carries the same Received header, so the expected SenderIP is always
		/// 192.0.2.17.
		/// </summary>
		private static Message NewMessage(string subject, string body, string htmlBody = null)
		{
			return new Message("id", "store", "sender@example.org", "owner@example.org", subject,
				"Received: from mx.example.org [192.0.2.17] by mail.example.org", body, htmlBody);
		}

		private static BayesianCorpus Empty()
		{
			BayesianCorpus bc = new BayesianCorpus();
			bc.Initialize();
			return bc;
		}

		/// <summary>
		/// ProcessMessage works on a ref parameter; returning the local gives the processed message
		/// back to the caller.
		/// </summary>
		private static Message Process(Message msg, BayesianCorpus mail, BayesianCorpus spam)
		{
			ContentFilter.ProcessMessage(ref msg, mail, spam);
			return msg;
		}

		/// <summary>
		/// Bodies are tokenized against empty corpora so their tokens are not skewed by any
		/// ranking; each body adds one source.
		/// </summary>
		private static BayesianCorpus Learn(BayesianCorpus bc, params string[] bodies)
		{
			foreach (string body in bodies) {
				Message msg = Process(NewMessage(null, body), Empty(), Empty());
				ContentFilter.AddMessageToCorpus(msg, ref bc);
			}
			return bc;
		}

		[Fact]
		public void ProcessMessageExtractsTokensAndRanksAgainstCorpora()
		{
			// Spam sees "cheap" and "pills" four times each, and mail sees "meeting" twice.
			BayesianCorpus spam = Learn(Empty(), "cheap pills cheap pills", "cheap pills cheap pills");
			BayesianCorpus mail = Learn(Empty(), "meeting agenda", "meeting notes");
			Message msg = Process(NewMessage("Cheap offer", "cheap pills for the meeting",
				"<p style=\"color:red\"><!-- hidden --><a href=\"http://shop.example.com/buy\">Click</a></p><style>b {font-weight:bold}</style>"), mail, spam);

			Assert.Equal("192.0.2.17", msg.SenderIP);
			foreach (string token in new[] { "http://shop.example.com/buy", "color:red", "SUBJECT@@Cheap", "Click", "pills" }) {
				Assert.True(msg.MessageTokens.ContainsKey(token), token);
			}
			foreach (string token in new[] { "hidden", "href", "bold" }) {
				Assert.False(msg.MessageTokens.ContainsKey(token), token);
			}
			// Only tokens known to the corpora are kept, and they are expected in alphabetical
			// order.
			Assert.Equal(new[] { "cheap", "meeting", "pills" }, msg.MessageTokensProbabilities.Keys);
			// "meeting" occurs only in mail, so its probability is expected to be exactly 0.01,
			// and the overall rank 0.99 to nine places.
			Assert.Equal(0.01, (double)msg.MessageTokensProbabilities["meeting"]);
			Assert.Equal(0.99, msg.SpamRank, 9);
		}

		[Fact]
		public void TokensTooRareToCountLeaveTheRankNeutral()
		{
			// One "cheap" in mail and three "pills" in spam are too few to count, whereas four
			// occurrences in the first test were enough. With no token kept, the rank stays at
			// 0.5.
			Message msg = Process(NewMessage("Hello", "cheap pills"), Learn(Empty(), "cheap"), Learn(Empty(), "pills pills pills"));
			Assert.Empty(msg.MessageTokensProbabilities);
			Assert.Equal(0.5, msg.SpamRank);
		}

		[Fact]
		public void TokensHoldingPipeComeBackWhole()
		{
			// Splitting on spaces yields "price|list" and "price|offer"; four copies give them
			// enough counts, and the pipe must survive the round trip through the corpus.
			string body = "price|list price|offer";
			BayesianCorpus spam = Learn(Empty(), body, body, body, body);
			Message msg = Process(NewMessage(null, body), Empty(), spam);
			Assert.Equal(new[] { "price|list", "price|offer" }, msg.MessageTokensProbabilities.Keys);
		}

		[Fact]
		public void NearNeutralTokenIsNotPickedBeforeStrongOnes()
		{
			// There are 17 candidates: 16 tokens seen 9000 times in spam only, and "neutral" seen
			// at close rates in both corpora (3000 of 10000 against 1500 of 10001). Exactly 16
			// picks are expected, none of them "neutral".
			BayesianCorpus spam = Empty(), mail = Empty();
			spam.Sources = 10000;
			mail.Sources = 10001;
			spam.Corpus["neutral"] = 3000;
			mail.Corpus["neutral"] = 1500;
			string body = "neutral";
			// Runs from 'a' to 'p', giving 16 suffixes.
			for (char c = 'a'; c < 'a' + 16; c++) {
				spam.Corpus["viagra" + c] = 9000;
				body += " viagra" + c;
			}
			Message msg = Process(NewMessage(null, body), mail, spam);
			Assert.Equal(16, msg.MessageTokensProbabilities.Count);
			Assert.False(msg.MessageTokensProbabilities.ContainsKey("neutral"));
		}

		[Fact]
		public void CommentsAndStyleBlocksAreRemovedOneByOne()
		{
			// The expected keys keep "color:red" from the head style block but nothing from the
			// second one, and no words from either comment.
			Message msg = Process(NewMessage(null, null,
				"<html><!-- header --><head><style>p {color:red}</style></head><body>Cheap pills <!-- footer --> here <style>b {font-weight:bold}</style></body></html>"),
				Empty(), Empty());
			// Copying into a SortedList makes the comparison independent of the table's own
			// ordering.
			Assert.Equal(new[] { "Cheap", "color:red", "here", "pills" }, new SortedList(msg.MessageTokens).Keys);
		}

		[Fact]
		public void AddAndRemoveMessageChangeTheCounts()
		{
			// After one body there is one source, and "spam" is counted twice.
			BayesianCorpus bc = Learn(Empty(), "spam spam offer");
			Assert.Equal(1, bc.Sources);
			Assert.Equal(2, bc.Corpus["spam"]);
			Assert.NotNull(bc.LastUpdated);

			Message msg = Process(NewMessage(null, "spam offer"), Empty(), Empty());
			ContentFilter.AddMessageToCorpus(msg, ref bc);
			Assert.Equal(3, bc.Corpus["spam"]);
			Assert.Equal(2, bc.Corpus["offer"]);
			Assert.Equal(2, bc.Sources);

			// Removing "spam offer offer" lowers "spam" from 3 to 2 and "offer" from 2 to 0, which
			// drops the key. Sources go from 2 to 1.
			msg = Process(NewMessage(null, "spam offer offer"), Empty(), Empty());
			ContentFilter.RemoveMessageFromCorpus(msg, ref bc);
			Assert.Equal(2, bc.Corpus["spam"]);
			Assert.False(bc.Corpus.ContainsKey("offer"));
			Assert.Equal(1, bc.Sources);
		}

		[Fact]
		public void CorpusIsSavedAndLoaded()
		{
			string file = Path.Combine(folder, "spam.corpus");
			BayesianCorpus bc = Learn(Empty(), "cheap pills cheap");
			CorpusManager.SaveCorpus(bc, file);

			BayesianCorpus loaded = CorpusManager.LoadCorpus(file);
			Assert.Equal(1, loaded.Sources);
			// LastUpdated is expected to survive the round trip unchanged.
			Assert.Equal(bc.LastUpdated, loaded.LastUpdated);
			Assert.Equal(2, loaded.Corpus.Count);
			Assert.Equal(2, loaded.Corpus["cheap"]);
		}

		[Fact]
		public void LoadCorpusGivesAnEmptyCorpusForMissingOrUnmarkedFiles()
		{
			string file = Path.Combine(folder, "plain.corpus");
			// A bare Hashtable without the version entry loads like a missing file, as an empty
			// corpus.
			Serialize(file, new Hashtable { { "cheap", 4 } });
			foreach (string name in new[] { Path.Combine(folder, "missing.corpus"), file }) {
				BayesianCorpus bc = CorpusManager.LoadCorpus(name);
				Assert.Equal(0, bc.Sources);
				Assert.Empty(bc.Corpus);
			}
		}

		[Fact]
		public void LoadCorpusRefusesOtherTypes()
		{
			string file = Path.Combine(folder, "other.corpus");
			// A table that holds the version key with an ArrayList value makes LoadCorpus throw
			// instead.
			Serialize(file, new Hashtable { { "#@MATADOR.CORPUS.VERSION@#", new ArrayList { 1 } } });
			Assert.Throws<SerializationException>(() => CorpusManager.LoadCorpus(file));
		}

		private static void Serialize(string file, object graph)
		{
			using (FileStream fs = File.Create(file)) {
				new BinaryFormatter().Serialize(fs, graph);
			}
		}

		[Fact]
		public void StatisticsAreSavedAndLoaded()
		{
			string file = Path.Combine(folder, "stats.txt");
			// A missing statistics file yields all four counters at zero.
			Stats zero = Statistics.LoadStatistics(file);
			Assert.Equal(new[] { 0, 0, 0, 0 }, new[] { zero.MessagesReceived, zero.SpamCatched, zero.SpamUncatched, zero.FalsePositives });

			Statistics.SaveStatistics(file, new Stats { MessagesReceived = 7, SpamCatched = 4, SpamUncatched = 2, FalsePositives = 1 });
			Stats stats = Statistics.LoadStatistics(file);
			Assert.Equal(new[] { 7, 4, 2, 1 }, new[] { stats.MessagesReceived, stats.SpamCatched, stats.SpamUncatched, stats.FalsePositives });
		}

		[Fact]
		public void LogIsWrittenInTheFolder()
		{
			LogManager log = new LogManager(folder);
			log.LogMessage("hello");
			log.Close();
			// The log file has a fixed name inside the folder, and each line ends with " - "
			// followed by the message, with the closing line last.
			string[] lines = File.ReadAllLines(Path.Combine(folder, "MatadorSpamFighter.log"));
			Assert.Equal(2, lines.Length);
			Assert.EndsWith(" - hello", lines[0]);
			Assert.EndsWith(" - Closing Log File", lines[1]);
		}
	}
}
