/*
 * Swaps a MeshRenderer's materials for a set chosen by the device class found in the Root
 * registry, once, in Awake. Each of the three lists is meant to hold exactly one entry per
 * material slot of the renderer.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Used to give materials with shaders of different qualities used.
/// Parameters set in MaterialSetting for different quality levels (HD, Min, Low Quality) will replace the shader.
/// </summary>
public class MaterialSettings : MonoBehaviour
{
    /// <summary>
    /// Built fresh for the chosen class and then assigned to the renderer as a whole.
    /// </summary>
    private Material[] m_templMaterials;

    public List<Material> _hdQuality = new List<Material>();

    public List<Material> _minQuality = new List<Material>();

    public List<Material> _lowQuality = new List<Material>();

    private void Awake()
    {

        var root = Root.Instance;
        if (root != null)
        {
            var deviceChecker = root.Registry.GetMonoBehaviour<DeviceClass>();
            var renderer = gameObject.GetComponent<MeshRenderer>();

            if (deviceChecker != null && renderer != null)
            {
                var className = deviceChecker.GetDeviceClass();

                if (renderer.materials != null)
                {
                    //HIGH QUALITY
                    if(className == DeviceClassType.High)
                    {
                        m_templMaterials = new Material[renderer.materials.Length];
                        // A list whose count differs from the slot count makes Awake return here,
                        // so the renderer keeps its current materials.
                        if (_hdQuality == null || _hdQuality.Count != m_templMaterials.Length)
                            return;

                        for (int i = 0; i < m_templMaterials.Length; i++)
                        {
                            // A null entry is not filled from the current materials, so that slot
                            // ends up null in the assigned array.
                            if (_hdQuality[i] != null)
                                m_templMaterials[i] = _hdQuality[i];
                        }            
                    }

                    //MID QUALITY
                    if(className == DeviceClassType.Mid)
                    {
                        m_templMaterials = new Material[renderer.materials.Length];
                        // The Mid class uses the _minQuality list and follows the same count rule
                        // as the other two.
                        if (_minQuality == null ||_minQuality.Count != m_templMaterials.Length)
                        return;

                        for (int i = 0; i < m_templMaterials.Length; i++)
                        {
                            if (_minQuality[i] != null)
                                m_templMaterials[i] = _minQuality[i];
                        }                       
                    }

                    //LOW QUALITY
                    if (className == DeviceClassType.Low)
                    {
                        m_templMaterials = new Material[renderer.materials.Length];
                        if (_lowQuality == null || _lowQuality.Count != m_templMaterials.Length)
                            return;

                        for (int i = 0; i < m_templMaterials.Length; i++)
                        {
                            if (_lowQuality[i] != null)
                                m_templMaterials[i] = _lowQuality[i];
                        }                      
                    }

                    if(renderer.materials != m_templMaterials)
                        renderer.materials = m_templMaterials;
                }
            }
        }
    }
}
