using System.Collections;
using System.Text.RegularExpressions;

namespace Matador.SpamFighter
{
	/// <summary>
	/// Message encapsulates a e-Mail Message with all needed information
	/// </summary>
	public class Message
	{
		private double						_spamRank;
		private Hashtable					_messageTokens;
		private SortedList					_messageTokensProbabilities;
		private string						_entryId;
		private string						_storeId;
		private string						_sender;
		private string						_senderIp;
		private string						_recipient;	//SMTP-Address of the Mailbox Owner
		private string						_subject;
		private string						_internetHeaders;
		private string						_body;
		private string						_HTMLBody;
		private string						_composedBody;

		/// <summary>
		/// Standard Constructor for Message object
		/// </summary>
		public Message()
		{
		}

		/// <summary>
		/// internetHeaders must not be null, since it goes straight to Regex.Match. A null htmlBody
		/// or body becomes empty text when the two are joined.
		/// </summary>
		public Message (string entryId, string storeId, string sender, string recipient, string subject, string internetHeaders, string body, string htmlBody)
		{
			_entryId	= entryId;
			_storeId	= storeId;
			_sender		= sender;
			_recipient	= recipient;
			_subject	= subject;
			_internetHeaders = internetHeaders;
			_body		= body;
			_HTMLBody	= htmlBody;

			// 0.5 is the neutral rank until ProcessMessage sets one.
			_spamRank	= 0.5;
			_messageTokens = new Hashtable();

			//compose a useful body we can catch tokens in
			_composedBody = htmlBody + "\n" + body;

			// The first dotted quad anywhere in the headers is taken, with octets only loosely
			// checked. With no match, SenderIP is an empty string.
			Regex rgSenderIP	= new Regex(@"\b(([0-2]?\d{1,2}\.){3}[0-2]?\d{1,2})\b");
			_senderIp = rgSenderIP.Match(internetHeaders).Value;
		}

		/// <summary>
		/// Add this message to MessageLists - Condition by Rank?
		/// </summary>
		public void IsSpam()
		{
		}

		#region properties

		/// <summary>
		/// Spamrank of the Message
		/// </summary>
		public double SpamRank
		{
			get
			{
				return _spamRank;
			}
			set
			{
				_spamRank = value;
			}
		}

		/// <summary>
		/// Hashtable tokens contained in the Message
		/// </summary>
		public Hashtable MessageTokens
		{
			get
			{
				return _messageTokens;
			}
			set
			{
				_messageTokens = value;
			}
		}

		/// <summary>
		/// SortedList containing probabilities of contained tokens
		/// </summary>
		public SortedList MessageTokensProbabilities
		{
			get
			{
				return _messageTokensProbabilities;
			}
			set
			{
				_messageTokensProbabilities = value;
			}
		}

		/// <summary>
		/// EntryID of the Message
		/// </summary>
		public string EntryId
		{
			get
			{
				return _entryId;
			}
			set
			{
				_entryId = value;
			}
		}

		/// <summary>
		/// StoreID of the Message
		/// </summary>
		public string StoreId
		{
			get
			{
				return _storeId;
			}
			set
			{
				_storeId = value;
			}
		}

		/// <summary>
		/// Sender 
		/// </summary>
		public string Sender
		{
			get
			{
				return _sender;
			}
			set
			{
				_sender = value;
			}
		}

		/// <summary>
		/// SenderIP - extracted from Headers
		/// </summary>
		public string SenderIP
		{
			get
			{
				return _senderIp;
			}
			set
			{
				_senderIp = value;
			}
		}

		/// <summary>
		/// Recipient
		/// </summary>
		public string Recipient
		{
			get
			{
				return _recipient;
			}
			set
			{
				_recipient = value;
			}
		}

		/// <summary>
		/// Subject of the Message
		/// </summary>
		public string Subject
		{
			get 
			{ 
				return _subject; 
			}
			set
			{
				_subject = value;
			}
		}

		/// <summary>
		/// InternetHeaders of the Message
		/// </summary>
		public string InternetHeaders
		{
			get
			{
				return _internetHeaders;
			}
			set
			{
				_internetHeaders = value;
			}
		}

		/// <summary>
		/// Textbody of the Message
		/// </summary>
		public string Body
		{
			get
			{
				return _body;
			}
			set
			{
				_body = value;
			}
		}

		/// <summary>
		/// HTMLBody of the Message
		/// </summary>
		public string HTMLBody
		{
			get
			{
				return _HTMLBody;
			}
			set
			{
				_HTMLBody = value;
			}
		}

		/// <summary>
		/// Composition of HTMLBody and Body of the Message
		/// </summary>
		public string ComposedBody
		{
			get
			{
				return _composedBody;
			}
			set
			{
				_composedBody = value;
			}
		}
		#endregion
	}
}
