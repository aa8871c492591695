/*
 * Makes a renderer flicker by setting its alpha each frame. While m_Time is under 3 the alpha
 * takes random low values. After that it stays fully opaque, except during part of each sine cycle
 * where it jumps randomly between 0.5 and 1.
 */
using System;
using UnityEngine;

namespace Assets.Script.Tools
{
    public class Blink : MonoBehaviour
    {
        public float m_Time;
        public float m_Lerp;
        public float m_Period = 1;
        public float m_NextPeriod = 0.8f;
        public void Update()
        {
            float l_OldVal = Mathf.Sin(m_Time);
            m_Time += Time.deltaTime * m_Period;
            // m_Lerp grows with time and Mathf.Lerp clamps it to 1, so the rate eases to
            // m_NextPeriod before a new random rate between 1 and 3.6 is drawn.
            m_Period = Mathf.Lerp(m_Period, m_NextPeriod, m_Lerp);
            m_Lerp += Time.deltaTime;
            if (m_Lerp >= 1)
            {
                m_Period = m_NextPeriod;
                m_NextPeriod = UnityEngine.Random.Range(1, 3.6f);
                m_Lerp--;
            }
            float l_Alpha = 1;
            
            // Sine is below -0.5 for a third of each cycle, so that share of the time flickers.
            if (l_OldVal < -0.5f || m_Time < 3)
            {
                if(m_Time > 3)
                    l_Alpha = UnityEngine.Random.Range(0.5f, 1);
                else
                    l_Alpha = UnityEngine.Random.Range(0, 0.7f);
            }
            Color l_Color = renderer.material.color;
            
            l_Color.a = l_Alpha;
            renderer.material.color = l_Color;
        }
    }
}
