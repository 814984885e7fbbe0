/// <summary>
/// Base for expiring caches: a cache counts as expired once more than the lifetime has passed since
/// the last refresh, in the timing service's timestamp units, and it starts at zero, so it is
/// expired until refreshed.
/// </summary>
public class DataCacheBase
{
    private readonly int m_cacheLifetime;
    protected long m_lastCacheRefresh;

    public DataCacheBase(int cacheLifetime)
    {
        m_cacheLifetime = cacheLifetime;
    }

    public bool IsCacheExpired()
    {
        var diffToLastCacheRefresh = DIContainer.TimingService.GetCurrentTimestamp() - m_lastCacheRefresh;
        return diffToLastCacheRefresh > m_cacheLifetime;
    }

    public void UpdateLastCacheRefresh()
    {
        m_lastCacheRefresh = DIContainer.TimingService.GetCurrentTimestamp();
    }

    protected void InvalidateCache()
    {
        // Zero makes the next IsCacheExpired return true, as for a new cache.
        m_lastCacheRefresh = 0;
    }
}
