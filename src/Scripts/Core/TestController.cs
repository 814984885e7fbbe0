/*
 * Test helper that caps the frame rate at 30 and, when a target is set, makes it the only target
 * of the GEUnit on this object.
 */
using System.Collections.Generic;
using UnityEngine;

public class TestController : MonoBehaviour
{
    [SerializeField]
    private GEUnit m_target;

    private GEUnit m_unit;

    public GEUnit CurrentTarget
    {
        get { return m_target; }
    }
 
    // Use this for initialization
    void Start ()
    {
        Application.targetFrameRate = 30;

        m_unit = GetComponent<GEUnit>();

        if(m_target!=null)
            m_unit.CurrentTargets = new List<GEUnit> { m_target };
    }	
}
