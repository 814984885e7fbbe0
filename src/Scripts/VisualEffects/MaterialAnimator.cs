using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Animates values of a material during runtime with the help of a curve.
/// </summary>
public class MaterialAnimator : MonoBehaviour
{
    [Serializable]
    private class MaterialProperty
    {
        /// <summary>
        /// The animation curve the animation is based on.
        /// </summary>
        public AnimationCurve ValueCurv;

        /// <summary>
        /// The name of the property that will be changed.
        /// </summary>
        public string ShaderVariable = string.Empty;

        /// <summary>
        /// Enables / Disables the Keyword equally named with ShaderVariable
        /// </summary>
        public bool isKeyword;

        /// <summary>
        /// If Enable the Keyword enable otherwise disable it
        /// </summary>
        public bool enable;
    }

    /// <summary>
    /// The speed of the ShaderProperty animation.
    /// </summary>
    [SerializeField]
    private float m_animationSpeed = 1f;

    /// <summary>
    /// If true, the animation starts automatically.
    /// </summary>
    [SerializeField]
    private bool m_autoStart = true;

    /// <summary>
    /// List of shader properties used and their animation curves.
    /// </summary>
    [SerializeField]
    private List<MaterialProperty> m_materialProperties;

    [SerializeField]
    private List<MaterialProperty> m_endAnimation;

    /// <summary>
    /// Timing Offset to shift the Animation to play.
    /// </summary>
    [SerializeField]
    private float m_animationOffset;

    /// <summary>
    /// Call on inspector to preview the end characteristics of the animation.
    /// </summary>
    [SerializeField]
    private bool m_previewEnd;

    /// <summary>
    /// Call on inspector to preview the start
    /// </summary>
    [SerializeField]
    private bool m_previewStart;

    /// <summary>
    /// The indexed fx material.
    /// </summary>
    private List<Material> m_fxMaterial;

    /// <summary>
    /// The currently running animation coroutine.
    /// </summary>
    private Coroutine m_propertyAnimatorCoroutine;

    private Renderer m_renderer;

    /// <summary>
    /// Get the fx material of the MeshRenderer upon Start.
    /// </summary>
    private void Start()
    {
        m_renderer = gameObject.GetComponent<Renderer>();
        if (m_renderer != null)
        {
            m_fxMaterial = new List<Material>(m_renderer.materials);
        }

        if (m_autoStart)
        {
            CallStartAnimation();
        }

        CheckForInitialValues();
    }

    private void CheckForInitialValues()
    {
        foreach (MaterialProperty materialProperty in m_materialProperties)
        {
            if (materialProperty.ShaderVariable == "_Alpha" && m_renderer != null)
            {
                for (int i = 0; i < m_renderer.materials.Length; i++)
                {
                    var material = m_renderer.materials[i];
                    if (material != null && material.HasProperty("_Alpha"))
                    {
                        if (material.GetFloat("_Alpha") <= 0.01f)
                        {
                            m_renderer.enabled = false;
                        }
                    }
                }
            }
        }
    }

    private void Update()
    {
        if (m_previewEnd)
        {
            CallEndAnimation();
        }

        if (m_previewStart)
        {
            CallStartAnimation();
        }
    }

    /// <summary>
    /// Animate all shader properties depending on their animation curves.
    /// </summary>
    /// <returns></returns>
    private IEnumerator PropertyAnimator(List<MaterialProperty> materialProperty)
    {
        if (m_fxMaterial == null)
        {
            yield break;
        }

        var changeTimer = m_animationOffset * m_animationSpeed;
        var animDuration = 0f;
        foreach (var property in materialProperty)
        {
            animDuration = Mathf.Max(animDuration, property.ValueCurv.keys[property.ValueCurv.length-1].time);
            if (property.isKeyword)
            {
                SetKeywords(property.ShaderVariable, property.enable);
            }
                
        }

        while (changeTimer < animDuration)
        {
            changeTimer += Time.deltaTime*m_animationSpeed;
            foreach (var property in materialProperty)
            {
                var changeCurve = property.ValueCurv;
                if (changeTimer - Time.deltaTime*m_animationSpeed >= changeCurve.keys[property.ValueCurv.length - 1].time) 
                    continue;

                var curveValue = changeCurve.Evaluate(changeTimer);
                if (property.ShaderVariable == "_Alpha")
                {
                    if (Mathf.Abs(curveValue) <= 0.01f && m_renderer.enabled)
                    {
                        m_renderer.enabled = false;
                    }
                    else if (Mathf.Abs(curveValue)> 0.01f &&
                             !m_renderer.enabled)
                    {
                        m_renderer.enabled = true;
                    }
                }
                for (int materialIndex = 0; materialIndex < m_fxMaterial.Count; materialIndex++)
                {
                    m_fxMaterial[materialIndex].SetFloat(property.ShaderVariable, curveValue);
                }
            }
            yield return null;
        }
    }

    /// <summary>
    /// Starts the PropertyAnimator coroutine to animate all shader properties.
    /// </summary>
    public void CallEndAnimation()
    {
        m_propertyAnimatorCoroutine = StartCoroutine(PropertyAnimator(m_endAnimation));
        m_previewEnd = false;
    }
    public void CallStartAnimation()
    {
        m_propertyAnimatorCoroutine = StartCoroutine(PropertyAnimator(m_materialProperties));
        m_previewStart = false;
    }

    private void SetKeywords(string KeywordName, bool Enable)
    {
        for (int materialIndex = 0; materialIndex < m_fxMaterial.Count; materialIndex++)
        {
            if(Enable)
                m_fxMaterial[materialIndex].EnableKeyword(KeywordName);
            else
                m_fxMaterial[materialIndex].DisableKeyword(KeywordName);
        }
    }

    /// <summary>
    /// Stops the PropertyAnimator coroutine and resets all shader properties.
    /// </summary>
    public void ResetAnimation()
    {
        if (m_propertyAnimatorCoroutine != null)
        {
            StopCoroutine(m_propertyAnimatorCoroutine);
        }

        for (int i = 0; i < m_materialProperties.Count; i++)
        {
            Reset(m_materialProperties[i]);
        }
    }

    /// <summary>
    /// Resets all shader properties to the start values of its animation curves.
    /// </summary>
    private void Reset(MaterialProperty materialProperty)
    {
        if (m_fxMaterial == null || m_autoStart || materialProperty == null)
        {
            return;
        }

        var propCurve = materialProperty.ValueCurv;

        for (int materialIndex = 0; materialIndex < m_fxMaterial.Count; materialIndex++)
        {
            m_fxMaterial[materialIndex].SetFloat(materialProperty.ShaderVariable,
                                                 propCurve.Evaluate(0));
        }
    }
}
