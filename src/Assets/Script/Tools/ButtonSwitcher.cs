/*
 * Toggles a button's look between its original material color or texture and an alternate one.
 * Start caches the original, and since m_OnOff starts true, the first Switch shows the alternate.
 */
using UnityEngine;

namespace Assets.Script.Tools
{
    public class ButtonSwitcher : MonoBehaviour
    {
        Texture m_Texture = null;
        Color m_Color;
        public Texture TextureSwitch;
        public Color ColorSwitch;
        public bool EnableTexture = false;
        bool m_OnOff = true;
        public void Start()
        {
            m_Texture = renderer.material.mainTexture;
            m_Color = renderer.material.color;            
        }
        public void Switch()
        {
            m_OnOff = !m_OnOff;
            // The texture is swapped only when EnableTexture is set and a texture is assigned;
            // otherwise the color is swapped.
            if (TextureSwitch == null || !EnableTexture)
            {
                renderer.material.color = m_OnOff ? m_Color : ColorSwitch;
            }
            else
            {
                renderer.material.mainTexture = m_OnOff ? m_Texture : TextureSwitch;
            }
        }

    }
}
