using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Matador.SpamFighter.Managers
{
	/// <summary>
	/// Helper class to maintain Bayesian Corpus.
	/// </summary>
	public class CorpusManager
	{
		private const string CORPUS_VERSION		=	"#@MATADOR.CORPUS.VERSION@#";
		private const string CORPUS_SOURCES		=	"#@MATADOR.CORPUS.SOURCES@#";
		private const string CORPUS_UPDATED		=	"#@MATADOR.CORPUS.LASTUPDATED@#";

		/// <summary>
		/// Standard Constructor
		/// </summary>
		public CorpusManager()
		{
		}
		
		/// <summary>
		/// Read a Bayesian Corpus from a given file
		/// </summary>
		/// <param name="Filename">Absolute path to corpus file</param>
		/// <returns>Hashtable with all corpus entries</returns>
		public static BayesianCorpus LoadCorpus(string Filename)
		{
			BayesianCorpus bc = new BayesianCorpus();

			if (File.Exists(Filename)) {
				using FileStream fs = new FileStream(Filename,FileMode.Open, FileAccess.Read); 
				
				BinaryFormatter bf = new BinaryFormatter();
				bf.Binder = new CorpusBinder();
				Hashtable ht = (Hashtable)bf.Deserialize (fs);

				if (ht.Count > 0) {
					if (ht.ContainsKey (CORPUS_VERSION)) {
						// Metadata entries share the Hashtable with the tokens. They are read and
						// then removed, so Corpus holds token counts only.
						bc.Sources = Int32.Parse (ht [CORPUS_SOURCES].ToString ());
						try {
							bc.LastUpdated = ht [CORPUS_UPDATED].ToString ();
						}
						catch (Exception) {
							// A missing or null timestamp falls back to the load time.
							bc.LastUpdated = DateTime.Now.ToString ();
						}
						ht.Remove (CORPUS_SOURCES);
						ht.Remove (CORPUS_UPDATED);
						ht.Remove (CORPUS_VERSION);
						bc.Corpus = ht;
					}
					else {
						// A file without the version marker is discarded and an empty corpus is
						// used instead.
						bc.Initialize ();
					}
				}
				else {
					bc.Initialize();
				}
			}
			else {
				bc.Initialize();
			}
			return bc;
		}

		/// <summary>
		/// Save a BayesianCorpus to the given file for reuse
		/// </summary>
		/// <param name="bc">BayesianCorpus structure with Corpus data</param>
		/// <param name="Filename">Absolute path to Corpus file</param>
		public static void SaveCorpus(BayesianCorpus bc, string Filename)
		{
			// The clone keeps the metadata keys out of the live corpus. Add throws if a token
			// already uses one of those key names.
			Hashtable ht = (Hashtable)bc.Corpus.Clone();
			ht.Add (CORPUS_VERSION, 1);
			ht.Add (CORPUS_SOURCES, bc.Sources);
			ht.Add (CORPUS_UPDATED, bc.LastUpdated);

			FileStream fs = new FileStream(Filename, FileMode.Create, FileAccess.Write);
			BinaryFormatter bf = new BinaryFormatter();
			bf.Serialize (fs, ht);
			fs.Close();
		}

		/// <summary>
		/// Restricts deserialization of corpus files to the types a corpus consists of
		/// </summary>
		private sealed class CorpusBinder : SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				Type type = Type.GetType(typeName + ", " + assemblyName);
				// Only the types a saved corpus holds may be deserialized. Anything else aborts
				// the load with an exception.
				if (type == typeof(Hashtable) || type == typeof(string) || type == typeof(int) || type == typeof(object[])) {
					return type;
				}
				throw new SerializationException("Unexpected type in corpus file: " + typeName);
			}
		}
	}
}
