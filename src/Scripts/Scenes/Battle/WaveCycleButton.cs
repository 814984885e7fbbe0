/*
 * Shows one circle per balanced wave and a label with the selected wave's setup text. CycleNext
 * moves the selection forward and wraps after the last wave, and CurrentlySelectedWave reads the
 * wave at that index. Start must run first, because cycling indexes into the circles it creates.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WaveCycleButton : MonoBehaviour
{
    [SerializeField]
    private WaveBalancing m_waveBalancing;

    [SerializeField]
    private Circle m_circlePrefab;

    [SerializeField]
    private Transform m_circleGrid;

    [SerializeField]
    private Text m_text;

    private List<Circle> m_circles = new List<Circle>();

    /// <summary>
    /// Serialized starting selection; it must be below the wave count, or Start and
    /// CurrentlySelectedWave index out of range.
    /// </summary>
    [SerializeField]
    private int m_currentIndex;

    public Wave CurrentlySelectedWave
    {
        get { return m_waveBalancing.Waves[m_currentIndex]; }
    }

    private void Start()
    {
        for (int i = 0; i < m_waveBalancing.Waves.Count; ++i)
        {
            var circle = Instantiate(m_circlePrefab);
            circle.transform.SetParent(m_circleGrid);
            circle.transform.localPosition = Vector3.zero;
            circle.transform.localScale = Vector3.one;
            m_circles.Add(circle);
        }

        if (m_waveBalancing.Waves.Count > 0)
        {
            m_circles[m_currentIndex].Active(true);
            m_text.text = m_waveBalancing.Waves[m_currentIndex].m_WaveSetup.ToString();
        }
    }

    public void CycleNext()
    {
        if (m_waveBalancing.Waves.Count <= 0)
            return;

        m_circles[m_currentIndex].Active(false);
        // Wraps around: with 3 circles, index 2 becomes (2 + 1) % 3 = 0.
        m_currentIndex = (m_currentIndex + 1) % m_circles.Count;
        m_circles[m_currentIndex].Active(true);
        m_text.text = m_waveBalancing.Waves[m_currentIndex].m_WaveSetup.ToString();
    }
}
