/// <summary>
/// Result of scanning one lane: distance to, and the next obstacle, if any.
/// </summary>
public class BattlefieldScan
{
    public float m_Distance;
    public IGridElement m_NextObstacle;

    public BattlefieldScan(float distance, IGridElement nextObstacle)
    {
        m_Distance = distance;
        m_NextObstacle = nextObstacle;
    }
}
