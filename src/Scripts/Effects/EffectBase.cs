/*
 * Drives a renderer-based visual effect over time. Start may schedule the object's destruction
 * after m_Lifetime, then picks a mode from m_ProgressType. In Progress mode, each
 * ProgressControllerData entry's "_PRG" shader value climbs at its own speed once its delay has
 * passed. In Fade mode, one renderer's "_PRG" value ramps up and back down across the lifetime.
 * Each entry's StartOffset is changed in place and serves as that entry's running progress value.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class ProgressControllerData
{
    public Renderer  FX;
    public float     StartOffset;
    public float     Speed;
    public float     Scale;
    public float     Delay;
}

public class EffectBase : MonoBehaviour
{
	public float						m_Lifetime;
	public ProgressType					m_ProgressType;
	public List<ProgressControllerData>	m_DataSets;
	public Renderer						m_Renderer;
	public float						m_FadeTime;

    void Start()
    {
        // The timed destroy is skipped when a Projectile component is on the same object, so such
        // effects need another way to end.
        if(m_Lifetime > 0 && gameObject.GetComponent<Projectile>() == null)
        {
            Destroy(gameObject, m_Lifetime);
        }

        if (m_ProgressType == ProgressType.Progress) {
            foreach( ProgressControllerData item in m_DataSets) {
                // "_Scale" is set on every entry before the progress coroutine starts, so a null
                // FX here fails in Start even though the coroutine skips null entries.
                item.FX.material.SetFloat( "_Scale", item.Scale );
            }

            StartCoroutine(RunShaderValueProgress());
        }
        else if (m_ProgressType == ProgressType.Fade) {
            StartCoroutine(RunFadingProgress());
        }
    }

    IEnumerator RunShaderValueProgress()
    {
        bool finished = false;
        float timer = 0;
        while (!finished)
        {
            timer += Time.deltaTime;

            finished = true;

            foreach (ProgressControllerData dataSet in m_DataSets)
            {
                if (dataSet.FX == null)
                    continue;

                // The loop keeps running while any non-null entry is at or below 2. Example:
                // StartOffset 0, Speed 1, Delay 0.5 goes past 2 at about 2.5 seconds.
                if (dataSet.StartOffset <= 2)
                {
                    finished = false;
                    if (timer > dataSet.Delay)
                    {

                        dataSet.StartOffset += dataSet.Speed * Time.deltaTime;
                        dataSet.FX.material.SetFloat("_PRG", dataSet.StartOffset);
                    }
                }
            }

            yield return null;
        }
    }

    IEnumerator RunFadingProgress()
    {
        // A fade time of zero or less ends the coroutine at once, so this path neither fades nor
        // destroys the object.
        if(m_FadeTime <= 0)
        {
            yield break;
        }

        float timer = 0;
        while (timer < m_Lifetime)
        { 

            // Example with lifetime 3 and fade 1: the value rises 0 to 1 over the first second,
            // stays put until second 2, then falls as (3 - t) / 1.
            if (timer <= m_FadeTime)
            {
                m_Renderer.material.SetFloat("_PRG", timer / m_FadeTime);
            }
            else if(timer > m_Lifetime - m_FadeTime)
            {
                m_Renderer.material.SetFloat("_PRG", (m_Lifetime - timer) / m_FadeTime);
            }

            timer += Time.deltaTime;

            yield return null;
        }

        Destroy(gameObject);
    }

    public void SetScale(int dataIndex, float scaleValue)
    {
		// dataIndex must be a valid index into m_DataSets.
		m_DataSets[dataIndex].FX.material.SetFloat("_Scale", scaleValue);	
	}

	public void SetLifeTime( float time) {
		m_Lifetime = time;
	}
}
