using System;

namespace Matador.SpamFighter
{
	/// <summary>
	/// Class contains configuration data of MatadorSpamFighter
	/// </summary>
	[Serializable]
	public class Config
	{
		/// <summary>
		/// Both flags default to false, and the blacklist array defaults to null, until they are
		/// set.
		/// </summary>
		private bool _checkDnsBlacklist;
		private bool _checkTrustedList;
		/// <summary>
		/// Each entry pairs a query URL with the responses it treats as allowed.
		/// </summary>
		private BlacklistEntry[] _dnsBlacklist;

		/// <summary>
		/// Standard Constructor for Configuration Class
		/// </summary>
		public Config()
		{
		}

	    /// <summary>
	    /// If True, DNSBL-matches will add to the spamscore
	    /// </summary>
	    public bool CheckDnsBlacklist
	    {
	        // Read when scoring decides whether sender DNSBL matches count.
	        get
	        {
	            return _checkDnsBlacklist;
	        }
	        set
	        {
	            _checkDnsBlacklist = value;
	        }
	    }

	    /// <summary>
	    /// If True, entries on the trusted list will count as not spam
	    /// </summary>
	    public bool CheckTrustedList
	    {
	        get
	        {
	            return _checkTrustedList;
	        }
	        set
	        {
	            _checkTrustedList = value;
	        }
	    }

	    /// <summary>
	    /// Array of configurated Blacklists
	    /// </summary>
	    public BlacklistEntry[] DnsBlacklist
	    {
	        get
	        {
	            return _dnsBlacklist;
	        }
	        set
	        {
	            _dnsBlacklist = value;
	        }
	    }
	}
}
