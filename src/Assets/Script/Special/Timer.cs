/*
 * Lowers Size at Speed per second during play while m_TimeOut.Update() returns false. Every Size
 * change rescales the object's height and tints Bar by sampling Gradient at the new Size.
 */
using UnityEngine;

namespace Assets.Script.Special
{
	using Battle;
	using Tools;
public class Timer : MonoBehaviour
{
	public float		Speed;

	public Transform	Bar;

	public Gradient		Gradient;

	private float m_Size = 1;
	
	TimeOut				m_TimeOut = new TimeOut();

	public void UpdateColor()
	{
		Bar.renderer.material.color = Gradient.Evaluate(Size);
	}

	public float Size
	{
		get { return m_Size; }
		set
		{ 
			m_Size = Mathf.Min(1, value);
			
			// The drawn height never goes below 0.02, so the bar stays visible even when Size
			// reaches zero or below.
			float lv_Size = Mathf.Max(m_Size, 0.02f);
			
			transform.localScale = new Vector3(transform.localScale.x, lv_Size, transform.localScale.z);

			if(transform.localScale.y >= 1)	 transform.localScale = new Vector3(transform.localScale.x, 1, transform.localScale.z);
			if(transform.lossyScale.y <= 0)	 transform.localScale = new Vector3(transform.localScale.x, 0, transform.localScale.z);

			UpdateColor();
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
