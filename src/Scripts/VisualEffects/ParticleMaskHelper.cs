/*
 * Each frame, keeps a target object active only while the parent's anchored y plus this element's
 * anchored y lies strictly between m_bottomValue and m_topValue. For example, 100 + (-20) = 80 is
 * shown when the bounds are 0 and 200. If the parent is not a RectTransform, nothing changes.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class ParticleMaskHelper : MonoBehaviour
{
	#pragma warning disable
	[SerializeField]
	private GameObject m_targetGameObject;
	[SerializeField]
	private int m_topValue;
	[SerializeField]
	private int m_bottomValue;


	private RectTransform m_rectTransform;
	private RectTransform m_parentTransform;

	private void Start()
	{
		m_rectTransform = transform as RectTransform;
		m_parentTransform = transform.parent as RectTransform;
	}

	private void Update()
	{
        if (m_parentTransform != null)
        {
            if (
                m_parentTransform.anchoredPosition.y + m_rectTransform.anchoredPosition.y < m_topValue
            &&  m_parentTransform.anchoredPosition.y + m_rectTransform.anchoredPosition.y > m_bottomValue)
            {
                m_targetGameObject.SetActive(true);
            }
            else
            {
                m_targetGameObject.SetActive(false);
            }
        }
	}
}
