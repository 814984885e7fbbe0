using UnityEngine;

public static class VisualEffectSettingAccessor
{
	public static readonly string m_ReferenceListPath = "VisualEffects/VisualEffectReferences";
	private static VisualEffectReferences m_visualEffectReferences;

	public static bool TryGetData(string ident, out VisualEffectReferenceData data)
	{
		data = null;
		if (m_visualEffectReferences == null)
		{
			m_visualEffectReferences = Resources.Load(m_ReferenceListPath) as VisualEffectReferences;
		}
		return m_visualEffectReferences != null && m_visualEffectReferences.TryGetData(ident, out data);
	}
}
