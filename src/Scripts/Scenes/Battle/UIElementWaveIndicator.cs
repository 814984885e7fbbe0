/*
 * Shows progress through a stage's waves as a row of boxes. RefreshState gives each box a state by
 * comparing its index with the zero-based current wave and the wave count. When the current wave
 * is flagged done, it also asks the loot display from Root's registry to show the next preview.
 */
using UnityEngine;

public class UIElementWaveIndicator : MonoBehaviour
{
    [SerializeField]
    private System.Collections.Generic.List<WaveIndicatorBox> m_waveBoxes;
    [SerializeField]
    private System.Collections.Generic.List<GameObject> m_waveLines;
    [SerializeField]
    private BattleUILootDisplay m_lootDisplay;

    [SerializeField]
    private GameObject m_waveIndicatorGameObject;

    private Root m_root;

    private void Awake()
    {
        m_root = Root.Instance;
    }

    public void RefreshState(int currentWave, int maxWaves, bool currentDone = false)
    {
        for (int i = 0; i < m_waveBoxes.Count; i++)
        {
            // Tested first, so boxes beyond the wave count are hidden even when the current wave
            // index is larger.
            if (i >= maxWaves)
            {
                m_waveBoxes[i].SetState(WaveIndicatorBoxState.None);
            }
            else if (i < currentWave)
            {
                m_waveBoxes[i].SetState(WaveIndicatorBoxState.Done);
            }
            else if (i > currentWave)
            {
                m_waveBoxes[i].SetState(WaveIndicatorBoxState.ToDo);
            }
            else
            {
                m_waveBoxes[i].SetState(currentDone ? WaveIndicatorBoxState.CurrentDone : WaveIndicatorBoxState.Current);
            }
        }
        if (currentDone)
        {
            // Looked up in Root's registry on each call, using the Root cached in Awake. Root must
            // therefore exist when a done state is reported.
            m_root.Registry.GetMonoBehaviour<BattleUILootDisplay>().ShowNextPreview(currentWave);
        }
    }
}
