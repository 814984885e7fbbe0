/*
 * Adds, animates and removes extra materials on this object's child renderers in groups keyed by
 * an ident string, and runs a spawn or dissolve effect over every renderer material and the
 * shadow's darkness. Awake groups the inspector setups by ident and reads the shadow material, and
 * Start collects the renderers. SetMaterialActive(true) puts each setup's material into every
 * renderer's material array, records which material it replaced, and drives a shader float along
 * InCurve. SetMaterialActive(false) drives OutCurve, then after the curve's length takes the
 * materials out again, unless a newer toggle happened in the meantime. StartSpawn and StartDisolve
 * animate "_Disolve" on all materials; spawn then turns the keyword off, and dissolve then removes
 * monster and PvP enemy units.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class MaterialChanger : MonoBehaviour
{
    /// <summary>
    /// Insert shifts the material already at ListPosition one slot later; Replace takes it out, and
    /// it is kept so RemoveMaterial can put it back.
    /// </summary>
    private enum InsertType
    {
        Insert,
        Replace,
    }

    /// <summary>
    /// Setups with the same MaterialIdent are switched together; ListPosition is an index into each
    /// renderer's material array, and a position at or past its end appends.
    /// </summary>
    [Serializable]
    private class MaterialChangerSetup
    {
        public string MaterialIdent;
        public Material Material;
        public string ShaderVariable;
        public AnimationCurve InCurve;
        public AnimationCurve OutCurve;
        public int ListPosition;
        public InsertType InsertType;
    }

    [SerializeField]
    private AnimationCurve m_spawnCurve;

    [SerializeField]
    private AnimationCurve m_disolveCurve;

    [SerializeField]
    private Color32 m_spawnColor = new Color32(0, 160, 240, 255);

    [SerializeField]
    private Color32 m_disolveColor = new Color32(225, 50, 0, 255);

    [SerializeField]
    private List<MaterialChangerSetup> m_changerSetups;

    /// <summary>
    /// Built in Awake; an ident that is missing here makes SetMaterialActive log an error and do
    /// nothing.
    /// </summary>
    private Dictionary<string, List<MaterialChangerSetup>> m_preparedChangerSetups;

    /// <summary>
    /// Per active ident, maps each material instance now on a renderer to the material it replaced,
    /// or to null when it was only inserted or appended; an ident stays here until RemoveMaterial
    /// runs.
    /// </summary>
    private Dictionary<string, Dictionary<Material, Material>> m_currentlyAddedMaterialIdents
        = new Dictionary<string, Dictionary<Material, Material>>();

    /// <summary>
    /// Idents whose fade-out is running: they are still in the added map but count as inactive.
    /// </summary>
    private HashSet<string> m_pendingRemovalIdents = new HashSet<string>();

    /// <summary>
    /// Raised on each deactivation; a removal coroutine only finishes if the count is still the one
    /// it read, so after deactivate, activate, deactivate only the latest removal acts.
    /// </summary>
    private Dictionary<string, int> m_removalVersions = new Dictionary<string, int>();

    private List<Renderer> m_renderers = new List<Renderer>();

    private string m_disolveOnName = "DISOLVE_ON";
    private string m_disolveValueName = "_Disolve";

    private string m_disolveColorName = "_DisolveColor";

    private ShadowMapCollector m_shadowMapCollector;
    private StepController m_stepController;
    private Material m_shadowMaterial;

    /// <summary>
    /// Default darkness, replaced in Awake by the shadow material's value, and the lower clamp in
    /// SetShadowMaterial.
    /// </summary>
    private float m_shadowValue = 0.4f;
    private string m_shadowValueName = "_Darkness";

    private void Awake()
    {
        // Setups must be grouped before any SetMaterialActive call can look them up.
        InitializeMaterialChangerSetups();

        m_shadowMapCollector = GetComponent<ShadowMapCollector>();
        m_stepController = GetComponent<StepController>();

        if (m_stepController != null && m_stepController.m_shadow != null)
        {
            // Reading .material gives this renderer its own copy, so the darkness animation only
            // affects this shadow.
            m_shadowMaterial = m_stepController.m_shadow.GetComponent<MeshRenderer>().material;
            if (m_shadowMaterial != null)
                m_shadowValue = m_shadowMaterial.GetFloat(m_shadowValueName);
        }
    }

    private void Start()
    {
        // CheckRenderers rebuilds this list later when it is empty or holds a destroyed renderer.
        UpdateRenderers();
    }

    private void InitializeMaterialChangerSetups()
    {
        m_preparedChangerSetups = new Dictionary<string, List<MaterialChangerSetup>>();
        foreach (MaterialChangerSetup setup in m_changerSetups)
        {
            if (!m_preparedChangerSetups.ContainsKey(setup.MaterialIdent))
            {
                m_preparedChangerSetups.Add(setup.MaterialIdent, new List<MaterialChangerSetup>());
            }
            m_preparedChangerSetups[setup.MaterialIdent].Add(setup);
        }
    }

    public void UpdateRenderers()
    {
        m_renderers = new List<Renderer>(GetComponentsInChildren<Renderer>());
        
        // Walks backwards so that RemoveAt does not shift an unchecked entry into the index just
        // handled.
        for (int i = m_renderers.Count - 1; i >= 0; i--)
        {
            if (m_renderers[i].gameObject.tag == "Shadow" || m_renderers[i].gameObject.tag == "IgnoreRenderer")
            {
                m_renderers.RemoveAt(i);
                continue;
            }
        }
    }
    private void CheckRenderers()
    {
        // An empty list is rebuilt, since children may have gained renderers since Start.
        if (m_renderers.Count == 0)
        {
            UpdateRenderers();
            return;
        }
        for (int i = m_renderers.Count - 1; i >= 0; i--)
        {
            // A destroyed renderer compares equal to null in Unity, so any such entry causes a
            // full rebuild.
            if (m_renderers[i] == null)
            {
                UpdateRenderers();
                return;
            }
        }
    }

    public void SetMaterialActive(string materialIdent, bool activeValue)
    {
        // An ident still fading out counts as inactive, so activating it again is allowed; a
        // repeated call with the current state returns at once.
        bool isActive = m_currentlyAddedMaterialIdents.ContainsKey(materialIdent)
            && !m_pendingRemovalIdents.Contains(materialIdent);
        if (activeValue == isActive)
            return;

        CheckRenderers();

        List<MaterialChangerSetup> preparedList;
        if (!m_preparedChangerSetups.TryGetValue(materialIdent, out preparedList) || preparedList == null)
        {
            DebugLog.Error(GetType(), "Can't find setup list for material ident: " + materialIdent);
            return;
        }

        if (activeValue)
        {
            // A pending fade-out is cut short and its materials removed now; otherwise the Add
            // below would meet an existing key.
            if (m_pendingRemovalIdents.Remove(materialIdent))
                RemoveMaterial(materialIdent);
            // The empty map must exist before AddMaterialToPosition, which records each added
            // instance into it.
            m_currentlyAddedMaterialIdents.Add(materialIdent, new Dictionary<Material, Material>());
            foreach (var setup in preparedList)
            {
                List<Material> instancedMaterials = null;
                instancedMaterials = AddMaterialToPosition(setup);

                if (instancedMaterials != null)
                {
                    foreach (Material material in instancedMaterials)
                    {
                        // Each added instance gets its own InCurve animation.
                        StartCoroutine(ProcessMaterialChange(material, setup, true));
                    }
                }
            }
        }
        else
        {
            m_pendingRemovalIdents.Add(materialIdent);
            int version;
            // TryGetValue leaves 0 for a new ident, so its first deactivation stores 1.
            m_removalVersions.TryGetValue(materialIdent, out version);
            m_removalVersions[materialIdent] = version + 1;
            foreach (var setup in preparedList)
            {
                // Each setup fades its own materials; the first coroutine to finish its wait, the
                // one with the shortest OutCurve, does the removal, and the rest find the ident
                // gone from the pending set.
                StartCoroutine(RemoveMaterialCoroutine(materialIdent, setup));
            }
        }

        if (m_shadowMapCollector != null)
        {
            m_shadowMapCollector.UpdateShadowCollectorMaterials();
        }
    }

    /// <summary>
    /// This coroutine processes the material change.
    /// </summary>
    /// <param name="changeMaterial"></param>
    /// <param name="setup"></param>
	/// <param name="materialIdent"></param>
    /// <param name="finishCallback">Called after material change is finished.</param>
    /// <param name="activeValue"></param>
    /// <returns>Returns IENumerator class.</returns>
    private IEnumerator ProcessMaterialChange(Material changeMaterial, MaterialChangerSetup setup, bool activeValue, Action<string> finishCallback = null, string materialIdent = "") 
    {
        // The first yield comes before the first SetFloat, so values start one frame later at time
        // deltaTime; the loop stops once the timer passes the curve's last key, and an empty
        // ShaderVariable skips straight to the callback.
        if(changeMaterial == null)
            yield break;

        float changeTimer = 0;
        AnimationCurve changeCurve = activeValue ? setup.InCurve : setup.OutCurve;

        if (!string.IsNullOrEmpty(setup.ShaderVariable))
        {
            while (changeTimer < changeCurve.keys[changeCurve.length - 1].time)
            {
                yield return null;
                changeTimer += Time.deltaTime;

                changeMaterial.SetFloat(setup.ShaderVariable, changeCurve.Evaluate(changeTimer));
            }
        }

        if (finishCallback != null)
        {
            finishCallback(materialIdent);
        }
    }
    
    /// <summary>
    /// Returns the renderer's own instance of the added material per renderer, skipping renderers
    /// tagged IgnoreDisolve. Example with materials [A, B] and ListPosition 1: Insert gives [A, M,
    /// B] and records M with null; Replace gives [A, M] and records M with B; ListPosition 5 gives
    /// [A, B, M].
    /// </summary>
    private List<Material> AddMaterialToPosition(MaterialChangerSetup setup)
    {
        List<Material> retList = new List<Material>();
        for (int index = 0; index < m_renderers.Count; index++)
        {
            if (m_renderers[index].gameObject.tag == "IgnoreDisolve")
                continue;

            Material oldMaterial = null;
            List<Material> materialList =
                new List<Material>(m_renderers[index].materials);

            if (setup.ListPosition >= materialList.Count)
            {
                materialList.Add(setup.Material);
            }
            else
            {
                oldMaterial = materialList[setup.ListPosition];
                if (setup.InsertType == InsertType.Replace)
                {
                    materialList.RemoveAt(setup.ListPosition);
                }
                materialList.Insert(setup.ListPosition, setup.Material);
            }

            m_renderers[index].materials = materialList.ToArray();


            // The material is read back from the renderer so the key is the copy it actually
            // holds; both branches pick the new material's slot, and after an append that is the
            // last one.
            Material container = setup.ListPosition >= materialList.Count ? m_renderers[index].materials[m_renderers[index].materials.Length -1] : m_renderers[index].materials[setup.ListPosition];
            retList.Add(container);
            m_currentlyAddedMaterialIdents[setup.MaterialIdent].Add(container, (setup.InsertType == InsertType.Replace) ? oldMaterial : null);
        }

        return retList;
    }

    /// <summary>
    /// Unity names a material copy "&lt;name&gt; (Instance)", so this only fades the copies made
    /// from this setup's material.
    /// </summary>
    private IEnumerator RemoveMaterialCoroutine(string materialIdent, MaterialChangerSetup setup)
    {
        int removalVersion;
        m_removalVersions.TryGetValue(materialIdent, out removalVersion);
        Dictionary<Material, Material> materialSet;
        if (m_currentlyAddedMaterialIdents.TryGetValue(materialIdent, out materialSet))
        {
            var counter = 1;
            foreach (var material in materialSet.Keys)
            {
                if (material.name == setup.Material.name + " (Instance)")
                {
                    StartCoroutine(ProcessMaterialChange(material, setup, false));
                }
                counter++;
            }
        }
        // Waits the OutCurve's length, matching the fade started above.
        yield return new WaitForSeconds(setup.OutCurve.keys[setup.OutCurve.length - 1].time);        

        int currentVersion;
        m_removalVersions.TryGetValue(materialIdent, out currentVersion);
        // A newer deactivation changes the version, and a reactivation takes the ident out of the
        // pending set; either way this coroutine leaves the materials alone.
        if (currentVersion != removalVersion || !m_pendingRemovalIdents.Remove(materialIdent))
            yield break;

        RemoveMaterial(materialIdent);
    }

    /// <summary>
    /// For each renderer, every recorded instance it holds is replaced by the material it
    /// displaced, or just removed. Example: [A, M] with M recorded against B becomes [A, B, M] and
    /// then [A, B]. Instances a renderer does not hold are skipped.
    /// </summary>
    private void RemoveMaterial(string materialIdent)
    {
        Dictionary<Material, Material> materialSet;
        if (!m_currentlyAddedMaterialIdents.TryGetValue(materialIdent, out materialSet) || materialSet == null)
        {
            // Materials cannot be found, no need to proceed
            return;
        }
        for (int index = 0; index < m_renderers.Count; index++)
        {
            // Changing material list of this renderer
            List<Material> materialList = new List<Material>(m_renderers[index].materials);

            foreach (var keyValuePair in materialSet)
            {
                int position = materialList.IndexOf(keyValuePair.Key);
                if(position < 0)
                    continue;
                var oldMat = keyValuePair.Value;
                if (oldMat != null)
                {
                    // material has replaced the old one
                    // replaced the new one ...
                    materialList.Insert(position, oldMat);
                }

                // ... and the added one is removed
                materialList.Remove(keyValuePair.Key);
            }

            m_renderers[index].materials = materialList.ToArray();
        }
        m_currentlyAddedMaterialIdents.Remove(materialIdent);
    }

    public void StartDisolve()
    {
        CheckRenderers();
        // The dissolve value starts at 1; this and the shadow coroutine run side by side on the
        // same curve.
        StartCoroutine(SetDisolveMaterial(m_disolveCurve, m_disolveColor, 1,
                                          DestroyAfterDisolve));
        StartCoroutine(SetShadowMaterial(m_disolveCurve));
    }

    public void StartSpawn()
    {
        CheckRenderers();
        // The spawn value starts at 0, and the dissolve keyword is turned off when the curve ends.
        StartCoroutine(SetDisolveMaterial(m_spawnCurve, m_spawnColor, 0,
                                          DisableDisolve));
        StartCoroutine(SetShadowMaterial(m_spawnCurve));
    }

    private IEnumerator SetDisolveMaterial(AnimationCurve curve, Color32 color, float startValue,
        Action onFinish = null)
    {
        // Keyword, color and start value are set at once, so the first frame already shows the
        // effect before the curve is sampled.
        SetDisolveStartValues(color, startValue);

        float currentTime = 0.0f;
        // Time advances before each sample, and the loop ends on the first frame past the last
        // key.
        while (currentTime < curve.keys[curve.length - 1].time)
        {
            currentTime += Time.deltaTime;

            for (int index = 0; index < m_renderers.Count; index++)
            {
                if (m_renderers[index] == null)
                {
                    DebugLog.Warn(GetType(), "Renderer " + index + " is null.", gameObject);
                    continue;
                }
                for (int mIdx = 0; mIdx < m_renderers[index].materials.Length; mIdx++)
                {
                    m_renderers[index].materials[mIdx].SetFloat(m_disolveValueName, curve.Evaluate(currentTime));
                }
            }

            yield return null;
        }

        if (onFinish != null)
            onFinish();
    }

    /// <summary>
    /// Turns the dissolve keyword on and sets color and value on every material of every listed
    /// renderer.
    /// </summary>
    public void SetDisolveStartValues(Color32 color, float startValue)
    {
        for (int index = 0; index < m_renderers.Count; index++)
        {
            if (m_renderers[index] == null)
            {
                DebugLog.Warn(GetType(), "Renderer " + index + " is null.", gameObject);
                continue;
            }
            for (int mIdx = 0; mIdx < m_renderers[index].materials.Length; mIdx++)
            {
                m_renderers[index].materials[mIdx].EnableKeyword(m_disolveOnName);
                m_renderers[index].materials[mIdx].SetColor(m_disolveColorName, color);
                m_renderers[index].materials[mIdx].SetFloat(m_disolveValueName, startValue);
            }
        }
    }

    private IEnumerator SetShadowMaterial(AnimationCurve curve)
    {
        float currentTime = 0.0f;
        while (currentTime < curve.keys[curve.length - 1].time)
        {
            currentTime += Time.deltaTime;
            
            if (m_shadowMaterial != null)
                m_shadowMaterial.SetFloat(m_shadowValueName, Mathf.Clamp(1 - curve.Evaluate(currentTime), m_shadowValue, 1));

            yield return null;
        }
    }

    /// <summary>
    /// Run when the spawn curve ends, so materials stop using the dissolve variant.
    /// </summary>
    public void DisableDisolve() 
    {
        CheckRenderers();
        for (int index = 0; index < m_renderers.Count; index++)
        {
            if (m_renderers[index] == null)
            {
                DebugLog.Warn(GetType(), "Renderer " + index + " is null.", gameObject);
                continue;
            }
            for (int mIdx = 0; mIdx < m_renderers[index].materials.Length; mIdx++)
            {
                m_renderers[index].materials[mIdx].DisableKeyword(m_disolveOnName);
            }        
        }
    }

    private void DestroyAfterDisolve()
    {   
		// Reads the GEUnit on the parent object; only monster and PvP enemy units are removed, and
		// for any other party nothing happens here.
		var unit = transform.parent.gameObject.GetComponent<GEUnit>();
		
		if (unit != null) {
			if (unit.Stats.Party == UnitParty.Monster || unit.Stats.Party == UnitParty.PvPEnemy) {
    			unit.RemoveUnit();
			}
		}
    }
}
