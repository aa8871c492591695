/*
 * Fades the material color of the object and its direct children along a gradient, and can lift or
 * lower the object as it fades. Swich jumps to the far end of the gradient and sets a direction.
 * Update then moves m_Val by speed per second, clamps it to 0..1 and stops at the target end. Busy
 * reports whether a fade is still running.
 */
using UnityEngine;

namespace Assets.Script.Tools
{
	public class ColorSwitch : MonoBehaviour, IBusy
	{
		public Gradient m_Gradient;
		
		private float m_Val;
		private int m_State;
		private float m_Speed;
		private Color m_Color;
		private Vector3 m_Location;
		
		public bool RiseEffect = true;
		
		public void InstantSwitch(bool _OnOff)
		{
			m_Val = _OnOff ? 1 : 0;
			m_Color = m_Gradient.Evaluate(m_Val);
			ApplyColor();
		}
		
		public void Swich(bool _OnOff, float _Speed)
		{
			// The position saved here is the base for the rise, so the object moves relative to
			// where it stood when the fade began.
			m_Location = transform.localPosition;
			m_State = _OnOff ? 1 : -1;
			m_Val = _OnOff ? 0 : 1;
			m_Speed = _Speed;
			
			m_Color = m_Gradient.Evaluate(m_Val);
			ApplyColor();
		}
		
		// Update is called once per frame
		
		public void Update()
		{
			if(m_State == 0)
			{
				return;
			}
			
			float delta = m_State * Time.deltaTime * m_Speed;
			
			if(m_Val+delta > 1.0f)
			{
				delta = 1.0f - m_Val;
			}
			else if(m_Val+delta < 0.0f)
			{
				delta = -m_Val;
			}
			
			m_Val += delta;
			m_Color = m_Gradient.Evaluate(m_Val);
			// The object moves by a tenth of the value change, so a full fade on lifts it 0.1
			// units and a fade off lowers it by the same amount.
			m_Location.y += delta / 10;
			
			if(RiseEffect)
			{
				transform.localPosition = m_Location;
			}
			
			if(m_Val >= 1.0f)
			{
				m_Val = 1.0f;
				m_Color = m_Gradient.Evaluate(1.0f);
				m_State = m_State > 0 ? 0 : m_State;
			}
			else if(m_Val <= 0.0f)
			{
				m_Val = 0.0f;
				m_Color = m_Gradient.Evaluate(0.0f);
				m_State = m_State < 0 ? 0 : m_State;
			}
			// Update display
			ApplyColor();
		}
		
		void ApplyColor()
		{
			renderer.material.color = m_Color;
			
			for (int i = 0; i < transform.GetChildCount(); i++)
			{
				transform.GetChild(i).renderer.material.color = m_Color;
			}
		}
		
		public bool Busy() { return m_State != 0; }
	}
}
