/*
 * Sways the object around its local z axis from the StartFrom angle. The sway follows a sine wave
 * whose rate eases toward a new random value every second.
 */
using UnityEngine;

namespace Assets.Script.Tools
{
	class LightRay : MonoBehaviour
	{
	    public float StartFrom = 0;
		
		private float m_Time = 0;
		
		private float m_Period = 1.0f;
		private float m_Lerp = 0;
		private float m_NextPeriod = 0.8f;
		
		private float m_Angl = 0;
		
		// Use this for initialization
		
		public void Start()
		{
			// A random starting phase keeps separate instances from swaying in step.
			m_Time = Random.Range(0, 25.0f);
		}
		
		// Update is called once per frame
		
		public void Update()
		{		
			float add = Mathf.Sin(m_Time);
			m_Time += Time.deltaTime * m_Period;
			
			m_Period = Mathf.Lerp(m_Period, m_NextPeriod, m_Lerp);
			m_Lerp += Time.deltaTime;
			
			if(m_Lerp >= 1)
			{
				m_Period = m_NextPeriod;
				m_NextPeriod = Random.Range(0.4f, 1.6f);
				m_Lerp-=1;
			}
			
			add /= 10;
			
			// Any step that would carry the sway past 20 degrees either way is dropped, so the
			// angle stays within ±20.
			if(Mathf.Abs(m_Angl+add) > 20)
			{
				add = 0;
			}
			
			m_Angl += add;
			
			transform.localRotation = Quaternion.AngleAxis(StartFrom+m_Angl, new Vector3(0, 0, 1));
		}
	}
}
