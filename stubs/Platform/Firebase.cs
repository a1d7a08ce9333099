// Stand-in for the Firebase Unity SDK (Firebase.App and Firebase.Messaging).
// Dependencies are always available. Messaging hands out one fixed fake registration token, STUB_TOKEN,
// to every TokenReceived handler as it is added (the real SDK delivers it once registered); no message
// ever arrives, so MessageReceived is never raised.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Firebase
{
	public enum DependencyStatus
	{
		Available,
		UnavailableOther
	}

	public class FirebaseApp
	{
		public static DependencyStatus CheckDependencies()
		{
			return DependencyStatus.Available;
		}

		public static Task FixDependenciesAsync()
		{
			return Task.CompletedTask;
		}
	}
}

namespace Firebase.Messaging
{
	public static class FirebaseMessaging
	{
		/// <summary> The registration token of this stand-in: fake, not known to any Firebase project. </summary>
		public const string STUB_TOKEN = "stub-fcm-token-0000000000000000";

		private static readonly List<string> _topics = new List<string>();

#pragma warning disable 67 // no message is ever received in this stand-in
		public static event EventHandler<MessageReceivedEventArgs> MessageReceived;
#pragma warning restore 67

		public static event EventHandler<TokenReceivedEventArgs> TokenReceived
		{
			// The token never changes, so a handler is only ever called once, as it is added.
			add
			{
				if (value != null) value(null, new TokenReceivedEventArgs(STUB_TOKEN));
			}
			remove
			{
			}
		}

		public static void Subscribe(string topic)
		{
			if (!_topics.Contains(topic)) _topics.Add(topic);
		}
	}

	public class TokenReceivedEventArgs : EventArgs
	{
		public TokenReceivedEventArgs(string token)
		{
			Token = token;
		}

		public string Token { get; private set; }
	}

	public class MessageReceivedEventArgs : EventArgs
	{
		public MessageReceivedEventArgs(FirebaseMessage msg)
		{
			Message = msg;
		}

		public FirebaseMessage Message { get; private set; }
	}

	public class FirebaseMessage
	{
		public string From { get; private set; }
		public IDictionary<string, string> Data { get; private set; }
		public FirebaseNotification Notification { get; private set; }
	}

	public class FirebaseNotification
	{
		public string Title { get; private set; }
		public string Body { get; private set; }
	}
}
