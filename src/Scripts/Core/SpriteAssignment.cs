/*
 * Resolves sprites by name, case-insensitively, from every sprite found under the configured
 * Resources paths. The lookup table is built lazily on the first TryGetSprite call and never
 * rebuilt, so later changes to m_atlasPaths have no effect.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpriteAssignment : MonoBehaviour
{
    #region Member variables

    [SerializeField]
    private List<string> m_atlasPaths;
    private Dictionary<string, Sprite> m_spritesDictionary;

    #endregion

    #region Public methods

    public bool TryGetSprite(string spriteName, out Sprite wantedSprite, bool suppressWarning = false)
    {
        if (m_spritesDictionary == null)
        {
            InitializeSpriteDictionary();
        }

        // The name is lower-cased to match the lower-cased keys, so "Icon_A" and "icon_a" find the
        // same sprite.
        if (!m_spritesDictionary.TryGetValue(spriteName.ToLower(), out wantedSprite))
        {
            if (!suppressWarning)
            {
                DebugLog.Error(GetType(), "Can't find sprite " + spriteName.ToLower() + " in root's sprite assignment.");
            }
            return false;
        }

        return true;
    }

    #endregion

    #region Private methods

    private void InitializeSpriteDictionary()
    {
        m_spritesDictionary = new Dictionary<string, Sprite>();

        foreach (string atlasPath in m_atlasPaths)
        {
            Sprite[] sprites = Resources.LoadAll<Sprite>(atlasPath);
            if (sprites != null && sprites.Length > 0)
            {
                foreach (Sprite sprite in sprites)
                {
                    // When two atlases hold the same name, the sprite loaded first wins, so the
                    // order of m_atlasPaths decides.
                    if (!m_spritesDictionary.ContainsKey(sprite.name.ToLower()))
                    {
                        m_spritesDictionary.Add(sprite.name.ToLower(), sprite);
                    }
                }
            }
        }
    }

    #endregion 
}
