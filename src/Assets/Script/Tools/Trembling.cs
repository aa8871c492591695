/*
 * Shakes an object about AXI in bursts. While enabled, it rocks by Angle every Latency seconds for
 * ActivTime seconds, then snaps back and rests for TimeOut seconds. TimeOut is a countdown timer
 * whose Update subtracts the frame time and returns true while time is left.
 */
using UnityEngine;

namespace Assets.Script.Tools
{
		class TimeOut
		{
				private float m_Time;
			
				public void Set(float _Time)
				{
						m_Time = _Time;
				}
			
				public bool Update()
				{
						if(m_Time > 0.0f)
						{
								m_Time -= Time.deltaTime;
						}
			
						return m_Time > 0.0f;
				}
			
				public bool IsOut()
				{
						return m_Time <= 0.0f;
				}
		}
    public class Trembling : MonoBehaviour
    {
			
	    public Vector3 AXI = new Vector3(0f, 1f, 0f);
	    public float	 Angle = 0f;
	    public float	 Latency = 0.2f;
	    public float	 Speed = 1f;
	    public float	 TimeOut = 1f;
	    public float	 ActivTime = 0.5f;
			
	    private float m_Time;
	    private Quaternion m_OrigRot;
			
			
	    private TimeOut m_Latency = new TimeOut();
	    private TimeOut m_TimeOut = new TimeOut();
	    private TimeOut m_ActivTime = new TimeOut();
			
	    private int				m_Turn = 0;
			
	    private bool			m_Enable = false;
	    public bool			Enable
	    {
				get { return m_Enable; }
				set {
						m_Enable = value;
						if(!m_Enable)
						{
								// Disabling before Start runs Init first, so m_OrigRot holds the
								// current rotation to restore.
								if(!m_Init)
								{
										Init();
								}
								transform.rotation = m_OrigRot;
								m_Turn = 0;
						}
				}
	    }
			
			
	    private bool m_Init = false;	 
			
	    // Use this for initialization
	    public void Start()
	    {
				if(!m_Init)
				{
						Init();
				}
	    }
			
	    private void Init()
	    {
				m_OrigRot = transform.rotation;
				m_Init = true;
				m_Latency.Set(Latency);
				m_TimeOut.Set(0);
				m_ActivTime.Set(ActivTime);
	    }
			
	    // Update is called once per frame
	    public void Update()
	    {
				if(!m_Enable)
				{
						return;
				}
				
				if(!m_TimeOut.Update())
				{
						if(m_ActivTime.Update())
						{
								if(!m_Latency.Update())
								{
										// The first step turns by Angle and later steps by twice
										// Angle in alternating directions, so the object swings
										// between +Angle and -Angle around its start.
										if (m_Turn > 0)
										{
												m_Turn = -2;
										}
										else if(m_Turn < 0)
										{
												m_Turn = 2;
										}
										else
										{
												m_Turn = 1;
										}
										
										transform.RotateAround(AXI, Angle * m_Turn);
										m_Latency.Set(Latency);
								}
						}
						else
						{
								transform.rotation = m_OrigRot;
								// this.TimeOut is the float field, which shares its name with the
								// timer class.
								m_TimeOut.Set(this.TimeOut);
								m_Turn = 0;
						}
				}
				else
				{
						m_ActivTime.Set(ActivTime);
				}
	    }
    }
}
