/*
 * Ultimate skill: fires 'HolySmite', empties the ultimate charge and queues a target refresh
 * followed by a damage step.
 */
using System.Collections.Generic;

public class SkillHeroSeraphimHolySmite : BaseSkill
{    
    public SkillHeroSeraphimHolySmite(GEUnit unit) : base(unit)
    {
    }

    protected override void StartSkillLogic()
    {
        m_unit.SetAnimatorTrigger("HolySmite");
        // Spends the whole charge at start; the damage step then adds some back.
        m_unit.Stats.CurrentUltiloadAmount = 0.0f;

        m_logicSteps.Clear();
        // Targets are fetched again when this step runs, so damage hits the enemies present then.
        m_logicSteps.Enqueue(FindTargets);
        m_logicSteps.Enqueue(StepDoDamage);

        m_unit.CurrentTargets = new List<GEUnit>();
        m_unit.CurrentTargets = GetEnemyTargets();
    }

    public override void InitWithParams (Dictionary<string, float> parameters, System.Collections.Generic.List<string> friendImpacts, System.Collections.Generic.List<string> enemyImpacts, int skillLevel)
    {
        base.InitWithParams(parameters, friendImpacts, enemyImpacts, skillLevel);
    }

    public void FindTargets()
    {
        m_unit.CurrentTargets = GetEnemyTargets();
    }

    private void StepDoDamage()
    {
        DoImpact();
        // Unlike the other Seraphim steps, this one has no null check on m_unit.
        m_unit.Stats.CurrentUltiloadAmount += m_ultimateBonus + UnityEngine.Random.Range(-10, 10);
    }
}
