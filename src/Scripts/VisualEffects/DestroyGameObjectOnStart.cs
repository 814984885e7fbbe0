#region Using Statements

using UnityEngine;
using Chimera.UI;

#endregion

/// <summary>
/// @class DestroyGameObjectOnStart
/// This class will Destroy the actual GameObject if its Awake-Method will be called, 
/// which is imidiatly after loading a scene, which does not have this GameObject.
/// If the GameObject needs to exist withouth physical Scene use the code Marker ";_VPP_" to include this file.
/// </summary>
public class DestroyGameObjectOnStart : MonoBehaviour
{
    #region PrivateMethods

    /// <summary>
    /// Destroys GameObject upon call of Awake.
    /// </summary>
    private void Awake()
    {
        // Outside the editor the object never survives Awake.
        if (!Application.isEditor)
        {
            Destroy(this.gameObject);
        }
        else
        {
            // In the editor a UIRoot means the scene was loaded with the UI present, so the object
            // is removed; without one it stays.
            var uiRoot = FindObjectOfType<UIRoot>();
            if (uiRoot != null)
            {
                Destroy(this.gameObject);
            }
        }
    }
        
    #endregion
}
