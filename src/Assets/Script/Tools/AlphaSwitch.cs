/*
 * Fades the alpha of this object's renderer and of every renderer below it in the hierarchy,
 * either instantly or at a set speed per second. It can also lift or lower the object as it fades.
 * Swich starts a fade that Update advances each frame, and Busy stays true until the fade reaches
 * its end.
 */
using UnityEngine;

namespace Assets.Script.Tools
{
    public class AlphaSwitch : MonoBehaviour, IBusy
    {
        Color m_Color = Color.white;
        /// <summary>
        /// 1 fades in, -1 fades out, 0 is idle.
        /// </summary>
        int   m_State;
        float m_Speed;
        public bool  RiseEffect = true;
        /// <summary>
        /// Vertical travel per unit of alpha: with 0.1, a full fade in moves the object up 0.1 and
        /// a full fade out moves it back down.
        /// </summary>
        public float RizeCoeff = 0.1f;

        Vector3 m_Location;
        public float Value()
        {
            return m_Color.a;
        }
        public void InstantSwitch(bool _OnOff)
        {
            if (GetComponent<Renderer>() != null)
            {
                m_Color = this.renderer.material.color;
            }
            m_State = 0;
            m_Color.a = _OnOff ? 1 : 0;
            ApplyAlpha();
        }
        public void Swich(bool _OnOff, float _Speed)
        {
            // The position is captured here, so the rise is measured from where the object stands
            // when the fade begins.
            m_Location = transform.localPosition;
            m_State = _OnOff ? 1 : -1;
            m_Speed = _Speed;
            m_Color.a += 0.001f;
            // When a renderer exists, its current color replaces m_Color, so the fade starts from
            // the real alpha.
            if (GetComponent<Renderer>() != null)
            {
                m_Color = this.renderer.material.color;
            }
        }
        public void Update()
        {
            if(m_State == 0)
                return;

            float l_Offset = m_State * Time.deltaTime * m_Speed;
            // Clamping the step keeps alpha within 0..1, so the position moves only by the alpha
            // actually gained or lost.
            if(m_Color.a + l_Offset > 1)
                l_Offset = 1 - m_Color.a;
            else if(m_Color.a + l_Offset < 0)
                l_Offset = 0 - m_Color.a;

            m_Color.a += l_Offset;
            m_Location.y += l_Offset * RizeCoeff;

            if(RiseEffect)
                transform.localPosition = m_Location;
            


            if (m_Color.a >= 1)
            {
                m_Color.a = 1;
                // Only the fade that reached its own target stops here.
                m_State = m_State > 0 ? 0 : m_State;
            }
            else if (m_Color.a <= 0)
            {
                m_Color.a = 0;
                m_State = m_State < 0 ? 0 : m_State;
            }
            ApplyAlpha();

        }
        private void ApplyChildren(Transform _Parent)
        {
            for (int i = 0; i < _Parent.GetChildCount(); i++)
            {
                Transform child = _Parent.GetChild(i);
                if (child.GetComponent<Renderer>() != null)
                {
                    // Children take the whole color, RGB included, not only the alpha.
                    child.renderer.material.color = m_Color;
                }
                ApplyChildren(child);
            }
        }
        private void ApplyAlpha()
        {
            if (GetComponent<Renderer>() != null)
            {
                this.renderer.material.color = m_Color;
            }
            ApplyChildren(transform);
        }
        
        public bool Busy()
        {
            return (m_State != 0);
        }
    }

}
