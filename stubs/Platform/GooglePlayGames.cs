// Stand-in for the Google Play Games plugin for Unity (GooglePlayGames.*) and for the Android Play services
// types its declaration files name (Com.Google.Android.Gms.*), plus Unity's ILocalUser
// (UnityEngine.SocialPlatforms) that the sign-in goes through; Activate makes Play Games Social.Active.
// Nobody is ever signed in: Authenticate calls back with failure, and there is no ID token.
using System;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		void Authenticate(Action<bool, string> callback);
	}
}

namespace GooglePlayGames
{
	using GooglePlayGames.BasicApi;
	using UnityEngine.SocialPlatforms;

	public class PlayGamesPlatform : ISocialPlatform
	{
		private static PlayGamesPlatform _instance;
		private readonly PlayGamesLocalUser _localUser = new PlayGamesLocalUser();

		public static bool DebugLogEnabled { get; set; }

		private readonly PlayGamesClientConfiguration _configuration;

		public static PlayGamesPlatform Instance
		{
			get
			{
				if (_instance == null) _instance = new PlayGamesPlatform(new PlayGamesClientConfiguration.Builder().Build());
				return _instance;
			}
		}

		private PlayGamesPlatform(PlayGamesClientConfiguration configuration)
		{
			_configuration = configuration;
		}

		/// <summary> Sets up the instance with this configuration (the first call wins, as in the plugin). </summary>
		public static void InitializeInstance(PlayGamesClientConfiguration configuration)
		{
			if (_instance == null) _instance = new PlayGamesPlatform(configuration);
		}

		/// <summary> Makes Play Games the active social platform (Social.localUser is then its local user). </summary>
		public static PlayGamesPlatform Activate()
		{
			UnityEngine.Social.Active = Instance;
			return Instance;
		}

		public ILocalUser localUser { get { return _localUser; } }

		public void SignOut()
		{
		}

		/// <summary> The signed-in player's ID token: nobody is signed in, so there is none. </summary>
		public string GetIdToken()
		{
			return string.Empty;
		}
	}

	public class PlayGamesLocalUser : ILocalUser
	{
		internal PlayGamesLocalUser()
		{
		}

		/// <summary> Sign-in never succeeds here: the callback reports failure. </summary>
		public void Authenticate(Action<bool, string> callback)
		{
			if (callback != null) callback(false, "Google Play Games: not signed in (stand-in, no Play services).");
		}

		public string GetIdToken()
		{
			return string.Empty;
		}
	}
}

namespace GooglePlayGames.OurUtils
{
	public static class PlatformUtils
	{
		/// <summary> Play Games is present, so sign-in is tried (and fails in Authenticate). </summary>
		public static bool Supported { get { return true; } }
	}
}

namespace GooglePlayGames.BasicApi
{
	/// <summary> What the game asks of Play Games sign-in (email, server auth code, ID token). </summary>
	public struct PlayGamesClientConfiguration
	{
		private PlayGamesClientConfiguration(Builder builder)
		{
			RequireEmail = builder.requireEmail;
			RequireServerAuthCode = builder.requireServerAuthCode;
			RequireIdToken = builder.requireIdToken;
		}

		public bool RequireEmail { get; private set; }
		public bool RequireServerAuthCode { get; private set; }
		public bool RequireIdToken { get; private set; }

		public class Builder
		{
			internal bool requireEmail, requireServerAuthCode, requireIdToken;

			public Builder RequestEmail()
			{
				requireEmail = true;
				return this;
			}

			public Builder RequestServerAuthCode(bool forceRefresh)
			{
				requireServerAuthCode = true;
				return this;
			}

			public Builder RequestIdToken()
			{
				requireIdToken = true;
				return this;
			}

			public PlayGamesClientConfiguration Build()
			{
				return new PlayGamesClientConfiguration(this);
			}
		}
	}

	// Named only by the plugin's declaration files (internaltypes.cs), which nothing calls.
	public enum CommonStatusCodes
	{
	}

	public class PlayerStats
	{
	}
}

namespace GooglePlayGames.BasicApi.Multiplayer
{
	// Named only by invitation_received_delegate.cs, which nothing calls.
	public class Invitation
	{
	}
}

namespace GooglePlayGames.Native.PInvoke
{
	// Named only by internaltypes.cs, which nothing calls.
	public class PlatformConfiguration
	{
	}

	public interface TokenClient
	{
	}
}

namespace Com.Google.Android.Gms.Common.Api
{
	// Named only by GPGS-internals.cs (generated declarations), which nothing calls.
	public class Status
	{
	}

	public class GoogleApiClient
	{
	}

	public class PendingResult<R>
	{
	}
}

namespace Com.Google.Android.Gms.Games.Stats
{
	// Named only by GPGS-internals.cs, which nothing calls.
	public class Stats_LoadPlayerStatsResultObject
	{
	}
}
