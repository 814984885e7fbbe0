/*
 * Wraps one event's balancing data together with its next start timestamp and running time. The
 * time-based properties are recomputed on every read against DIContainer.TimingService's current
 * timestamp, so two reads of the same property can differ. End times come from
 * DIContainer.EventHelper: TimeRemaining passes false and EndTime passes true.
 */
using SAC.Shared.BalancingData;
using System;

public class EventData
{
    private readonly EventBalancingData m_eventBalancingData;
    private readonly long m_nextStartTimestamp;
    private readonly int m_runningTimeInDays;

    public EventData(EventBalancingData eventBalancingData,
                     long nextStartTimestamp,
                     int runningTimeInDays)
    {
        m_nextStartTimestamp = nextStartTimestamp;
        m_runningTimeInDays = runningTimeInDays;
        m_eventBalancingData = eventBalancingData;
    }

    public EventBalancingData EventBalancingData
    {
        get { return m_eventBalancingData; }
    }

    public long NextStartTimestamp
    {
        get { return m_nextStartTimestamp; }
    }

    public int RunningTimeInDays
    {
        get { return m_runningTimeInDays; }
    }

    public TimeSpan TimeRemaining
    {
        get
        {
            // Counts seconds from now to the end timestamp. An end that has already passed gives a
            // negative TimeSpan.
            return TimeSpan.FromSeconds(DIContainer.EventHelper.GetEventEndTimestamp(m_eventBalancingData, false)
                                        - DIContainer.TimingService.GetCurrentTimestamp());

        }
    }

    public int StartsInSeconds
    {
        // Turns negative once the start timestamp has passed, e.g. a start of 1000 and a current
        // time of 1030 gives -30.
        get { return (int)(m_nextStartTimestamp - DIContainer.TimingService.GetCurrentTimestamp()); }
    }

    public bool IsActive
    {
        get { return DIContainer.EventHelper.IsEventActive(m_eventBalancingData); }
    }

    public bool WillBecomeActive
    {
        get
        {
            long can = DIContainer.TimingService.GetCurrentTimestamp();
            // True only while the next start is strictly in the future.
            return m_nextStartTimestamp > can;
        }
    }

    public long EndTime
    {
        get { return DIContainer.EventHelper.GetEventEndTimestamp(m_eventBalancingData, true); }
    }
}
