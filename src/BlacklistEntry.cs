using System;

namespace Matador.SpamFighter
{
	/// <summary>
	/// Datastructure to configurate an Entry in DNSBL
	/// </summary>
	public struct BlacklistEntry
	{
		/// <summary>
		/// URL of the Sender-IP to check in Blacklist
		/// </summary>
		public string	QueryURL;
		/// <summary>
		/// Array of Strings containing allowed Responses from DNSBL
		/// </summary>
		public string[] AllowedResponses;
	}
}
