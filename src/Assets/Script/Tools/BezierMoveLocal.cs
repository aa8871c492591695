/*
 * Moves the object along a cubic Bezier curve on localPosition, so the path is measured in the
 * parent's space and follows the parent when it moves. Busy holds while the curve runs or an added
 * timeout is pending.
 */
using UnityEngine;

namespace Assets.Script.Tools
{
    public class BezierMoveLocal : MonoBehaviour, IBusy
    {
        Vector3 m_From;
        Vector3 m_To;
        Vector3 m_MidPointFrom;
        Vector3 m_MidPointTo;
        float m_T = 0;
        float m_Speed;
        bool m_NeedToMove = false;
        TimeOut m_TimeOut = new TimeOut();
        public static Vector3 CalculateBezierPoint(float _T, Vector3 _P0, Vector3 _P1, Vector3 _P2, Vector3 _P3)
        {
            float l_T2 = _T * _T;
            float l_T3 = l_T2 * _T;
            float l_ReverseT = 1.0f - _T;
            float l_ReverseT2 = l_ReverseT * l_ReverseT;
            float l_ReverseT3 = l_ReverseT2 * l_ReverseT;
            Vector3 l_Vec = l_ReverseT3 * _P0;
            l_Vec += 3.0f * l_ReverseT2 * _T * _P1;
            l_Vec += 3.0f * l_ReverseT * l_T2 * _P2;
            l_Vec += l_T3 * _P3;

            return l_Vec;
        }
        public void Move(Vector3 _From, Vector3 _To, float _Speed)
        {
            //---Temp---
            Vector3 l_TempMidPointFrom = new Vector3(-5, 0, 0);
            Vector3 l_TempMidPointTo = new Vector3(0, (_To.y - _From.y) / 3, 0);
            Vector3 l_MidPointFrom = _From + l_TempMidPointFrom;
            Vector3 l_MidPointTo = _To - l_TempMidPointTo;
            //-----------
            MoveEx(_From, _To, l_MidPointFrom, l_MidPointTo, _Speed);
        }
        public void MoveEx(Vector3 _From, Vector3 _To, float _Speed)
        {
            MoveEx(_From, _To, _From, _To, _Speed);
        }
        public void MoveEx(Vector3 _From, Vector3 _To, Vector3 _MidPointFrom, Vector3 _MidPointTo, float _Speed)
        {
            // 0.001 rather than 0 so Busy reports the move straight away.
            m_T = 0.001f;
            m_From = _From;
            m_To = _To;
            m_MidPointFrom = _MidPointFrom;
            m_MidPointTo = _MidPointTo;
            m_NeedToMove = true;
            m_Speed = _Speed;
            transform.localPosition = _From;
        }
        public void Update()
        {
            m_TimeOut.Update();
            if (!m_NeedToMove)
                return;
            // Time-based step: speed 4 finishes in a quarter second whatever the frame rate.
            m_T += Time.deltaTime * m_Speed;
            if (m_T >= 1)
            {
                m_T = 1;
                m_NeedToMove = false;
            }
            transform.localPosition = CalculateBezierPoint(m_T, m_From, m_MidPointFrom, m_MidPointTo, m_To);
        }

        public float TimeOut
        {
            set
            {
                m_TimeOut.Set(value);
            }
        }

        public bool Busy()
        {
            // && binds before ||, so this is true while moving or while the timeout has not run
            // out.
            return m_T != 1.0f && m_T != 0.0f || !m_TimeOut.IsOut();
        }
    }
}
