/*
 * Holds settings for a sprite taken from a texture atlas: the sprite name, atlas description,
 * texture, centering flag and scale. It has no logic of its own.
 */
using System;
using UnityEngine;

namespace Assets.Script.Tools
{
    [ExecuteInEditMode]
    [System.Serializable]
    public class AtlasItem : MonoBehaviour
    {
        public string   m_SelectSprite = string.Empty;
        public TextAsset m_AtlasDesc;
        public Texture m_Atlas;
        public bool m_CorrectCenter = false;
        public float m_Scale = 5f;
    }
}
