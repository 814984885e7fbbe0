using System.Collections.Generic;
using UnityEngine;
using SAC.Shared.Enums;

public class MeleeBeholderAttack : RangeBaseAttack
{
    private List<LineConnector> m_attackRays;
    private GEUnit m_target;

    public MeleeBeholderAttack(GEUnit unit) : base(unit)
    {
        m_attackRays = new List<LineConnector>();
        LineConnector[] links = m_unit.GetComponentsInChildren<LineConnector>(true);
        foreach (LineConnector link in links)
        {
            if (link.m_EndPosition == null)
            {
                m_attackRays.Add(link);
            }
        }
    }

    protected override void StartSkillLogic()
    {
        base.StartSkillLogic();

        List<GEUnit> targets = DIContainer.Targeting.GetTargets(SkillTargetType.Random_OneNearestEnemy, m_unit, null, false);
        m_target = targets.Count > 0 ? targets[0] : null;

        //Have to do this AFTER we did the RangeBaseAttack part, since we need our updated m_target to compare
        //if the current target can be hit or not
        if (m_target == null)
        {
            return;
        }
        m_unit.transform.LookAt(m_target.transform);
        foreach (LineConnector beam in m_attackRays)
        {
            beam.m_EndPosition = m_target.UnitBodyTransform;
        }

        m_logicSteps.Clear();
        m_logicSteps.Enqueue(DoImpact);
    }
}
