/*
 * Replaces an EasyFontTextMesh's text with its Localisation.Local translation once. Localize lets
 * other code force this before Start runs, and the flag prevents a second translation.
 */
using UnityEngine;

namespace Assets.Script.Tools
{
    class AutoLocal : MonoBehaviour
    {
        EasyFontTextMesh m_Text = null;
        bool m_Localized = false;
        public void Start()
        {
            if (m_Localized)
                return;
            m_Text = GetComponent<EasyFontTextMesh>();
            if (m_Text != null)
            {
                m_Text.Text = Localisation.Local(m_Text.Text);
            }
            m_Localized = true;
        }
        public void Localize()
        {
            Start();
        }
    }
}
