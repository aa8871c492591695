/*
 * Drives one cocktail order on screen. It rolls random colour amounts and an optional special gem,
 * prices the order, and rates it against the current guest's attitudes. It then shows the result
 * through text meshes and swapped meshes. NeedChange or NeedChangeOpposite picks the special and
 * raises a flag; Update then runs StartChange, which flips the panel and calls Change at the
 * halfway point to reroll components, price and quality. SetHandler must be called before any
 * Change outside the main menu, including the one Start makes, because quality and special checks
 * read m_Handler.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Assets.Script.Special
{
using Tools;
using Battle;

	public class Request : MonoBehaviour
	{
		/// <summary>
		/// -1 means no special; otherwise it indexes both Special (meshes) and SpecialGems, so the
		/// two lists must line up entry for entry.
		/// </summary>
		private int m_SpecialID = -1;
		public int m_MaxCount = 1;
		/// <summary>
		/// Exclusive upper bound for Random.Range, so each enabled colour gets 1 to m_MaxUp-1
		/// units; with 7 that is 1 to 6.
		/// </summary>
		private int m_MaxUp = 7;
		/// <summary>
		/// Order is Green, Yellow, Pink, Red, the same indices CalculateQuality uses for the
		/// guest's Attitude array.
		/// </summary>
		private int []m_Components = new int[4];

		public AudioSource CoctailRedy;
		public AudioSource CreateCoctail;
		public Transform RequestImage;
		public Transform SpecialImage;

		public Transform Halo;
		public AlphaSwitch SpecialGlow;

		public List<Transform> Coctails;
		public List<Transform> Special;
		public List<Gem> SpecialGems;

		public TextMesh GreenText;
		public TextMesh YellowText;
		public TextMesh PinkText;
		public TextMesh RedText;
		public TextMesh MoneyText;
		public TextMesh QualityText;
		
		private Transform m_Reqest;

		public int Green;
		public int Yellow;
		public int Pink;
		public int Red;
		public int Money;
		public bool m_EnableSpecial = false;
		private Gem m_NeedSpecial = null;
		public int m_Quality = 0;
		private int m_Plus = 0;
		/// <summary>
		/// +1 while the panel turns towards 90 degrees, -1 while it turns back to 0.
		/// </summary>
		private int m_ChangeSign = 1;
		private int m_ScaleGlow = 0; // 1 - up, -1 - down, 0 - none
		private bool m_SoundPlayed = false;
		
		private bool m_NeedChange = false;
		private float m_Angle = 0.0f;

		private float m_PriceCoeff = 1.0f;
		
		private DataHandler m_Handler = null;

		/// <summary>
		/// Each flag is 0 or 1, so it multiplies the rolled amount and the flags sum to the colour
		/// count.
		/// </summary>
		private int m_EnableGreen = 0;
		private int m_EnableYellow = 0;
		private int m_EnablePink = 0;
		private int m_EnableRed = 0;

		private bool m_Opposite = false;

		public int SpecialID
		{
			get { return m_SpecialID; }
		}

		public void Start()
		{
			AudioControl.AddSound(CreateCoctail);
			AudioControl.AddSound(CoctailRedy);

			// The panel that flips is RequestImage's parent; StartChange rotates it.
			m_Reqest = RequestImage.parent;
			Change();
            CanCollect(false);
		}

		private void Update()
		{
			StartChange();
			UpdateGlow();
		}

		public Gem NeedSpecial
		{
			get { return m_NeedSpecial; }
		}

		public void NeedChange()
		{
			m_NeedChange = true;

			// Range(0, 100) <= 50 hits 51 of the 100 values, so a special is rolled about 49% of
			// the time, and only when EnableSpecial allows it.
			m_SpecialID = UnityEngine.Random.Range(0, 100) <= 50 || !EnableSpecial() ? -1 : UnityEngine.Random.Range(0, Special.Count);

			if (m_SpecialID >= 0)
			{
				m_NeedSpecial = SpecialGems[m_SpecialID];
			}
			else
			{
				m_NeedSpecial = null;
			}
		}

		public bool CollectSpecial(Gem _Gem)
		{
			// Matched by GemName; a hit clears the need, so the same order cannot take a second
			// special.
			if (m_NeedSpecial != null && _Gem.GemName == m_NeedSpecial.GemName)
			{
				m_NeedSpecial = null;
				
				SpecialGlow.Swich(true, 5);

				return true;
			}

			return false;
		}

		public bool Changing()
		{
			return m_NeedChange;
		}

		public int MaxUp
		{
			get { return m_MaxUp; }
			// Capping at 15 bounds each colour amount at 14.
			set { m_MaxUp = Math.Min(value, 15); }
		}

		public int [] Components
		{
			get { return m_Components; }
			set { m_Components = value; }
		}

		void Change()
		{
			ChangeSpecial();
			
			ChangeComponents();
			
			int colourCount = m_EnableGreen + m_EnablePink + m_EnableRed + m_EnableYellow;

			// With Green 3 and Pink 4 (two colours) and coefficient 1: (1.1 * 7 - 1) * 0.7 = 4.69,
			// cast to 4; a special then adds 25 for 29.
			Money = (int)((1.1f * (Green + Yellow + Pink + Red) - (colourCount - 1)) * 0.7f * m_PriceCoeff);

			Money += m_NeedSpecial != null ? (int)(25  * m_PriceCoeff) : 0;

			// Keeps the price at least 1 when many colours or a low coefficient push it to zero or
			// below.
			Money = Mathf.Max(Money, 1);

			// Every new order starts not collectible: the halo shrinks and the ready sound is
			// re-armed.
			CanCollect(false);
			CalculateQuality();
		}

		void ChangeComponents()
		{
			if(m_Opposite)
			{
				// Rerolls until CalculateQuality leaves m_Plus at 0 or more, so the guest's rating
				// is not negative; the flag is cleared afterwards, so only one change is biased.
				do
				{
					ChangeComponentsOnce();
					CalculateQuality();
				}
				while(m_Plus < 0);
			}
			else
			{
				ChangeComponentsOnce();
			}

			m_Opposite = false;
		}

		void ChangeComponentsOnce()
		{
			m_EnableGreen = UnityEngine.Random.Range(0, 100) <= 50 ? 0 : 1;
			m_EnableYellow = UnityEngine.Random.Range(0, 100) <= 50 ? 0 : 1;
			m_EnablePink = UnityEngine.Random.Range(0, 100) <= 50 ? 0 : 1;
			m_EnableRed = UnityEngine.Random.Range(0, 100) <= 50 ? 0 : 1;

			// All four flags are redrawn together until at least one is on, so the bits string in
			// UpdateVals is never all zeros.
			while(m_EnableGreen == 0 && m_EnableYellow == 0 && m_EnablePink == 0 && m_EnableRed == 0)
			{
				m_EnableGreen = UnityEngine.Random.Range(0, 100) <= 50 ? 0 : 1;
				m_EnableYellow = UnityEngine.Random.Range(0, 100) <= 50 ? 0 : 1;
				m_EnablePink = UnityEngine.Random.Range(0, 100) <= 50 ? 0 : 1;
				m_EnableRed = UnityEngine.Random.Range(0, 100) <= 50 ? 0 : 1;
			}

			int colourCount = m_EnableGreen + m_EnablePink + m_EnableRed + m_EnableYellow;

			// Switches off randomly picked colours one at a time; a pick that lands on a colour
			// already off just retries, until at most m_MaxCount remain.
			if(colourCount > m_MaxCount)
			{
				do
				{
					int pick = UnityEngine.Random.Range(0, 4);

					switch(pick)
					{
					case 0:
						if(m_EnableGreen > 0)
						{
							m_EnableGreen = 0;

							colourCount--;
						}

						break;
					case 1:
						if(m_EnablePink > 0)
						{
							m_EnablePink = 0;

							colourCount--;
						}

						break;
					case 2:
						if(m_EnableRed > 0)
						{
							m_EnableRed = 0;
							
							colourCount--;
						}

						break;
					case 3:
						if(m_EnableYellow > 0)
						{
							m_EnableYellow = 0;
							
							colourCount--;
						}

						break;
					}
				}
				while(colourCount > m_MaxCount);
			}
			
			Green = UnityEngine.Random.Range(1, m_MaxUp) * m_EnableGreen;
			Yellow = UnityEngine.Random.Range(1, m_MaxUp) * m_EnableYellow;
			Pink = UnityEngine.Random.Range(1, m_MaxUp) * m_EnablePink;
			Red = UnityEngine.Random.Range(1, m_MaxUp) * m_EnableRed;
			m_Components[0] = Green;
			m_Components[1] = Yellow;
			m_Components[2] = Pink;
			m_Components[3] = Red;
		}

		void ChangeSpecial()
		{
			SpecialGlow.InstantSwitch(false);

			if (m_SpecialID >= 0)
			{
				// Only the shared mesh is copied from the chosen Special entry; the list object
				// itself is not moved or shown.
				SpecialImage.GetComponent<MeshFilter>().sharedMesh = Special[m_SpecialID].GetComponent<MeshFilter>().sharedMesh;
				SpecialImage.renderer.enabled = true;
			}
			else
			{
				SpecialImage.renderer.enabled = false;
			}
		}

		public int Plus
		{
			get { return m_Plus; }
			set { m_Plus = value;}
		}

		public int Quality
		{
			get { return m_Quality; }
		}

		public void CalculateQuality()
		{
			// In the main menu nothing is rated or redrawn, and m_Plus keeps its last value.
			if(Game.State == GameState.GS_IN_MAIN_MENU)
				return;

			m_Plus = 0;

			float plus = 0;
			float zero = 0;
			float minus = 0;

			float allComps = 0;

			int [] guestAttitude = m_Handler.Guest.CurrGuest.Attitude;

			for(int i = 0; i < 4; ++i)
			{
				if(guestAttitude[i] > 0)
				{
					plus += m_Components[i];
				}
				else if(guestAttitude[i] < 0)
				{
					minus += m_Components[i];
				}
				else
				{
					zero += m_Components[i];
				}

				allComps += m_Components[i];
			}

			// With attitudes [1,0,-1,0] and components [6,0,1,0]: lean = (6 - 1) / 7 ≈ 0.71, above
			// 0.44 but not 0.72, so rating 2 and quality 15.
			float lean = (plus - minus) / allComps;
			
			float absVal = Mathf.Abs(lean);

			int rating = 0;
			if(absVal > 0.72f) rating = 3;
			else if(absVal > 0.44f) rating = 2;
			else if(absVal > 0.16f) rating = 1;

			// With lean equal to 0, Mathf.Sign returns 1, so rating is still 0 either way.
			rating *= (int)Mathf.Sign(lean);
			
			m_Plus = rating;

			// The quality starts at 5 and moves by 5 a rating step; the ice bucket raises it.
			m_Quality = 5 + 5 * m_Plus;

			UpdateVals();
		}

		public void UpdateGlow()
		{
			if(m_ScaleGlow == 0)
				return;

			// Scales by 3 units per second, so a full grow from 0 to 1 takes about a third of a
			// second.
			float dt = Time.deltaTime * 3;

			Vector3 step = new Vector3(dt, dt, dt);

			if(m_ScaleGlow > 0)
			{
				Halo.localScale += step;

			}
			else
			{
				Halo.localScale -= step;
			}

			if(Halo.localScale.x >= 1)
			{
				Halo.localScale = new Vector3(1, 1, 1);
				m_ScaleGlow = 0;
			}
			
			if(Halo.localScale.x <= 0)
			{
				Halo.localScale = new Vector3(0, 0, 0);
				m_ScaleGlow = 0;
			}
		}

		public void CanCollect(bool _Val)
		{
			if(_Val)
			{
				// m_SoundPlayed stops the ready sound from firing again on repeated true calls until
				// a false call resets it.
				if(!CoctailRedy.isPlaying && !m_SoundPlayed)
				{
					CoctailRedy.Play();
				}

				m_SoundPlayed = true;

				m_ScaleGlow = 1;
			}
			else
			{
				m_SoundPlayed = false;

				m_ScaleGlow = -1;
			}
		}

		void StartChange()
		{
			if(!m_NeedChange)
				return ;

			Vector3 y = new Vector3(0, 1, 0);
			Vector3 x = new Vector3(1, 0, 0);

			// At 400 degrees per second, each 90 degree half-turn takes about 0.225 s.
			float dt = m_ChangeSign * Time.deltaTime * 400;

			m_Angle += dt;

			if(m_Angle >= 90)
			{
				// Content is swapped while the panel is edge-on at 90 degrees, before it turns
				// back.
				Change();

				m_ChangeSign = -1;

				m_Angle = 90;

				m_Reqest.Rotate(y, dt);

				MoneyText.transform.Rotate(x, dt);
			}
			else if(m_Angle <= 0)
			{
				m_NeedChange = false;

				m_ChangeSign = 1;

				m_Angle = 0;

				// Rotating by the negative of the current Euler angle snaps the panel and money
				// text back to zero, removing drift left by frame-sized steps.
				m_Reqest.Rotate(y, -m_Reqest.rotation.eulerAngles.y);

				MoneyText.transform.Rotate(x, -MoneyText.transform.rotation.eulerAngles.x);
			}
			else
			{
				m_Reqest.Rotate(y, dt);

				MoneyText.transform.Rotate(x, dt);
			}
		}

		public void SetPriceCoeff(float _PriceCoeff)
		{
			m_PriceCoeff = _PriceCoeff;
		}

		public void SetHandler(DataHandler _DataHandler)
		{
			m_Handler = _DataHandler;
		}

		public void IncrCoctail(float _Val)
		{
			// Both values truncate, so quality 15 at 1.5 becomes 22.
			m_Quality = (int)(m_Quality * _Val);
			Money = (int)(Money * _Val);
			UpdateVals();
		}

		void UpdateVals()
		{
			// show updated components text.
			GreenText.text = Green.ToString();
			YellowText.text = Yellow.ToString();
			PinkText.text = Pink.ToString();
			RedText.text = Red.ToString();

			GreenText.renderer.enabled = m_EnableGreen > 0;
			YellowText.renderer.enabled = m_EnableYellow > 0;
			PinkText.renderer.enabled = m_EnablePink > 0;
			RedText.renderer.enabled = m_EnableRed > 0;

			// Bits in the order red, pink, yellow, green form a binary number. Red and green on
			// gives "1001" = 9, so the index is 8; with at least one colour on, the index runs 0
			// to 14.
			string bits = m_EnableRed.ToString() + m_EnablePink.ToString() + m_EnableYellow.ToString() + m_EnableGreen.ToString();

			int meshIndex = Convert.ToInt32(bits, 2);
			meshIndex--;
			meshIndex = Mathf.Clamp(meshIndex, 0, Coctails.Count);

			// show updated request image.
			RequestImage.GetComponent<MeshFilter>().sharedMesh = Coctails[meshIndex].GetComponent<MeshFilter>().sharedMesh;	

			// show updated mony text.
			MoneyText.text = Money.ToString() + "$";

			// show updated quality text.
			QualityText.text = m_Plus.ToString("+#;-#;");
		}

		public void SetPrice(int _Val)
		{
			Money = _Val;

			UpdateVals();
		}

		public void IncPlus()
		{
			// Moves up one rating step and adds the same 5 quality points per step that
			// CalculateQuality uses.
			m_Plus++;

			m_Quality += 5;

			UpdateVals();
		}

		bool EnableSpecial()
		{
			if(!m_EnableSpecial)
				return false;

			int count = 0;

			// Counts the other requests that hold a special; this request's own old id is skipped
			// so it does not block itself.
			foreach(var req in m_Handler.Requests)
			{
				if(req == this)
					continue ;

				if(req.SpecialID != -1)
					count++;
			}

			// A special is allowed only while fewer than two other requests have one.
			return count < 2;
		}

		public void NeedChangeOpposite()
		{
			// Makes the next Change reroll components until the guest's rating is not negative.
			m_Opposite = true;
			
			m_NeedChange = true;
			
			m_SpecialID = UnityEngine.Random.Range(0, 100) <= 50 || !EnableSpecial() ? -1 : UnityEngine.Random.Range(0, Special.Count);
			
			if (m_SpecialID >= 0)
			{
				m_NeedSpecial = SpecialGems[m_SpecialID];
			}
			else
			{
				m_NeedSpecial = null;
			}
		}
	}
}
