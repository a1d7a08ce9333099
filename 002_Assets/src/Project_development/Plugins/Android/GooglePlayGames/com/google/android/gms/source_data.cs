namespace GooglePlayGames.BasicApi
{
    /// <summary>
    /// Where to read the data from and where to write the data to.
    /// </summary>
    public enum DataSource
    {
        /// <summary>
        /// Get data from cache/disk.  If no data is on the cache, make a network call.
        /// </summary>
        ReadCacheOrNetwork = 0, 
        /// <summary>
        /// Only make a network data call.  This reads data from the network only.
        /// </summary>
        ReadNetworkOnly = 1
    }
}
