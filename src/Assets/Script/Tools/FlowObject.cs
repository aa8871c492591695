/*
 * Plays a floating effect. FlowTo puts the object 10 units further along local z, makes its color
 * fully transparent and starts the flow. Update then sets alpha from sin(2t) and drifts the object
 * upward ever faster, stopping once the sine turns negative.
 */
using UnityEngine;


namespace Assets.Script.Tools
{
	public class FlowObject : MonoBehaviour
	{
		private bool m_NeedToFlow = false;
		private float m_Progress;
		
		public bool NeedToFlow { get{ return m_NeedToFlow; } }
		
		public void FlowTo(Vector3 _Pos, Color _Color)
		{
			FlowTo(_Pos.x, _Pos.y, _Pos.z, _Color);
		}
		
		public void FlowTo(float x, float y, float z, Color _Color)
		{
			_Color.a = 0.0f;
			
			renderer.material.color = _Color;
			m_NeedToFlow = true;
			m_Progress = 0.0f;
			
			transform.localPosition = new Vector3(x, y, z+10);
		}
		
		// Update is called once per frame
		
		public void Update()
		{
			if(!m_NeedToFlow)
			{
				return;
			}
			
			//checking dissapear
			
			m_Progress += Time.deltaTime;
			
			// Alpha peaks at 1 near 0.79 s and drops below zero after about 1.57 s, which ends the
			// flow.
			float a = Mathf.Sin(m_Progress * 2);
			
			Color color = renderer.material.color;
			color.a = a;
			renderer.material.color = color;
			
			transform.localPosition += new Vector3(0.0f, m_Progress / 50.0f, 0.0f);
			
			if(a < 0.0f)
			{
				m_NeedToFlow = false;
			}
		}
		
		public bool Busy()
		{
			return m_NeedToFlow;
		}
	}
}
