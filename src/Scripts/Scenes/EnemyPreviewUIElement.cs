using Chimera.UI;
using UnityEngine;

public class EnemyPreviewUIElement : BaseUIElement
{
    [SerializeField]
    private EnemyInfoPopup m_enemyInfoPopup = null;


    #region Initialization

    protected override void Awake()
    {
        base.Awake();
        
        if (m_root != null)
        {
            m_root.Registry.AddMonoBehaviour(this);
        }
    }

    #endregion

    /// <summary>
    /// Triggers the initialization of a enemy info popup by a enemy.
    /// </summary>
    /// <param name="enemyData"> Specifies the current enemy data shown. </param>
    public void InitializeInfoPopup(EnemyData enemyData, Vector3 enemyBlindPosition)
    {
        m_enemyInfoPopup.Initialize(enemyData);


        // Move the enemy info popup to the correct position
        m_enemyInfoPopup.transform.position = new Vector2(enemyBlindPosition.x, enemyBlindPosition.y);
        var infoPopupPosition = m_enemyInfoPopup.gameObject.GetComponent<RectTransform>();

        if (infoPopupPosition != null)
        {
            infoPopupPosition.anchoredPosition = new Vector2(infoPopupPosition.anchoredPosition.x + 55f, infoPopupPosition.anchoredPosition.y - 55f);
        }
        
    }


}
