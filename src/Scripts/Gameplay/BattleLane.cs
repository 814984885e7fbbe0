/*
 * Tracks the grid elements on one lane, plus the unit in the player slot. Units, and reservations
 * held for units, are added and removed here. When a unit is added, the reservations made for it
 * are dropped. GetNextObstacleInLane finds the closest element ahead of a unit along Z, and lets
 * enemies fall back to the player slot. CalcLaneEnemyCount counts enemy units, and both of these
 * scans prune units whose objects were destroyed. IsSpaceToSpawn checks that nothing lies beyond a
 * threshold derived from the spawn line, lane size and hero position.
 */
using System.Collections.Generic;
using UnityEngine;

public class BattleLane
{
    public List<IGridElement> GridElementsOnLane
    {
        // Returns the lane's own list instance, so changes made by callers alter the lane itself.
        get { return m_enemysOnLane; }
    }

    public GEUnit m_PlayerSlot;

    private List<IGridElement> m_enemysOnLane = new List<IGridElement>();

    /// <summary>
    /// Picks, among the elements counted as in front, the one with the smallest Z distance; e.g.
    /// with the unit at 10 and candidates at 12 and 15, the one at 12 wins.
    /// </summary>
    public IGridElement GetNextObstacleInLane(GEUnit element)
    {
        IGridElement retVal = null;
        float minDistance = float.PositiveInfinity;
        List<IGridElement> invalidElements = new List<IGridElement>();

        foreach (IGridElement item in m_enemysOnLane)
        {
            if (item != element && IsOtherInFrontOfElement(element, item))
            {
                if (minDistance > Mathf.Abs(element.GetZPosition() - item.GetZPosition()))
                {
                    retVal = item;
                    minDistance = Mathf.Abs(element.GetZPosition() - item.GetZPosition());
                }
            }
            else if (item is GEUnit)
            {
                // Unity's overloaded equality reports destroyed objects as null, which catches
                // units destroyed without being removed from the lane.
                if ((item as GEUnit) == null || (item as GEUnit).gameObject == null)
                {
                    invalidElements.Add(item);
                }
            }
        }

        // Removal happens after the loop because changing a list while enumerating it throws.
        foreach (IGridElement invalidElement in invalidElements)
        {
            RemoveElementFromLane(invalidElement);
        }

        // Enemies with nothing in front target the player slot, but the player-slot unit never
        // targets itself.
        if (retVal == null && element.Stats.IsPlayersEnemy && element != m_PlayerSlot)
        {
            retVal = m_PlayerSlot;
        }

        return retVal;
    }

    /// <summary>
    /// Compares edges, using half of each element's size: for enemies, the other counts when its
    /// low-Z edge is below the unit's high-Z edge; for others, it must be a GEUnit whose high-Z
    /// edge is above the unit's low-Z edge.
    /// </summary>
    private bool IsOtherInFrontOfElement(GEUnit element, IGridElement other)
    {
        if (element.Stats.IsPlayersEnemy)
        {
            // Example: unit at 10 with size 2 has its edge at 11; another at 11 with size 2 has
            // its edge at 10, and 10 < 11 counts it.
            return (other.GetZPosition() - other.GetSize() / 2.0f) < (element.GetZPosition() + element.GetSize() / 2.0f);
        }
        else
        {
            // Non-unit elements such as reservations never count as obstacles for non-enemy units.
            return (other is GEUnit) && (other.GetZPosition() + other.GetSize() / 2.0f) > (element.GetZPosition() - element.GetSize() / 2.0f);
        }
    }

    public void AddElementToLane(IGridElement element)
    {
        if (element is GEUnit)
        {
            List<IGridElement> elementsToRemove = new List<IGridElement>();

            foreach (IGridElement item in m_enemysOnLane)
            {
                // Reservations are matched by reference to the unit being added, so a unit's
                // arrival replaces the placeholders made for it.
                if (item is GEReservation && (item as GEReservation).ReservatedFor == element)
                {
                    elementsToRemove.Add(item);
                }
            }

            foreach (IGridElement elementToRemove in elementsToRemove)
            {
                m_enemysOnLane.Remove(elementToRemove);
            }
        }

        // The Contains check keeps an element from being listed twice.
        if (!m_enemysOnLane.Contains(element))
        {
            m_enemysOnLane.Add(element);
        }
    }

    public void RemoveElementFromLane(IGridElement element)
    {
        m_enemysOnLane.Remove(element);
    }

    /// <summary>
    /// Reservations and other non-unit elements are skipped, and destroyed units are pruned instead
    /// of counted.
    /// </summary>
    public int CalcLaneEnemyCount()
    {
        int retVal = 0;

        List<IGridElement> invalidElements = new List<IGridElement>();

        foreach (IGridElement item in m_enemysOnLane)
        {
            if (item is GEUnit)
            {
                GEUnit unit = item as GEUnit;
                if (unit == null || unit.gameObject == null)
                {
                    invalidElements.Add(item);
                }
                else if (unit.Stats.IsPlayersEnemy)
                {
                    retVal++;
                }
            }
        }

        foreach (IGridElement invalidElement in invalidElements)
        {
            RemoveElementFromLane(invalidElement);
        }

        return retVal;
    }

    public bool IsSpaceToSpawn()
    {
        // Threshold = SpawnLine - 1.5 * lane size + hero Z; e.g. 20 - 1.5 * 2 + 5 = 22, so any
        // element beyond Z 22 blocks spawning.
        float zPosition = Root.Instance.Balancing.SpawnLine - 1.5f * Root.Instance.Balancing.m_LaneSize + Root.Instance.Registry.GetMonoBehaviour<CoreGameplay>().Hero.GetZPosition();

        foreach (IGridElement element in m_enemysOnLane)
        {
            if (element.GetZPosition() > zPosition)
            {
                return false;
            }
        }

        // An empty lane always leaves space.
        return true;
    }
}
