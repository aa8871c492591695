/*
 * Moves this object's world position along a cubic Bezier curve from a start point to an end point
 * over time. MoveEx starts a move and Update advances the curve parameter each frame. Busy is true
 * while the move runs or while an extra wait set through TimeOut has not run out.
 */
using UnityEngine;

namespace Assets.Script.Tools
{
    public class BezierMove : MonoBehaviour, IBusy
    {
        Vector3         m_From;
        Vector3         m_To;
        Vector3         m_MidPointFrom;
        Vector3         m_MidPointTo;
        float           m_T = 0;
        float           m_Speed;
        bool            m_NeedToMove = false;
        TimeOut         m_TimeOut = new TimeOut();
        public static Vector3 CalculateBezierPoint(float _T, Vector3 _P0, Vector3 _P1, Vector3 _P2, Vector3 _P3)
        {
	        float l_T2     = _T * _T;
	        float l_T3     = l_T2 * _T;
	        float l_ReverseT  = 1.0f - _T;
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
            Vector3 l_TempMidPointTo = new Vector3(0, (_To.y - _From.y)/3, 0);
            Vector3 l_MidPointFrom = _From + l_TempMidPointFrom;
            Vector3 l_MidPointTo = _To - l_TempMidPointTo;
            //-----------
            MoveEx(_From, _To, l_MidPointFrom, l_MidPointTo, _Speed);
        }
        public void MoveEx(Vector3 _From, Vector3 _To, float _Speed)
        {
            // Using the endpoints as control points gives a straight path.
            MoveEx(_From, _To, _From, _To, _Speed);
        }
        public void MoveEx(Vector3 _From, Vector3 _To, Vector3 _MidPointFrom, Vector3 _MidPointTo, float _Speed)
        {
            // Starting just above 0 makes Busy true at once, since Busy treats 0 and 1 as idle.
            m_T             = 0.001f;
            m_From          = _From;
            m_To            = _To;
            m_MidPointFrom  = _MidPointFrom;
            m_MidPointTo    = _MidPointTo;
            m_NeedToMove    = true;
            m_Speed         = _Speed;
            transform.position = _From;
        }
        public void Update()
        {
            // The timeout ticks even when no move is running.
            m_TimeOut.Update();
            if (!m_NeedToMove)
                return;
            // The parameter grows by Speed per second, so a move takes 1/Speed seconds, for
            // example 0.5 s at speed 2.
            m_T += Time.deltaTime * m_Speed;
            if (m_T >= 1)
            {
                m_T = 1;
                m_NeedToMove = false;
            }
            transform.position = CalculateBezierPoint(m_T, m_From, m_MidPointFrom, m_MidPointTo, m_To);
        }

        public float    TimeOut
        {
            set
            {
                m_TimeOut.Set(value);
            }
        }

        public bool Busy()
        {
            return m_T != 1.0f && m_T != 0.0f || !m_TimeOut.IsOut();
        }
    }
}
