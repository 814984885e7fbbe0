/*
 * Mob skill that fires the Jump animator trigger and queues a single step, which applies impacts
 * and adds ultimate load offset by -10 to +9.
 */
using UnityEngine;

public class SkillMonsterTalicusJump : BaseMobSkill
{

	#region Constructors

	public SkillMonsterTalicusJump (GEUnit unit) : base(unit)
	{
	}

	#endregion

		
	#region SkillLogic Steps

	protected override void StartSkillLogic()
	{
		base.StartSkillLogic();
		
		m_logicSteps.Clear();
		m_logicSteps.Enqueue(StepDamage);
		
		m_unit.SetAnimatorTrigger("Jump");
	}
	
	
	private void StepDamage()
	{
		DoImpact();
		
		if(m_unit != null)
		{
			m_unit.Stats.CurrentUltiloadAmount += m_ultimateBonus + Random.Range(-10, 10);
		}
	}
	
	#endregion
}
