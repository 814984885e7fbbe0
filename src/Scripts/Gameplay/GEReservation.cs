/*
 * Grid element that stands in for another element: it stores that element and forwards Z position
 * and size queries to it, so it occupies the same place and size.
 */
using UnityEngine;

public class GEReservation : IGridElement
{
    private IGridElement m_reservatedFor;

    public GEReservation(IGridElement reservatedFor)
    {
        SetReservation(reservatedFor);
    }

    public IGridElement ReservatedFor
    {
        get
        {
            return m_reservatedFor;
        }
    }

    public void SetReservation(IGridElement reservatedFor)
    {
        m_reservatedFor = reservatedFor;
    }

    public float GetZPosition()
    {
        return m_reservatedFor.GetZPosition();
    }

    public float GetSize()
    {
        return m_reservatedFor.GetSize();
    }
}
