/*
 * Fills an enemy info popup with the enemy's localized name, its attack and health values, and as
 * many skills as there are label slots. It then rebuilds a single EnemyBlind tile inside the
 * popup's container. Initialize returns without changes when it gets the same enemy object again.
 * It also stops before filling anything when unit, stage or wave balancing data is missing. The
 * tile rebuild runs at the end of the frame through Root.CallDelayed: old children are removed
 * first, then a new tile is made and initialized with the same enemy.
 */
using Chimera.UI;
using TMPro;
using UnityEngine;

public class EnemyInfoPopup : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI m_enemyNameText = null;
    [SerializeField] private TextMeshProUGUI m_enemyAPText = null;
    [SerializeField] private TextMeshProUGUI m_enemyHPText = null;

    [SerializeField] private TextMeshProUGUI[] m_enemySkillNames = null;
    [SerializeField] private TextMeshProUGUI[] m_enemySkillDescriptions = null;

    [SerializeField] private GameObject m_enemyBlindPrefab = null;
    [SerializeField] private Transform m_enemyBlindContainer = null;
    
    private EnemyData m_enemyData;

    public void Initialize(EnemyData enemyData)
    {
        // The object casts force a reference comparison, so pressing the same enemy again keeps
        // the current content and skips rebuilding the tile.
        if ((object)enemyData == (object)m_enemyData)
        {
            return;
        }
        // Stored before the balancing check, so a repeat call with this same object returns at the
        // reference check even if the first call stopped below.
        m_enemyData = enemyData;

        if ((m_enemyData.UnitBalancingData == null) || 
            (m_enemyData.StageBalancingData == null) || 
            (m_enemyData.WaveBalancingData == null))
        {
            return;
        }


        InitializeHeaderText();

        InitializeSkills();

        InitializeBlindPrefab();
    }

    private void InitializeHeaderText()
    {
        m_enemyNameText.text = DIContainer.LocaService.Tr(m_enemyData.UnitBalancingData.LocaId + "_name");
        // The attribute value is rounded to an integer before formatting; Mathf.RoundToInt rounds
        // halves to the even number, so 12.5 gives 12 and 13.5 gives 14.
        m_enemyAPText.text = DIContainer.FormattingHelper.FormatNumberToDK(Mathf.RoundToInt(m_enemyData.AttributeSystem.AttackPower.GetAttributeValue())) + " " + DIContainer.LocaService.Tr("attribute_attackpowerflat");
        m_enemyHPText.text = DIContainer.FormattingHelper.FormatNumberToDK(Mathf.RoundToInt(m_enemyData.AttributeSystem.Health.GetAttributeValue())) + " " + DIContainer.LocaService.Tr("");

    }
    private void InitializeSkills()
    {
        // With no skill list, or an empty one, every name and description label is hidden.
        if ((m_enemyData.UnitBalancingData.MonsterSkill == null || m_enemyData.UnitBalancingData.MonsterSkill.Count < 1))
        {
            foreach (var enemySkillName in m_enemySkillNames)
            {
                enemySkillName.enabled = false;
            }

            foreach (var enemySkillDescription in m_enemySkillDescriptions)
            {
                enemySkillDescription.enabled = false;
            }
            return;
        }

        // The loop runs over the name labels and uses the same index for the descriptions, so the
        // description array must be at least as long. For example, with 3 labels and 2 skills,
        // labels 0 and 1 are filled and label 2 is hidden.
        for (var i = 0; i < m_enemySkillNames.Length; i++)
        {
            if (m_enemyData.UnitBalancingData.MonsterSkill.Count > i)
            {
                // The localization keys are the skill entry with "_name" or "_desc" appended.
                m_enemySkillNames[i].text = DIContainer.LocaService.Tr(m_enemyData.UnitBalancingData.MonsterSkill[i] + "_name");
                m_enemySkillDescriptions[i].text = DIContainer.LocaService.Tr(m_enemyData.UnitBalancingData.MonsterSkill[i] + "_desc");
                m_enemySkillNames[i].enabled = true;
                m_enemySkillDescriptions[i].enabled = true;
            }
            else
            {
                m_enemySkillDescriptions[i].enabled = false;
                m_enemySkillNames[i].enabled = false;
            }
            
        }
        
    }
    private void InitializeBlindPrefab()
    {
        // Function get trigger to early, that the transform is not yet initialized. 
        // For this reason the code is put into the CallDelayed function
        Root.Instance.CallDelayed(new WaitForEndOfFrame(),() =>
        {

            // Walking from the last child keeps the lower indices valid even if a child leaves the
            // container during the loop.
            for (int i = m_enemyBlindContainer.childCount - 1; i >= 0; i--)
            {
                Root.Instance.ReparentAndDestroy(m_enemyBlindContainer.GetChild(i).gameObject);
            }

            // The new tile is initialized before it is parented, so its level text and icon are
            // set up front.
            var clone = Instantiate(m_enemyBlindPrefab);

            EnemyBlind enemyBlind = clone.GetComponent<EnemyBlind>();
            if (enemyBlind != null)
            {
                enemyBlind.Initialize(m_enemyData);
            }

            // The parent is set with the world position kept, and the local scale and position are
            // then reset, so the tile ends up at the container's origin at unit scale.
            clone.transform.SetParent(m_enemyBlindContainer.transform, true);
            clone.transform.localScale = Vector3.one;
            clone.transform.localPosition = Vector3.zero;
        });
    }

}
