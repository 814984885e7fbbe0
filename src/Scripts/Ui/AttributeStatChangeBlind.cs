/*
 * Fills three optional text fields with a localized attribute name and its before and after
 * values, showing zero as a dash.
 */
using System;
using System.Linq.Expressions;

using UnityEngine;
using TMPro;

using UnityEngine.SocialPlatforms.Impl;

public class AttributeStatChangeBlind : MonoBehaviour {

	[SerializeField]
	private TextMeshProUGUI m_txtAttribute;
	[SerializeField]
	private TextMeshProUGUI m_txtStatBefore;
	[SerializeField]
	private TextMeshProUGUI m_txtStatAfterwards;


	public void Initialize(string attribute, float statBefore, float statAfterwards, bool isPercent)
	{
		// A missing text reference is skipped. The localization key is "attribute_" plus the
		// lowercased name, so "Speed" gives "attribute_speed".
		if(m_txtAttribute != null)
			m_txtAttribute.text = DIContainer.LocaService.Tr("attribute_" + attribute.ToLower());
		
		// Zero prints "-" with no percent sign; 12.5 with isPercent prints "12.5%".
		string statBeforeString = statBefore == 0f ? "-" : statBefore.ToString();

		if(isPercent && statBefore != 0f)
			statBeforeString += "%";
		if(m_txtStatBefore != null)
			m_txtStatBefore.text = statBeforeString;

		string statAfterwardsString = statAfterwards == 0f ? "-" : statAfterwards.ToString();

		if(isPercent && statAfterwards != 0f)
			statAfterwardsString += "%";
		if(m_txtStatAfterwards != null)
			m_txtStatAfterwards.text = statAfterwardsString;

	}
	
	
}
