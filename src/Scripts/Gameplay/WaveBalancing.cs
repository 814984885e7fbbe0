/*
 * Holds an inspector-edited list of waves, each pairing a wave setup with a list of unit strings.
 */
using System.Collections.Generic;
using UnityEngine;

public class WaveBalancing : MonoBehaviour
{
    [SerializeField]
    private List<Wave> m_waves;

    public List<Wave> Waves { get { return m_waves; } }
}

[System.Serializable]
public class Wave
{
    public WaveSetup m_WaveSetup;
    public List<string> m_units;
}
