/* THIS IS A GENERATED FILE - DO NOT EDIT. */



namespace Com.Google.Android.Gms.Common.Api
{
    public interface Result {
        /// <summary>
        /// Gets the status of the result.
        /// </summary>
        /// <returns>
        /// The return value represents the Status information.
        /// </returns>
        Com.Google.Android.Gms.Common.Api.Status getStatus();
    }
    
    public interface ResultCallback<R>
        where R : Com.Google.Android.Gms.Common.Api.Result
    {
        /// <summary>
        /// Handle the result object returned by the API method.
        /// </summary>
        /// <param name="result">
        /// The Result object returned by API method. This object will not be null.
        /// </param>
        void onResult(R result);
    }
}


namespace Com.Google.Android.Gms.Games.Stats
{
    public interface Stats
    {
        /// <summary>
        /// Get the player's stats.
        /// </summary>
        /// <param name="apiClient">
        /// The apiclient
        /// </param>
        /// <param name="fresh">
        /// If set to <c>true</c> fresh.
        /// </param>
        Com.Google.Android.Gms.Common.Api.PendingResult<Com.Google.Android.Gms.Games.Stats.Stats_LoadPlayerStatsResultObject> loadPlayerStats(Com.Google.Android.Gms.Common.Api.GoogleApiClient apiClient, bool fresh);
    }
    
    public interface Stats_LoadPlayerStatsResult: Com.Google.Android.Gms.Common.Api.Result
    {
        /// <summary>
        /// Get the player stats.
        /// </summary>
        GooglePlayGames.BasicApi.PlayerStats getPlayerStats();
    }
}
