/*
 * Shows named tutorial panels one at a time, switching the game into the tutorial state while one
 * is up. ShowTutorial records a name as seen and queues it. Update keeps Visible in step with the
 * fade, handles clicks, and lets UpdateShow open the next queued panel once nothing is visible.
 * The seen list is saved as XML in PlayerPrefs with the no-show flag, and Start must run before
 * ShowTutorial because it fills the name map.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using System.Text;

namespace Assets.Script.Special
{
	using Tools;
	using Battle;

public class Tutorial : MonoBehaviour
{
	bool 								m_DesableTutorial = false;

	public	Transform					m_Check;
	
	public	Transform 					m_Colider;

	AlphaSwitch							m_TutorialScreen;

	private bool						m_Visible;

	Dictionary<string, Transform>		m_TutorialsMap = new Dictionary<string, Transform>();

	Transform							m_PrivTutor;

	List<string>						m_WasShown = new List<string>();

	Queue<string>						m_ShowQueue = new Queue<string>();

	public List<Transform>				Tutorials;
	
	public bool NoShow
	{
		get { return m_DesableTutorial; }
		private set
		{ 
			 m_DesableTutorial = value;
			
			m_Check.renderer.enabled = value;
		}
	}

	public bool Visible 
	{
		get { return m_Visible; }
		private set
		{
			m_Visible = value;
			
			m_Colider.gameObject.SetActive(m_Visible);
			
			// When the panel closes after the no-show box was ticked, play resumes here, because
			// the OK path only resumes once the queue is empty.
			if(!m_Visible && m_DesableTutorial && Game.State == GameState.GS_TUTORIAL)
			{
				Game.State = GameState.GS_IN_GAME;
			}
		}
	}
		
	public void Save()
	{
		XmlSerializer serializer = new XmlSerializer (typeof(List<string>));
		
		using(StringWriter textWriter = new StringWriter())
		{
			serializer.Serialize(textWriter, m_WasShown);
			
			PlayerPrefs.SetString("Tutorial", textWriter.ToString());
		}
		
		// NoShow is stored as 1 or 0 under the "EnableTutorial" key.
		PlayerPrefs.SetInt("EnableTutorial", NoShow ? 1 : 0);
	}
		
	public void Load()
	{
		if(PlayerPrefs.HasKey("Tutorial"))
		{
			XmlSerializer serializer = new XmlSerializer(typeof(List<string>));
			
			StringReader textReader = new StringReader(PlayerPrefs.GetString("Tutorial"));
			
			m_WasShown = serializer.Deserialize(textReader) as List<string>;
		}

		if(PlayerPrefs.HasKey("EnableTutorial"))
		{
			NoShow = PlayerPrefs.GetInt("EnableTutorial") > 0;
		}
	}

	public void Start()
	{
		m_TutorialScreen = GetComponent<AlphaSwitch>();
		
        m_TutorialScreen.InstantSwitch(false);
		
		transform.localPosition = new Vector3(0, -1.122273f, 5);
		
		m_Check.renderer.enabled = false;

		Visible = false;

		foreach(var tutor in Tutorials)
		{
			// Tutorial object names must be unique, since Dictionary.Add throws on a repeated key.
			m_TutorialsMap.Add(tutor.name, tutor);

			tutor.localPosition = Vector3.zero;

			tutor.gameObject.SetActive(false);
		}
	}

	public void ShowTutorial(string _Name)
	{
		if(m_WasShown.Contains(_Name))
			return;

		// The name is recorded before the NoShow and lookup checks, so a name skipped here is not
		// queued again unless ResetTutorials clears the list.
		m_WasShown.Add(_Name);

		if(NoShow)
			return ;

		Transform tutor;
		m_TutorialsMap.TryGetValue(_Name, out tutor);

		if(tutor == null)
			return ;

		m_ShowQueue.Enqueue(_Name);
	}

	void SwitchTutor(Transform _Tutor)
	{
		if(m_PrivTutor != null)
		{
			m_PrivTutor.gameObject.SetActive(false);
		}

		Game.State = GameState.GS_TUTORIAL;

		m_PrivTutor = _Tutor;

		_Tutor.gameObject.SetActive(true);

		Visible = true;

		m_TutorialScreen.Swich(true, 2.0f);
	}

	public void UpdateShow()
	{
		if(Game.State != GameState.GS_TUTORIAL && Game.State != GameState.GS_IN_GAME)
			return;

		if(NoShow || Visible || m_ShowQueue.Count == 0)
			return ;

		SwitchTutor(m_TutorialsMap[m_ShowQueue.Dequeue()]);
	}

	public void Update()
	{
		if(!m_TutorialScreen.Busy())
		{
			// Visible is taken from the fade only once it settles, so a panel fading out still
			// counts as visible and blocks the next one.
			Visible = m_TutorialScreen.Value() > 0;
		}

		UpdateClick();
		UpdateShow();
	}

	private void UpdateClick()
	{
		if(Game.State != GameState.GS_TUTORIAL && Game.State != GameState.GS_IN_GAME)
			return ;

		if(Input.GetMouseButtonDown(0))
		{
			RaycastHit hitInfo = new RaycastHit();
			
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			
			if(Physics.Raycast(ray, out hitInfo))
			{	
				if(hitInfo.transform != null)
				{
					if(hitInfo.transform.tag == "NoShow")
					{
						NoShow = !NoShow;
					}
					else if(hitInfo.transform.tag == "OkTutorial")
					{
						m_TutorialScreen.Swich(false, 2.0f);

						// State and progress are saved only after the last queued panel is
						// dismissed; otherwise UpdateShow opens the next panel when the fade ends.
						if(m_ShowQueue.Count == 0)
						{
							Save();

							Game.State = GameState.GS_IN_GAME;
						}
					}
				}
			}	
		}
	}

	public void ResetTutorials()
	{
		m_WasShown.Clear();

		NoShow = false;
	}
}
}
