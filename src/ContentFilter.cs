using System;
using System.Collections;
using Matador.SpamFighter;
using System.Text.RegularExpressions;

namespace Matador.SpamFighter
{
	/// <summary>
	/// Content-Filtering analyzes content of a e-Mail Message
	/// </summary>
	public class ContentFilter
	{
		/// <summary>
		/// Standard Construction for ContentFilter Object
		/// </summary>
		public ContentFilter()
		{
		}

		/// <summary>
		/// Run Content-Filter and use Bayesian Filtering to process a message against a given corpus
		/// </summary>
		/// <param name="msg">Message to examine</param>
		/// <param name="mail">Mail Corpus to use</param>
		/// <param name="spam">Spam Corpus to use</param>
		public static void ProcessMessage(ref Message msg, BayesianCorpus mail, BayesianCorpus spam)
		{
			//extract tokens from body
			ExtractTokens (ref msg);

			//perform bayesian analysis
			double prob;
			double probDelta;

			//create discrepancyList
			SortedList probList = new SortedList();
			probList.Clear();
			foreach (DictionaryEntry dc in msg.MessageTokens) {
				prob = CalculateTokenSpamProbability (dc.Key.ToString(), spam, mail);
				// Unknown or rare tokens come back as -1 and are skipped here. Tokens at exactly
				// 0.5 carry no evidence and are skipped below.
				if (prob > 0) {	//exclude tokens that do not appear in corpus
									//exclude tokens with probability of 0.5
					if (prob > 0.5) {
						probDelta = prob - 0.5;
					}
					else {
						probDelta = 0.5 - prob;
					}
					if (probDelta != 0) {
						// The delta leads the key in fixed-point form so entries sort by their distance
						// from 0.5, and the token after "|" keeps equal deltas from colliding as keys.
						probList.Add (probDelta.ToString("F15") + "|" + dc.Key.ToString(), prob);
					}
				}
			}
			
			double ProbProduct = 1;	//accumulator: p1 * p2 * p3

			//accumulator 2: (1 - p1) * (1 -p2) * (1 - p3)
			double ProbRemainder = 1;

			//container for discrepanted tokens and their probabilities
			msg.MessageTokensProbabilities = new SortedList();
			
			// At most 16 tokens with the largest distance from 0.5 are combined. With none, both
			// accumulators stay 1 and the rank is 1/(1+1) = 0.5.
			for (int i=1; i<=16; i++) {
				if ((probList.Count - i) < 0) {
					break;
				}
				// Sorted keys compare as strings; the fixed-point deltas sort like numbers, so the
				// last entries hold the largest deltas.
				string key = probList.GetKey(probList.Count - i).ToString();
				string value = key.Split("|".ToCharArray(), 2)[1];
				msg.MessageTokensProbabilities.Add (value, probList[key]);
				ProbProduct *= ((double)probList[key]);
				ProbRemainder *= (1 - (double)probList[key]);
			}

			// The combined rank is the product over product plus remainder, clamped to 0.01..0.99.
			// Example: 0.9 and 0.8 give 0.72 / (0.72 + 0.02) ≈ 0.97.
			msg.SpamRank = Math.Max (0.01, Math.Min (0.99, (ProbProduct / (ProbProduct + ProbRemainder))));
		}

		/// <summary>
		/// Add Message tokens to the given corpus
		/// </summary>
		/// <param name="msg">Message containing Tokens to add</param>
		/// <param name="bc">Corpus to add tokens to</param>
		public static void AddMessageToCorpus (Message msg, ref BayesianCorpus bc)
		{
			ParseCorpus (msg.MessageTokens, ref bc);
		}

		/// <summary>
		/// Remove Message tokens from the given corpus
		/// </summary>
		/// <param name="msg">Message containing Tokens to remove</param>
		/// <param name="bc">Corpus to remove tokens from</param>
		public static void RemoveMessageFromCorpus (Message msg, ref BayesianCorpus bc)
		{
			DeparseCorpus (msg.MessageTokens, ref bc);
		}


		#region Private Methods
		/// <summary>
		/// Extract Tokens from Message composed Bodies
		/// </summary>
		/// <param name="msg">Message containing the Bodies</param>
		private static void ExtractTokens (ref Message msg)
		{
			//remove html comments
			string composedBody		= "" + RemoveHtmlComments(msg.ComposedBody);

			//extract hyperlinks
			Regex rgHyperlinks	= new Regex("http://[\\w-]*[.]*[\\w-]+.[\\w]+([/]+[\\w?&=-_.#]+)*");
			// Links and colours are read before tags are stripped, because they sit inside tag
			// attributes that RemoveHtmlTags would delete.
			MatchCollection mcHyperlinks = rgHyperlinks.Matches (composedBody);
			ParseTokens (mcHyperlinks, ref msg, "");

			//extract colors
			Regex rgColors		= new Regex("([colorCOLOR]{5}:[\\w]+)|(#[0-9abcdefABCDEF]{6})");
			MatchCollection mcColors = rgColors.Matches (composedBody);
			ParseTokens (mcColors, ref msg, "");

			//extract tokens in subject
			//add subject to tokens with prefix "SUBJECT@@"
			if (msg.Subject != null) {
				// Subject tokens take a "SUBJECT@@" prefix, so the same word in the subject and in
				// the body is counted as two separate tokens.
				Regex rgSubject = new Regex("[\\w\\\\*=_|!?$ÀÁÂÃÄÅ"+
					"ÆÇÈÉÊËÌÍÎÏÐÑÒÓÔÕÖØÙÚÛÜÝÞßàáâãäåæçèéêëìíîï"+
					"ðñòóôõöøùúûüýþ¢@-]+");
				MatchCollection mcSubject = rgSubject.Matches (msg.Subject);
				ParseTokens (mcSubject, ref msg, "SUBJECT@@");
			}

			//remove head and style blocks
			composedBody =	RemoveHtmlStyleBlocks (composedBody);

			//remove tags in content-base
			composedBody =	RemoveHtmlTags (composedBody);

			//extract tokens in content
			Regex rgTokens	= new Regex("[\\w\\\\*=_|!?$ÀÁÂÃÄÅ"+
				"ÆÇÈÉÊËÌÍÎÏÐÑÒÓÔÕÖØÙÚÛÜÝÞßàáâãäåæçèéêëìíîï"+
				"ðñòóôõöøùúûüýþ¢@-]+");
			MatchCollection mcTokens = rgTokens.Matches (composedBody);
			ParseTokens (mcTokens, ref msg, "");
		}

		/// <summary>
		/// Extract Tokens from Matches
		/// </summary>
		/// <param name="mc">MatchCollection containing RegEx Matches</param>
		/// <param name="msg">Message to add tokens to</param>
		/// <param name="prefix">String containing a prefix for tokens</param>
		private static void ParseTokens (MatchCollection mc, ref Message msg, string prefix)
		{
			foreach (Match m in mc) {
				if (PassTokenChecks (m.Value)) {
					if (msg.MessageTokens.Contains(prefix + m.Value)) {
						// The Hashtable holds boxed ints, so the value is unboxed, incremented and
						// stored again.
						msg.MessageTokens[prefix + m.Value] = ((int) msg.MessageTokens[prefix + m.Value] + 1);
					}
					else {
						msg.MessageTokens.Add (prefix + m.Value, 1);
					}
				}
			}
		}

		/// <summary>
		/// Add tokens of given Message to Corpus
		/// </summary>
		/// <param name="htMsg">Hashtable containing message tokens</param>
		/// <param name="bc">Corpus to add tokens to</param>
		private static void ParseCorpus (Hashtable htMsg, ref BayesianCorpus bc)
		{
			foreach (DictionaryEntry dc in htMsg) {
			    if (PassTokenChecks(dc.Key.ToString()))
			    {
			        if (bc.Corpus.Contains(dc.Key)) {
			            // Counts add per token. The source count grows by one per message,
			            // whatever its number of tokens.
			            bc.Corpus[dc.Key] = (int) bc.Corpus[dc.Key] + (int) dc.Value;
			        }
			        else {
			            bc.Corpus.Add(dc.Key, dc.Value);
			        }
			    }
			}

			bc.Sources = bc.Sources + 1;
			bc.LastUpdated = System.DateTime.Now.ToString();
		}

		/// <summary>
		/// Remove tokens of given Message from Corpus
		/// </summary>
		/// <param name="htMsg">Hashtable containing tokens</param>
		/// <param name="bc">Corpus to remove tokens from</param>
		private static void DeparseCorpus (Hashtable htMsg, ref BayesianCorpus bc)
		{
			foreach (DictionaryEntry dc in htMsg) {
				if (bc.Corpus.Contains(dc.Key)) {
					// Counts that fall to zero or below remove the token, so the corpus never
					// holds a non-positive count. The source count drops by one even when no token
					// was present.
					int value = (int) bc.Corpus[dc.Key] - (int) dc.Value;
					if (value > 0) {
						bc.Corpus[dc.Key] = value;
					}
					else {
						bc.Corpus.Remove(dc.Key);
					}
				}
			}

			bc.Sources = bc.Sources - 1;
			bc.LastUpdated = System.DateTime.Now.ToString();
		}

		/// <summary>
		/// Pass Token checks to eliminate size-0 and boring tokens
		/// </summary>
		/// <param name="strValue">String with the Token</param>
		/// <returns>True or False</returns>
		private static bool PassTokenChecks (string strValue)
		{
			return ((strValue.Length > 0)
						&&
					(!IsNumber(strValue))
						&&
					(!IsHtmlTag(strValue))
						&&
					(!IsEnded(strValue, "."))
						&&
					(!IsEnded(strValue, "?"))
						&&
					(!IsEnded(strValue, "!"))
					);
		}

		/// <summary>
		/// Bayesian calculate the probability of a given Token to be a spam.
		/// </summary>
		/// <param name="token">String of the Token</param>
		/// <param name="spam">SpamCorpus to use</param>
		/// <param name="mail">MailCorpus to use</param>
		/// <returns>Double with probability</returns>
		private static double CalculateTokenSpamProbability (string token, BayesianCorpus spam, BayesianCorpus mail)
		{
			double GoodProbability	= 0;
			double BadProbability	= 0;
			double Result			= 0.4;
			int GoodCount			= 0;
			int BadCount			= 0;

			//0.4 if not present in corpus
			//0.5 should be ignored as token probability
			
			if (mail.Corpus.Contains (token)) {
				// Good-mail counts are doubled before use, so one good hit weighs like two spam
				// hits. Example: count 3 over 10 sources gives min(1, 6/10) = 0.6.
				GoodCount = 2 * (int) mail.Corpus[token];
				// A corpus holding the token but with 0 sources yields infinity, which Math.Min
				// caps at 1.0.
				GoodProbability = Math.Min (1.0, 
					((double) GoodCount / (double) mail.Sources));
			}
				
			if (spam.Corpus.Contains (token)) {
				BadCount = (int) spam.Corpus[token];
				BadProbability = Math.Min(1.0, 
					((double) BadCount / (double) spam.Sources));
			}
			// Division is only reached when one side is positive, so the denominator is never
			// zero. A token in neither corpus keeps its default of 0.4.
			if ((BadProbability > 0) || (GoodProbability > 0)) {
				Result = BadProbability / (BadProbability + GoodProbability);

				//surpress "0.0" or "1.0"
				Result = Math.Min (0.99, Result);
				Result = Math.Max (0.01, Result);
			}
			
			// A token needs a weighted count over 3 to be scored. Below that, -1 tells
			// ProcessMessage to ignore it.
			if (GoodCount + BadCount > 3) return Result;
			else return -1;
		}

		/// <summary>
		/// Check wether a given string is a number or not
		/// </summary>
		/// <param name="strNumber">Number-String to check</param>
		/// <returns>True or False</returns>
		private static bool IsNumber (string strNumber)
		{
			Regex rgNonNumber = new Regex("[^0-9.-]");
			Regex rgFloat	= new Regex("[0-9]*[.][0-9]*[.][0-9]*");
			Regex rgPhone	= new Regex("[0-9]*[-][0-9]*[-][0-9]*");
			string strFloat		= "^([-]|[.]|[-.]|[0-9])[0-9]*[.]*[0-9]+$";
			string strInteger	= "^([-]|[0-9])[0-9]*$";
			Regex rg		= new Regex("(" + strFloat + ")|(" + strInteger + ")");

			// Strings with two dots or two hyphens, like versions or phone numbers, are not
			// treated as numbers and so stay tokens.
			return (
				(!rgNonNumber.IsMatch(strNumber)) 
													&&
				(!rgFloat.IsMatch(strNumber))
													&&
			    (!rgPhone.IsMatch(strNumber))
													&&
				(rg.IsMatch(strNumber))
				);
		}

		/// <summary>
		/// Check wether a given token is a HTML-Tag or not
		/// </summary>
		/// <param name="strValue">Token-String to check</param>
		/// <returns>True or False</returns>
		private static bool IsHtmlTag (string strValue)
		{
			Regex rg = new Regex("<[/]*([\\w][\\w]*)[^>]*>");
			return rg.IsMatch(strValue);
		}

		/// <summary>
		/// Check wether a given token is a single character or not
		/// </summary>
		/// <param name="strValue">Token-String to check</param>
		/// <returns>True or False</returns>
		private static bool IsSingleLetter (string strValue)
		{
			return (strValue.Length == 1);
		}

		/// <summary>
		/// Strip HTML comments from given text-block
		/// </summary>
		/// <param name="strValue">String to be keept clean</param>
		/// <returns>String cleaned from HTML-Comments</returns>
		private static string RemoveHtmlComments(string strValue)
		{
			Regex rg = new Regex("<!--[\\n\\r\\t\\f\\v\\w\\S\\s]+?-->");
			return rg.Replace(strValue, "");
		}
		
		/// <summary>
		/// Strip Head and Style Blocks from given text-block
		/// </summary>
		/// <param name="strValue">String to be keept clean</param>
		/// <returns>String cleaned from Head and Style Blocks</returns>
		private static string RemoveHtmlStyleBlocks (string strValue)
		{
			Regex rg = new Regex("<[styleSTYLE]+>[\\n\\r\\t\\f\\v\\w\\S\\s]+?</[styleSTYLE]+>");
			return rg.Replace(strValue, "");
		}

		/// <summary>
		/// Strip HTML tags from a given text-block
		/// </summary>
		/// <param name="strValue">String to be keept clean</param>
		/// <returns>String cleaned from HTML tags</returns>
		private static string RemoveHtmlTags (string strValue)
		{
			Regex rg = new Regex("<[!]*[/]*([\\w][\\w]*)[^>]*>");
			return rg.Replace(strValue, "");
		}

		/// <summary>
		/// Check wether a token-string ends with a given mark or not
		/// </summary>
		/// <param name="strValue">String with the Token to check</param>
		/// <param name="end">String with ending characters to check for</param>
		/// <returns>True or false</returns>
		private static bool IsEnded (string strValue, string end)
		{
			// A token is rejected only when it has more than two characters and ends in a single
			// mark. "ok." is dropped, while "ok.." and "a." are kept.
			return ((strValue.Length > 2) 
						&&
					(strValue.Substring(strValue.Length - 1, 1) == end)
						&&
					(strValue.Substring(strValue.Length -2, 1) != end)
					);
		}
		#endregion
	}
}
