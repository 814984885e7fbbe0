/*
 * Provides a test bench for unit prefabs, drawn with immediate-mode GUI. The left column has one
 * button per listed prefab. Clicking one spawns it at the origin under this object and replaces
 * any unit spawned before. The right column drives the spawned unit's Animator through triggers,
 * bools, a clamped Speed float and a cycling RandomSeed integer. The top of the right-hand area
 * holds time-scale controls. Space or the Pause button toggles between 0 and the last scale chosen
 * with the up/down buttons. Every frame, Update keeps a moving unit pinned at the origin.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitTester : MonoBehaviour
{
    [SerializeField]
    private SACAssetProvider m_assetProvider;

    [SerializeField]
    private List<GameObject> m_unitsToTest;

    public Transform DummyTarget;

    private GameObject m_currentUnit;

    private Animator m_unitAnimator;

    private float m_buttonWidth = 150;

    private float m_buttonHeight = 35;

    /// <summary>
    /// Scale to restore when resuming; it starts at 1 and is updated only by the up/down buttons.
    /// </summary>
    private float m_tempTimescale = 1;

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            UnPause();
        }

        CheckUnitPosition();
    }

    private void OnGUI()
    {
        if (GUI.Button(new Rect(Screen.width - (m_buttonWidth * 2), 0, m_buttonWidth, m_buttonHeight), "Timescale down"))
        {
            // Steps by 0.1 and clamps to the range 0 to 1, e.g. 1.0 becomes 0.9 and 0.05 becomes
            // 0.
            Time.timeScale = Mathf.Clamp(Time.timeScale - 0.1f, 0, 1);
            m_tempTimescale = Time.timeScale;
        }

        if (GUI.Button(new Rect(Screen.width - (m_buttonWidth * 2), m_buttonHeight, m_buttonWidth, m_buttonHeight), "Timescale up"))
        {
            Time.timeScale = Mathf.Clamp(Time.timeScale + 0.1f, 0, 1);
            m_tempTimescale = Time.timeScale;
        }

        // The label follows the current time scale, so it reads Resume while paused.
        if (GUI.Button(new Rect(Screen.width - (m_buttonWidth * 2), m_buttonHeight * 2, m_buttonWidth, m_buttonHeight), Time.timeScale > 0 ? "Pause (Space)" : "Resume (Space)"))
        {
            UnPause();
        }

        // Only non-null entries advance the row index, so null list entries leave no gap in the
        // column.
        int unitIndex = 0;

        foreach (GameObject testUnit in m_unitsToTest)
        {
            if (testUnit != null)
            {
                if (GUI.Button(new Rect(0, m_buttonHeight * unitIndex, m_buttonWidth, m_buttonHeight), testUnit.name))
                {
                    if (m_currentUnit != null)
                    {
                        // The previous unit is destroyed first, so at most one tested unit exists
                        // at a time.
                        Destroy(m_currentUnit);
                    }

                    m_currentUnit = Instantiate(testUnit, Vector3.zero, Quaternion.identity) as GameObject;
                    m_currentUnit.transform.parent = transform;

                    // The Animator is searched in children as well, because it can sit below the
                    // prefab root.
                    m_unitAnimator = m_currentUnit.GetComponentInChildren<Animator>();
                }

                unitIndex++;
            }
        }

        int buttonRow = 0;

        if (m_currentUnit != null)
        {
            if (GUI.Button(new Rect(Screen.width - m_buttonWidth, m_buttonHeight * buttonRow, m_buttonWidth, m_buttonHeight), "Play Melee"))
            {
                m_unitAnimator.SetTrigger("MeleeAttack");
            }

            buttonRow++;

            // Only units whose name contains this text get the shoot toggle; clones keep the
            // prefab name as a prefix, so Contains still matches.
            if (m_currentUnit.name.Contains("Khukuri"))
            {
                bool isShooting = m_unitAnimator.GetBool("Shoot");

                if (GUI.Button(new Rect(Screen.width - m_buttonWidth, m_buttonHeight * buttonRow, m_buttonWidth, m_buttonHeight), isShooting ? "Stop Shoot" : "Prepare Shoot"))
                {
                    m_unitAnimator.SetBool("Shoot", !isShooting);
                }

                buttonRow++;
            }

            if (GUI.Button(new Rect(Screen.width - m_buttonWidth, m_buttonHeight * buttonRow, m_buttonWidth, m_buttonHeight), "Play Ranged"))
            {
                m_unitAnimator.SetTrigger("RangeAttack");
            }

            // Advancing by two leaves an empty row as a visual gap between button groups.
            buttonRow += 2;

            if (GUI.Button(new Rect(Screen.width - m_buttonWidth, m_buttonHeight * buttonRow, m_buttonWidth, m_buttonHeight), "Speed up"))
            {
                // Speed moves in steps of 0.1 within 0 to 1, the same range as the time scale.
                m_unitAnimator.SetFloat("Speed", Mathf.Clamp(m_unitAnimator.GetFloat("Speed") + 0.1f, 0, 1));
            }

            buttonRow++;

            if (GUI.Button(new Rect(Screen.width - m_buttonWidth, m_buttonHeight * buttonRow, m_buttonWidth, m_buttonHeight), "Slow down"))
            {
                m_unitAnimator.SetFloat("Speed", Mathf.Clamp(m_unitAnimator.GetFloat("Speed") - 0.1f, 0, 1));
            }

            buttonRow += 2;

            if (GUI.Button(new Rect(Screen.width - m_buttonWidth, m_buttonHeight * buttonRow, m_buttonWidth, m_buttonHeight), "Play Hit"))
            {
                m_unitAnimator.SetTrigger("Hit");
            }

            buttonRow++;

            if (GUI.Button(new Rect(Screen.width - m_buttonWidth, m_buttonHeight * buttonRow, m_buttonWidth, m_buttonHeight), "Play Die"))
            {
                m_unitAnimator.SetBool("Die", true);
            }

            buttonRow += 2;

            // The label shows the value the click will set, cycling 0, 1, 2; e.g. a current value
            // of 2 gives (2 + 1) % 3 = 0.
            int curryRandomSeed = m_unitAnimator.GetInteger("RandomSeed");
            curryRandomSeed = (curryRandomSeed + 1) % 3;

            if (GUI.Button(new Rect(Screen.width - m_buttonWidth, m_buttonHeight * buttonRow, m_buttonWidth, m_buttonHeight), "Set RandomSeed to " + curryRandomSeed))
            {
                m_unitAnimator.SetInteger("RandomSeed", curryRandomSeed);
            }
        }
    }

    private void UnPause()
    {
        // Exact comparison works because pausing always writes exactly 0.
        if (Time.timeScale == 0)
        {
            Time.timeScale = m_tempTimescale;
        }
        else
        {
            Time.timeScale = 0;
        }
    }

    private void CheckUnitPosition()
    {
        // While the animator speed is above zero the unit is reset to the origin every frame, so
        // it plays in place instead of leaving the view.
        if (m_currentUnit != null && m_unitAnimator != null && m_unitAnimator.GetFloat("Speed") > 0)
        {
            m_currentUnit.transform.position = Vector3.zero;
        }
    }
}
