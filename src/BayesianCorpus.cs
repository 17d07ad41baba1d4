using System;
using System.Collections;

namespace Matador.SpamFighter
{
	/// <summary>
	/// BayesianCorpus Structure to hold Corpus data
	/// </summary>
	public struct BayesianCorpus
	{
		/// <summary>
		/// Number of Messages used as Source for Corpus
		/// </summary>
		public int	Sources;
		/// <summary>
		/// DateTime containing last used addmessagesource
		/// </summary>
		public string LastUpdated;
		/// <summary>
		/// Corpus of tokens
		/// </summary>
		public Hashtable Corpus;

		/// <summary>
		/// Initialize a bayesian corpus object
		/// </summary>
		public void Initialize()
		{
			// LastUpdated is left as is. A fresh corpus therefore keeps a null timestamp until
			// something learns into it.
			Sources		= 0;
			Corpus		= new Hashtable();
		}

		/// <summary>
		/// Overload Increment (++) operator
		/// </summary>
		/// <param name="bc">BayesianCorpus to Increment</param>
		/// <returns>BayesianCorpus incremented</returns>
		public static BayesianCorpus operator ++ (BayesianCorpus bc)
		{
			// The struct is passed by value, so only the returned copy has the changed count.
			bc.Sources +=1;
			return bc;
		}

		/// <summary>
		/// Overload Decrement (--) operator
		/// </summary>
		/// <param name="bc">BayesianCorpus to Decrement</param>
		/// <returns>BayesianCorpus decremented</returns>
		public static BayesianCorpus operator -- (BayesianCorpus bc)
		{
			bc.Sources -=1;
			return bc;
		}
	}
}
