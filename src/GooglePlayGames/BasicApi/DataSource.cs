/*
 * Chooses between a cached-or-network read and a network-only read.
 */
namespace GooglePlayGames.BasicApi {
	public enum DataSource {
		ReadCacheOrNetwork,
		ReadNetworkOnly,
	}
}
