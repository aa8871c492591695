/*
 * Shrinks a bar at Speed per second during play, but only while m_TimeOut.Update() returns false.
 * Each Size change scales the object and its texture tiling together.
 */
using UnityEngine;

namespace Assets.Script.Special
{
	using Battle;
	using Tools;
	public class StepBar : MonoBehaviour
	{
		public Transform	Scale;
		public float		Speed;
		
		public float		m_Size = 1;
		public float		lv_Size;
		TimeOut					m_TimeOut = new TimeOut();

		public float Size
		{
			get { return m_Size; }
			set
			{ 
				// m_Size may fall below zero, but the drawn scale and texture tiling are clamped
				// to 0..1.
				m_Size = Mathf.Min(1, value);

				lv_Size = Mathf.Clamp(m_Size, 0, 1);
				
				transform.localScale = new Vector3(1, lv_Size, transform.localScale.z);

				Scale.renderer.material.mainTextureScale = new Vector2(1, lv_Size);
			}
		}
		
		public float TimeOut
		{
			set { m_TimeOut.Set(value); }	
		}
		
		private void Update()
		{
			if(Assets.Script.Battle.Game.State != GameState.GS_IN_GAME)
				return ;

			if(!m_TimeOut.Update())
					Size -= Speed * Time.deltaTime;
		}
	}
}
