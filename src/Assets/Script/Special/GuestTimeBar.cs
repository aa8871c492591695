/*
 * Shows a guest's remaining time as a bar. During play it shrinks by Speed per second, after an
 * optional delay set through TimeOut.
 */
using Assets.Script.Battle;
using Assets.Script.Tools;
using UnityEngine;

namespace Assets.Script.Special
{
    public class GuestTimeBar : MonoBehaviour
    {
        public Transform Scale;
        public float Speed;
        public float lv_Size;
        public float m_Size = 1f;
        private TimeOut m_TimeOut = new TimeOut();

        public float Size
        {
            get
            {
                return m_Size;
            }
            set
            {
                // Size is capped at 1 but not below. The bar width is Size minus 0.25, clamped to
                // -0.26..0.75: Size 1 gives 0.75, 0.5 gives 0.25, and anything under -0.01 gives
                // -0.26.
                m_Size = Mathf.Min(1f, value);
                lv_Size = Mathf.Clamp(m_Size - 0.25f, -0.26f, 0.75f);
                transform.localScale = new Vector3(lv_Size, 1f, transform.localScale.z);
                (Scale.renderer).material.mainTextureScale = new Vector2(lv_Size, 1f);
            }
        }

        public float TimeOut
        {
            set
            {
                m_TimeOut.Set(value);
            }
        }

        private void Update()
        {
            // Outside GS_IN_GAME the bar does not move.
            if (Game.State != GameState.GS_IN_GAME)
                return;

            if (!m_TimeOut.Update())
            {
                Size -= Speed * Time.deltaTime;
            }
        }
    }
}
