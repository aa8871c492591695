/*
 * Drives a ship that is repaired one part at a time and plays a flight animation after each
 * repair. Every frame, Update calls CheckCondition, which tests the counters in the UFOConditions
 * object against three thresholds for the current step. When all three are met, GetRepair shows a
 * popup, reveals the part, advances m_CurrentRepair, resets the counters and calls StartAnalys.
 * While the game is in the dock state, UpdateState then runs the animation for the new step
 * through BezierMove, Trembling and two TimeOut timers until m_Analys turns false, and the
 * conditions panel returns. Save and Load keep the counters and the step in PlayerPrefs as XML.
 * Start must run first, because it captures the ground position and the helper components that the
 * other methods use.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;
using System.Collections.Generic;
using Assets.Script.Battle;
using Assets.Script.Tools;

namespace Assets.Script.Special
{
	/// <summary>
	/// Корабль
	/// </summary>
	public class UFO : MonoBehaviour {
		/// <summary>
		/// Plays during the beacon and drilling animations of steps 0 and 1, and is stopped by
		/// Update once it is idle and no animation is running.
		/// </summary>
		public SoundFade UfoStart;						// Взлёт cо сварками
		public SoundFade UfoFly;						// Гудление пропеллера в небе
		public SoundFade UfoProblem;					// Переменный момент в небе

		/// <summary>
		/// EndGame fades it in and enables its collider, and NewGame hides it again and disables
		/// the collider.
		/// </summary>
		public AlphaSwitch WinImage;					// Победа!
		/// <summary>
		/// EndGame swaps its shader to Off and disables its collider, and NewGame restores the On
		/// shader and the collider.
		/// </summary>
		public OnOffAudio DockButton;					// Стартовая кнопка

		/// <summary>
		/// Shows "[n/total]" with n = m_CurrentRepair + 1, so after the first repair of 12 parts it
		/// reads [2/12].
		/// </summary>
		public EasyFontTextMesh Numbers;				// [1/12]
		public AchivmentPopup ItemPopup;				// Что заменили

		/// <summary>
		/// UpdateState copies the ship's height onto this camera while an animation runs, and keeps
		/// the camera's x and z.
		/// </summary>
		public Camera MainCamera;						// Камера	[Y]
		public Blink Light;								// Сигнальный маяк

		/// <summary>
		/// Hidden instantly when a repair is granted and faded back in by ShowConditions once the
		/// animation ends.
		/// </summary>
		public AlphaSwitch Condition;					// Условия выполнения
		public EasyFontTextMesh ConditionHeader;		// Заголовок выполнения
		public EasyFontTextMesh Condition1;				// Условие 1
		public EasyFontTextMesh Condition2;				// Условие 2
		public EasyFontTextMesh Condition3;				// Условие 3
		/// <summary>
		/// Each cross renderer is switched on when the matching condition of the current step is
		/// met.
		/// </summary>
		public Transform Cross1;						// Крестик 1
		public Transform Cross2;						// Крестик 2
		public Transform Cross3;						// Крестик 3
		/// <summary>
		/// Shows the mesh and material of the next part still to be earned.
		/// </summary>
		public Transform Icon;							// Иконка детали

		public AboutAchievement AchivControl;			// Контроль за достижениями

		/// <summary>
		/// The list order is the repair order: indices below m_CurrentRepair are installed, and
		/// index m_CurrentRepair is the next part. Start reads index 0, so the list cannot be
		/// empty.
		/// </summary>
		public List<UFOItem> Components;				// Компоненты корабля

        /// <summary>
        /// Half-width of the square around m_SkyLoc from which each hover target is picked. With
        /// Radius 1, the x and y offsets each fall between -1 and 1.
        /// </summary>
        public float Radius = 1f;						// Радиус полёта
		

		/// <summary>
		/// Other code fills in the counters. A fresh object replaces this one after each repair, so
		/// every part starts counting from zero.
		/// </summary>
		private UFOConditions m_Conditions = new UFOConditions();		// Условия

		/// <summary>
		/// Number of installed parts, which is also the index of the next part. It selects both the
		/// condition set and the animation.
		/// </summary>
		private int m_CurrentRepair;					// Текущая деталька

		private BezierMove m_Mover;						// Двигатель
		private Trembling m_Trembler;					// Свёрла
		/// <summary>
		/// Ground position captured in Start. Rise and Fall measure heights from it, and NewGame
		/// moves the ship back to it.
		/// </summary>
		private Vector3 m_StartFrom;					// Начальная точка

		/// <summary>
		/// Previous waypoint of the flight path. Each new curve leaves in the direction pointing
		/// away from it, so consecutive curves join smoothly.
		/// </summary>
		private Vector3 m_PrivLoc;						// Прежнее местопложение

        /// <summary>
        /// True while the animation after a repair is still running; UpdateState does nothing while
        /// it is false.
        /// </summary>
        private bool m_Analys;							// В процессе!
        /// <summary>
        /// Set once the climb is complete, so later frames skip Rise and go straight to hovering.
        /// </summary>
        private bool m_InSky;							// В небе!
        /// <summary>
        /// True while climbing or hovering; false switches the animation over to the fall.
        /// </summary>
        private bool m_StilTramble = true;				// Свёрлит в небе!
        /// <summary>
        /// Centre of the hover, captured when a hover phase begins.
        /// </summary>
        private Vector3 m_SkyLoc;						// Координата в небе
        private TimeOut m_TimeOut = new TimeOut();		// Таймаут
        /// <summary>
        /// Times the drilling and hover phases; Update ticks it only in the dock state.
        /// </summary>
        private TimeOut m_PhaseTimeOut = new TimeOut();		// Таймаут
        /// <summary>
        /// Times how long the beacon stays lit in LightBlink.
        /// </summary>
        private TimeOut m_LightTimer = new TimeOut();	// Таймер мигания лампочки
        /// <summary>
        /// Marks an active hover in FlyInSky, the way Trembler.Enable marks one in TrambleInSky.
        /// </summary>
        private bool m_Fly;								// В небе!!!
        /// <summary>
        /// Result of the latest CheckCondition; GetRepair clears it.
        /// </summary>
        private bool m_CanRepair;						// Условия установки выполнены

        /// <summary>
        /// Read through ShowRepair. It is set when a part is granted, cleared once the animation
        /// starts, and persisted by Save.
        /// </summary>
        private bool m_ShowRepair = true;				// Показывать кнопку ремонта
        /// <summary>
        /// Set by EndGame. It stops CheckCondition, hides the repair button and makes Load skip the
        /// saved counters.
        /// </summary>
        private bool m_GameEnd;							// В игре!

        private bool m_CanSave;							// Можем ли сохранять? (на таверне)

		/// <summary>
		/// Returns the live object, so other code updates the counters in place. A reference cached
		/// before a repair points to the object that ResetConditions replaced.
		/// </summary>
		public UFOConditions	Conditions														// Условия
		{ get { return m_Conditions; } set { m_Conditions = value; } }

		/// <summary>
		/// The setter only changes the step; the icon, header and numbers are left as they were.
		/// </summary>
		public int CurrentRepair 																// Ступень ремонта
		{ get { return m_CurrentRepair; } set { m_CurrentRepair = value; }} 	

        // Use this for initialization
		public void Start () {
            // Регистрируем сиренин звук
           
            AudioControl.AddSound(UfoStart.AudioSrc());
            // Each sound source is registered with AudioControl before being stopped, so all three
            // start silent.
            AudioControl.AddSound(UfoFly.AudioSrc());
            AudioControl.AddSound(UfoProblem.AudioSrc());

            // Все звуки отключаем
            UfoStart.Stop();
            UfoFly.Stop();
            UfoProblem.Stop();

			// Получаем фенки
			m_Mover = GetComponent<BezierMove>();
			// Both components must sit on the same GameObject, because Rise, Fall and the hover
			// methods use them directly.
			m_Trembler = GetComponent<Trembling>();

			// Запоминаем стартовую точку
			m_StartFrom = transform.position;

			// Отключаем лампочу
			Light.renderer.enabled = false;
			// Turns off both the renderer and the Blink component, so the beacon neither shows nor
			// animates until the animation code lights it.
			Light.enabled = false;

			// Запоминаем прежнее местоположение
			m_PrivLoc = m_StartFrom;

			// первый шажок в ремонте
			m_CurrentRepair = 0;

			// Скрываем победу
			WinImage.InstantSwitch(false);

			// Скрываем компоненты
			foreach (UFOItem lv_Item in Components)
            {	
				// Each part is hidden without a fade, and its Name is replaced once by the
				// localised text that the header and the popup later show.
				lv_Item.InstantSwitch(false);
				lv_Item.Name = Localisation.Local(lv_Item.Name);
            }

			// Скрываем условия
			Condition.InstantSwitch(false);

			// Начинаем анализ условий
			StartAnalys();

			// Первая деталь
			Icon.GetComponent<MeshFilter>().sharedMesh = Components[m_CurrentRepair].GetComponent<MeshFilter>().sharedMesh;

			// Сохдаём матерал
			Color OldColor = Icon.renderer.material.color;
			// The colour read before the swap is written back, so the icon takes the part's
			// material but keeps its own earlier tint.
			Icon.renderer.material = Components[m_CurrentRepair].renderer.material;
			Icon.renderer.material.color = OldColor;

			// The header names the part being worked toward.
			ConditionHeader.Text = Components[m_CurrentRepair].Name;
		}

		/// <summary>
		/// Called on start and after every granted repair. It re-arms the animation and clears the
		/// sky flags, so the next UpdateState begins the beacon, drilling or climb for the new
		/// step.
		/// </summary>
		public void StartAnalys() {
			// Неее, пока рано
			m_Analys = true;										// В ходе исследований
			m_StilTramble = true;									// Посверлить
			m_InSky = false;										// А то сверлит :)
			m_Fly = false;											// В небе :)
			// Both timers restart from zero for the new animation.
			m_PhaseTimeOut.Set(0);										// Сбрасываем таймаут
			m_LightTimer.Set(0);									// И таймаут маяка
		}

		/// <summary>
		/// Записывает состояние
		/// </summary>
		public void Save() {
			// Записываем данные
			m_Conditions.CurrentRepair = m_CurrentRepair;								// Записываем шаг игры

			// The step was copied into the conditions object just above, so one XML string under
			// "UFOSave" holds both the progress and the counters.
			XmlSerializer lv_Saver = new XmlSerializer(typeof(UFOConditions));
			using (StringWriter lv_Writer = new StringWriter()) {
				lv_Saver.Serialize(lv_Writer, m_Conditions);							// Серриализуем состояние
			
				// Сохраняем
				PlayerPrefs.SetString("UFOSave", lv_Writer.ToString());
			}
			// PlayerPrefs has no bool type, so the flags are stored as 1 or 0.
			PlayerPrefs.SetInt("EndGame", m_GameEnd ? 1 : 0);
            PlayerPrefs.SetInt("ShowRepair", m_ShowRepair ? 1 : 0);
        }

		/// <summary>
		/// Считывание состояния
		/// </summary>
		public void Load() {


            // The key is absent before the first save; in that case m_ShowRepair keeps its current
            // value.
            if (PlayerPrefs.HasKey("ShowRepair"))
            {
                m_ShowRepair = PlayerPrefs.GetInt("ShowRepair") > 0;
            }

            // EndGame runs before the counters are loaded. Because it sets m_GameEnd, the block
            // below is then skipped and the step stays 0.
            if (PlayerPrefs.HasKey("EndGame") && (PlayerPrefs.GetInt("EndGame") > 0)) {
				EndGame();
			}
			// Without a save, loading starts from the first part.
			m_CurrentRepair = 0;

			if ((!m_GameEnd) && (PlayerPrefs.HasKey("UFOSave"))) {			
				XmlSerializer lv_Loader = new XmlSerializer(typeof(UFOConditions));
				StringReader lv_Reader = new StringReader(PlayerPrefs.GetString("UFOSave"));
				// The whole conditions object is replaced by the deserialised one, together with
				// its counters and step.
				m_Conditions = (UFOConditions)lv_Loader.Deserialize(lv_Reader);

				// Получаем шаблон
				m_CurrentRepair = m_Conditions.CurrentRepair;

                // Installed parts, the indices below the saved step, are shown without a fade.
                for (int i = 0; i < m_CurrentRepair; i++)
                {
                    Components[i].InstantSwitch(true);
                }

                // Первая деталь
                Icon.GetComponent<MeshFilter>().sharedMesh = Components[m_CurrentRepair].GetComponent<MeshFilter>().sharedMesh;

                // Сохдаём матерал
                Color OldColor = Icon.renderer.material.color;
                Icon.renderer.material = Components[m_CurrentRepair].renderer.material;
                Icon.renderer.material.color = OldColor;

				// For example, a saved step of 3 with 12 parts gives "[4/12]".
				Numbers.Text = "[" + (m_CurrentRepair + 1) + "/" + Components.Count + "]";
				ConditionHeader.Text = Components[m_CurrentRepair].Name;
			}
		}

		/// <summary>
		/// Обновверление состояния конца
		/// </summary>
		public void UpdateState() {
			// если уже шпаримся, не трогаем
			if ((!m_Analys) || ((m_CurrentRepair > 0) && (Components[m_CurrentRepair - 1].Busy()))) {
				return;
			}

            // The repair button is hidden as soon as the animation starts.
            m_ShowRepair = false;

			// Выбираем анимацию
			UpdateAnimation();

			// Вычисляем, не закончили ли?
			if (!m_Analys) {
				// Первый полёт
				if (m_CurrentRepair >= 2) {
					// Runs only in the frame the animation finished. From step 2 on, that
					// animation included a climb, so a finished step-2 flight unlocks First Fly.
					AchivControl.Statistic.FirstFly = true;
					AchivControl.UnlockAchivement("First Fly");
				}
				// The flight after the eleventh part ends the game (see UpdateAnimation).
				if (m_CurrentRepair >= 11) {
					AchivControl.Statistic.EndGame = true;
					AchivControl.UnlockAchivement("Bye Bye");
				}
			}

			// Камера смотрит на корабль
			Vector3 TargetPos = MainCamera.transform.position;
			// Only the height is matched, so the camera follows the ship up and down without
			// moving sideways.
			TargetPos.y = transform.position.y;
			MainCamera.transform.position = TargetPos;
		}

		/// <summary>
		/// Обновление анимации
		/// </summary>
		private void UpdateAnimation() {
			// активируем маяк
			if (m_CurrentRepair >= 3) {
				Light.renderer.enabled = true;
			}

			// Step 0 is only the beacon: LightBlink returns false when the lit period expires,
			// which ends the animation.
			if (m_CurrentRepair == 0) {												// 1-я деталь
				m_Analys = LightBlink();												// Маяк
				UfoStart.Swich(true, 1f); UfoStart.Play();								// Фонит
			} else if (m_CurrentRepair == 1) {
				// In step 1 the beacon keeps blinking, but only Tramble decides the end: 2 seconds
				// of drilling, then it stops.
				LightBlink();															// Маяк
				m_Analys = Tramble();													// Сверлим
				UfoStart.Swich(true, 1f); UfoStart.Play();								// Фонит
			} else if (m_CurrentRepair == 2) {										// Полетаем
				// Steps 2 to 4 share one pattern and differ only in height (5, 10, 15): climb,
				// shake around the reached point for one 4-second phase, then fall. The animation
				// ends when Fall reports the ground.
				UfoFly.Swich(true, 3f); UfoFly.Play();
				if (m_StilTramble) {											// В воздухе переменные	
					// m_InSky short-circuits the test, so Rise is no longer called once the ship
					// is up. Rise reports true when the height reaches m_StartFrom.y plus the
					// given value.
					if ((m_InSky) || Rise(5f)) {
						UfoProblem.Swich(true, 3f); UfoProblem.Play();
						m_StilTramble = TrambleInSky();							// Сверлим
						m_InSky = true;
					}
				} else {														// Падам
					// Fall returns true at ground level, so its negation ends the animation there.
					UfoProblem.Swich(false, 1f); m_Analys = !Fall();
				}
			} else if (m_CurrentRepair == 3) {
				UfoFly.Swich(true, 3f); UfoFly.Play();
				if (m_StilTramble) {											// В воздухе переменные	
					if ((m_InSky) || Rise(10f)) {
						UfoProblem.Swich(true, 3f); UfoProblem.Play();
						m_StilTramble = TrambleInSky();
						m_InSky = true;
					}
				} else {														// Падам
					UfoProblem.Swich(false, 1f); m_Analys = !Fall();
				}
			} else if (m_CurrentRepair == 4) {
				UfoFly.Swich(true, 3f); UfoFly.Play();
				if (m_StilTramble) {											// В воздухе переменные	
					if ((m_InSky) || Rise(15f)) {
						UfoProblem.Swich(true, 3f); UfoProblem.Play();
						m_StilTramble = TrambleInSky();
						m_InSky = true;
					}
				} else {														// Падам
					UfoProblem.Swich(false, 1f); m_Analys = !Fall();
				}
			} else if (m_CurrentRepair == 5) {
				UfoFly.Swich(true, 3f); UfoFly.Play();
				if (m_StilTramble) {											// В воздухе переменные
					// Step 5 does not hover: once the 17-unit climb is reached, m_StilTramble
					// turns false and the ship falls on the next frame.
					m_StilTramble = !Rise(17f);
					m_TimeOut.Set(1f);
				} else {														// Падам
					m_Analys = !Fall();
				}
			} else if ((m_CurrentRepair >= 6) && (m_CurrentRepair < 11)) {
				// Steps 6 to 10 climb to three times the step, so step 6 reaches 18 and step 10
				// reaches 30.
				Fly(3 * m_CurrentRepair);
			} else if (m_CurrentRepair == 11) {
				// Step 11 climbs to 36 and never falls. Clearing m_Analys once it is up triggers
				// EndGame below.
				UfoFly.Swich(true, 3f); UfoFly.Play();
				if (m_StilTramble) {											// В воздухе переменные	
					if ((m_InSky) || Rise(36f)) {
						m_StilTramble = false;						
						m_InSky = true;
					}
				} else {														// Падам
					m_Analys = false;
				}
			}

			// Если у нас 11 детей, то надо отправить в конец
			if ((m_CurrentRepair >= 11) && (!m_Analys)) {
				// EndGame runs on every frame that meets this test, and it only sets flags and
				// switches.
				EndGame();
			}

			// Если процесс ушёл, значит, надо выключить лампочку
			Light.renderer.enabled = m_Analys;

			if (!m_Analys) {
				// When the animation finishes, the conditions panel returns and all three sounds
				// fade out over 2 seconds. Update then stops them.
				ShowConditions();

				// Выключаем звуки
				UfoStart.Swich(false, 2f);
				UfoFly.Swich(false, 2f);
				UfoProblem.Swich(false, 2f);
			}
		}

		/// <summary>
		/// Has the same climb, hover and fall shape as steps 2 to 4, but hovers through FlyInSky,
		/// which moves the ship without enabling Trembling or the problem sound.
		/// </summary>
		private void Fly(float _Hight) {
			UfoFly.Swich(true, 2f); UfoFly.Play();
			if (m_StilTramble) {											// В воздухе переменные
				if ((m_InSky) || Rise(_Hight)) {
					m_StilTramble = FlyInSky();
					m_InSky = true;
				}
			} else {														// Падам
				m_Analys = !Fall();
			}
		}

        /// <summary>
		/// Функция падения
        /// </summary>
		private bool Fall() {
			// Если мы выше стартового положения
			if (transform.position.y > m_StartFrom.y) {
				// Движуха вошла? Если движуха кончилась, запускаем на новом месте!

				if (!m_Mover.Busy()) {
					AlphaSwitch Switcher = Light.GetComponent<AlphaSwitch>();
					Vector3 StartLoc = transform.position;
					Vector3 EndLoc = m_StartFrom;

					StartLoc.x -= 5f;
					EndLoc.x += 5f;
					
					Switcher.Swich(false, 0.5f);
					// The argument order is start, end, first control point, second control point.
					m_Mover.MoveEx(transform.position, m_StartFrom, StartLoc, EndLoc, 0.5f);
				}
				return false;
			} else {
				return true;
			}
		}

		/// <summary>
		/// Функция взлёта
		/// </summary>
		/// <param name="_Hight">Высота полёта</param>
		private bool Rise(float _Hight) {
			// Если мы не внаменитастиском уровне
			if (transform.position.y < m_StartFrom.y + _Hight) {
				// Движуха вошла? Если движуха кончилась, запускаем на новом месте!
				
				if (!m_Mover.Busy()) {
					AlphaSwitch Switcher = Light.GetComponent<AlphaSwitch>();
					Vector3 StartLoc = transform.position;
					Vector3 EndLoc = m_StartFrom + new Vector3(0, _Hight, 0);
					
					StartLoc.x -= 5f;
					EndLoc.x += 5f;

					m_PrivLoc = EndLoc;

					Switcher.InstantSwitch(false);
					Switcher.Swich(true, 1f);
					m_Mover.MoveEx(transform.position, m_StartFrom + new Vector3(0, _Hight, 0), StartLoc, EndLoc, 0.5f);
				}
				return false;
			} else {
				return true;
			}
		}

		/// <summary>
		/// Функция сверления в небе
		/// </summary>
		private bool TrambleInSky() {
			// The phase timer alternates: the first expiry starts a 4-second shake and fixes the
			// centre, and the next expiry switches Trembling off and returns false, which ends the
			// hover. Every other call returns true.
			if (m_PhaseTimeOut.IsOut()) {
				if (m_Trembler.Enable) {
					m_Trembler.Enable = false;
					return false;
				} else {
					m_PhaseTimeOut.Set(4);					// Свёрлит 4 сек
					m_Trembler.Enable = true;
					m_SkyLoc = transform.position;		// Это - центр неба!
					// Putting m_PrivLoc 2 units below the centre makes the first curve's first
					// control point sit 1 unit straight above the ship: (0,2) normalised is (0,1).
					m_PrivLoc = m_SkyLoc; m_PrivLoc.y -= 2;
					return true;
				}
			}

			if ((m_Trembler.Enable) && (!m_Mover.Busy())) {
				Vector3 Start = transform.position;
				// Random offset on x and y within plus or minus Radius, kept flat on z and later
				// added to the centre.
				Vector3 Target = new Vector3(UnityEngine.Random.Range(-Radius, Radius), UnityEngine.Random.Range(-Radius, Radius), 0);
				Vector3 midPointTo = Target;

				// The first control point lies one unit from the ship, pointing away from the
				// previous waypoint, so the curve leaves in the direction it arrived from.
				Vector3 midPointFrom = Start - m_PrivLoc; midPointFrom.Normalize();
                midPointFrom += Start;

				// Halving y keeps the second control point nearer the centre's height: an offset
				// of (0.8,-0.6) gives (0.8,-0.3).
				midPointTo.y /= 2f;

				Target += m_SkyLoc;
				midPointTo += m_SkyLoc;

				// Stored so the next curve's first control point continues smoothly from this one.
				m_PrivLoc = midPointTo;

				m_Mover.MoveEx(Start, Target, midPointFrom, midPointTo, 0.6f);
			} 

			return true;
		}

		/// <summary>
		/// Функция полёта в небе
		/// </summary>
		private bool FlyInSky() {
			// Same as TrambleInSky, except that m_Fly marks the phase, so the drilling shake stays
			// off.
			if (m_PhaseTimeOut.IsOut()) {
				if (m_Fly) {
					m_Fly = false;
					return false;
				} else {
					m_PhaseTimeOut.Set(4);					// Свёрлит 4 сек
					m_Fly = true;
					m_SkyLoc = transform.position;		// Это - центр неба!
					m_PrivLoc = m_SkyLoc; m_PrivLoc.y -= 2;
					return true;
				}
			}

			if ((m_Fly) && (!m_Mover.Busy())) {
				Vector3 Start = transform.position;
				Vector3 Target = new Vector3(UnityEngine.Random.Range(-Radius, Radius), UnityEngine.Random.Range(-Radius, Radius), 0);
				Vector3 midPointTo = Target;

				Vector3 midPointFrom = Start - m_PrivLoc; midPointFrom.Normalize();
				midPointFrom += Start;

				midPointTo.y /= 2f;

				Target += m_SkyLoc;
				midPointTo += m_SkyLoc;

				m_PrivLoc = midPointTo;

				m_Mover.MoveEx(Start, Target, midPointFrom, midPointTo, 0.6f);
			} 

			return true;
		}

		/// <summary>
		/// Функция свёрления периодики
		/// </summary>
		private bool Tramble() {
			// Ground version of the drilling: no movement, a 2-second phase, and false on the
			// expiry after it.
			if (m_PhaseTimeOut.IsOut()) {
				if (m_Trembler.Enable) {
					m_Trembler.Enable = false;
					return false;
				} else {
					m_PhaseTimeOut.Set(2);					// Свёрлит 2 сек
					m_Trembler.Enable = true;
					return true;
				}
			}
			return true;
		}

		/// <summary>
		/// Функция мигания в небе
		/// </summary>
		private bool LightBlink() {
			// On expiry, a dark beacon is lit for 2 seconds and the method returns true. A lit
			// beacon is switched off and the method returns false, which is what ends step 0.
			if (m_LightTimer.IsOut()) {
				if (! Light.renderer.enabled) {					// Если выключен, то включаем
					Light.renderer.enabled = true;
					Light.enabled = true;
					m_LightTimer.Set(2);
					return true;
				} else {
					Light.enabled = false;
					Light.renderer.enabled = false;
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Показ условий
		/// </summary>
		private void ShowConditions() {
			Condition.Swich(true, 1f);
		}

		/// <summary>
		/// Меняет state кнопки испавления
		/// </summary>
		public bool ShowRepair { get { return !m_GameEnd ? m_ShowRepair : false; } }

		/// <summary>
		/// Конец игры
		/// </summary>
		private void EndGame() {
			// Once set, CheckCondition stops and ShowRepair reports false. The win image becomes
			// clickable and the dock button is disabled.
			m_GameEnd = true;

			// Зажигаем победы
			WinImage.Swich(true, 1f);

			// Включаем! Толкай!
			WinImage.GetComponent<Collider>().enabled = true;

			// Отключаем кнопку старта
			DockButton.renderer.material.shader = DockButton.Off;
			DockButton.GetComponent<Collider>().enabled = false;
		}

		/// <summary>
		/// Сбрасывает условия
		/// </summary>
		private void ResetConditions() {
			// The next part starts counting from zero, and sticky flags such as StepPassed and
			// GemsLeftPass are cleared.
			m_Conditions = new UFOConditions();
		}

		/// <summary>
		/// Reads Components[m_CurrentRepair], so it must run before GetRepair advances the step; it
		/// shows the part just earned.
		/// </summary>
		private void Popup() {
			// Инициализируем статик
			ItemPopup.Icon.GetComponent<MeshFilter>().sharedMesh = Components[m_CurrentRepair].GetComponent<MeshFilter>().sharedMesh;

			// Сохдаём матерал
			Color OldColor = ItemPopup.Icon.renderer.material.color;
			ItemPopup.Icon.renderer.material = Components[m_CurrentRepair].renderer.material;
			ItemPopup.Icon.renderer.material.color = OldColor;

			ItemPopup.AchivementName.Text = Components[m_CurrentRepair].Name;
						
			ItemPopup.Popup();
		}

		/// <summary>
		/// Проверяет условия
		/// </summary>
		public void CheckCondition() {
			// After the game ends, the texts and crosses are no longer refreshed.
			if (m_GameEnd) {
				return;
			}

			// Each case fills three lines, replacing "@" with the amount still needed, clamped at
			// zero: HummerCount 3 shows 2, and 7 shows 0. A cross marks each met condition, and
			// m_CanRepair needs all three.
			switch (m_CurrentRepair) {
				// Первая деталька
				case 0:

					Condition1.Text = Localisation.Local("Q1-1").Replace("@", Math.Max(0, 5 - m_Conditions.HummerCount).ToString());
					Condition2.Text = Localisation.Local("Q1-2").Replace("@", Math.Max(0, 5 - m_Conditions.GuestsPink).ToString());
					Condition3.Text = Localisation.Local("Q1-3").Replace("@", Math.Max(0, 20 - m_Conditions.CocktailsP3).ToString());

					Cross1.renderer.enabled = m_Conditions.HummerCount >= 5;
					Cross2.renderer.enabled = m_Conditions.GuestsPink >= 5;
					Cross3.renderer.enabled = m_Conditions.CocktailsP3 >= 20;

					m_CanRepair = 
						(m_Conditions.HummerCount >= 5) &&
						(m_Conditions.GuestsPink >= 5) &&
						(m_Conditions.CocktailsP3 >= 20);

					break;

				//素晴らしい
				case 1:
					
					Condition1.Text = Localisation.Local("Q2-1").Replace("@", Math.Max(0, 300 - m_Conditions.RedBottlesBroke).ToString());
					Condition2.Text = Localisation.Local("Q2-2").Replace("@", Math.Max(0, 5 - m_Conditions.HummerLost).ToString());
					Condition3.Text = Localisation.Local("Q13-1").Replace("@", Math.Max(0, 250 - m_Conditions.YellowBottlesBroke).ToString());

					Cross1.renderer.enabled = m_Conditions.RedBottlesBroke >= 300;
					Cross2.renderer.enabled = m_Conditions.HummerLost > 4;
					Cross3.renderer.enabled = m_Conditions.YellowBottlesBroke >= 250;

					m_CanRepair = 
						(m_Conditions.RedBottlesBroke >= 300) &&
						(m_Conditions.HummerLost >= 5) &&
						(m_Conditions.YellowBottlesBroke >= 250);

					break;

				// Шаттл
				case 2:
			
					// StepPassed is sticky through |=: once 100 steps are reached it stays true
					// until the counters are reset. Conditions is the same object as m_Conditions.
					Conditions.StepPassed |= (m_Conditions.StepsCount >= 100);

					Condition1.Text = Localisation.Local("Q3-1").Replace("@", Math.Max(0, 5 - m_Conditions.BombCount).ToString());
					Condition2.Text = Localisation.Local("Q3-2").Replace("@", Math.Max(0, 5 - m_Conditions.UpgradesBought).ToString());
					Condition3.Text = Localisation.Local("Q3-3");

					Cross1.renderer.enabled = m_Conditions.BombCount >= 5;
					Cross2.renderer.enabled = m_Conditions.UpgradesBought >= 5;
					Cross3.renderer.enabled = m_Conditions.StepPassed;

					m_CanRepair = 
						(m_Conditions.BombCount >= 5) &&
						(m_Conditions.UpgradesBought >= 5) &&
						(m_Conditions.StepPassed);

					break;

				// Орион
				case 3:

					Condition1.Text = Localisation.Local("Q4-1").Replace("@", Math.Max(0, 20 - m_Conditions.CocktailsP2).ToString());
					Condition2.Text = Localisation.Local("Q4-2").Replace("@", Math.Max(0, 3 - m_Conditions.DaylyConditions).ToString());
					Condition3.Text = Localisation.Local("Q4-3").Replace("@", Math.Max(0, 5 - m_Conditions.GuestsRed).ToString());

					Cross1.renderer.enabled = m_Conditions.CocktailsP2 >= 20;
					Cross2.renderer.enabled = m_Conditions.DaylyConditions >= 3;
					Cross3.renderer.enabled = m_Conditions.GuestsRed >= 5;
			
					m_CanRepair = 
						(m_Conditions.CocktailsP2 >= 20) &&
						(m_Conditions.DaylyConditions >= 3) &&
						(m_Conditions.GuestsRed >= 5);

					break;

				// Альянс
				case 4:

					Condition1.Text = Localisation.Local("Q5-1");
					Condition2.Text = Localisation.Local("Q5-2").Replace("@", Math.Max(0, 5 - m_Conditions.BombLost).ToString());
					Condition3.Text = Localisation.Local("Q5-3");

					// DayOver sets GemsLeftPass at step 4 once GreenLeft is above 9.
					Cross1.renderer.enabled = m_Conditions.GemsLeftPass;
					Cross2.renderer.enabled = m_Conditions.BombLost > 4;
					Cross3.renderer.enabled = m_Conditions.Score >= 5000;
					
					m_CanRepair = 
						(m_Conditions.GemsLeftPass) &&
						(m_Conditions.BombLost >= 5) &&
						(m_Conditions.Score >= 5000);

					break;

				// Law
				case 5:

					// Unlike the step-2 check for 100 or more, this threshold is strictly greater
					// than 120.
					Conditions.StepPassed |= (m_Conditions.StepsCount > 120);

					Condition1.Text = Localisation.Local("Q6-1").Replace("@", Math.Max(0, 3 - m_Conditions.LightningCount).ToString());
					Condition2.Text = Localisation.Local("Q6-2").Replace("@", Math.Max(0, 3000 - m_Conditions.SpendMoney).ToString());
					Condition3.Text = Localisation.Local("Q13-2");

					Cross1.renderer.enabled = m_Conditions.LightningCount >= 3;
					Cross2.renderer.enabled = m_Conditions.SpendMoney >= 3000;
					Cross3.renderer.enabled = m_Conditions.StepPassed;


					m_CanRepair = 
						(m_Conditions.LightningCount >= 3) &&
						(m_Conditions.SpendMoney >= 3000) &&
						(m_Conditions.StepPassed);

					break;

				// Союз
				case 6:

					Condition1.Text = Localisation.Local("Q7-1").Replace("@", Math.Max(0, 5 - m_Conditions.LightningLost).ToString());
					Condition2.Text = Localisation.Local("Q7-2").Replace("@", Math.Max(0, 10 - m_Conditions.BonusGet).ToString());
					Condition3.Text = Localisation.Local("Q7-3");

					Cross1.renderer.enabled = m_Conditions.LightningLost >= 5;
					Cross2.renderer.enabled = m_Conditions.BonusGet >= 10;
					// At step 6 DayOver sets GemsLeftPass from RedLeft reaching 10.
					Cross3.renderer.enabled = m_Conditions.GemsLeftPass;

					m_CanRepair = 
						(m_Conditions.LightningLost >= 5) &&
						(m_Conditions.BonusGet >= 10) &&
						(m_Conditions.GemsLeftPass);
			
					break;

				// Говносталакт
				case 7:

					Condition1.Text = Localisation.Local("Q8-1").Replace("@", Math.Max(0, 5 - m_Conditions.GuestsGreen).ToString());
					Condition2.Text = Localisation.Local("Q8-2").Replace("@", Math.Max(0, 20 - m_Conditions.CocktailsP1).ToString());
					Condition3.Text = Localisation.Local("Q8-3").Replace("@", Math.Max(0, 350 - m_Conditions.GreenBottlesBroke).ToString());

					Cross1.renderer.enabled = m_Conditions.GuestsGreen >= 5;
					Cross2.renderer.enabled = m_Conditions.CocktailsP1 >= 20;
					Cross3.renderer.enabled = m_Conditions.GreenBottlesBroke >= 350;
			
					m_CanRepair = 
						(m_Conditions.GuestsGreen >= 5) &&
						(m_Conditions.CocktailsP1 >= 20) &&
						(m_Conditions.GreenBottlesBroke >= 350);

					break;

				// Космопаруоходъ
				case 8:

					// The threshold here is strictly greater than 140 steps.
					Conditions.StepPassed |= (m_Conditions.StepsCount > 140);

					Condition1.Text = Localisation.Local("Q9-1").Replace("@", Math.Max(0, 10 - m_Conditions.BonusUsed).ToString());
					Condition2.Text = Localisation.Local("Q9-2");
					Condition3.Text = Localisation.Local("Q9-3");

					Cross1.renderer.enabled = m_Conditions.BonusUsed >= 10;
					Cross2.renderer.enabled = m_Conditions.StepPassed;
					Cross3.renderer.enabled = m_Conditions.Score >= 7000;

					m_CanRepair = 
						(m_Conditions.BonusUsed >= 10) &&
						(m_Conditions.StepPassed) &&
						(m_Conditions.Score >= 7000);

					break;

				// Прогресс
				case 9:

					Condition1.Text = Localisation.Local("Q10-1").Replace("@", Math.Max(0, 5000 - m_Conditions.SpendMoney).ToString());
					Condition2.Text = Localisation.Local("Q10-2");
					Condition3.Text = Localisation.Local("Q10-3").Replace("@", Math.Max(0, 400 - m_Conditions.PinkBottlesBroke).ToString());

					Cross1.renderer.enabled = m_Conditions.SpendMoney >= 5000;
					// At step 9 DayOver sets GemsLeftPass from YellowLeft reaching 10.
					Cross2.renderer.enabled = m_Conditions.GemsLeftPass;
					Cross3.renderer.enabled = m_Conditions.PinkBottlesBroke >= 400;

					m_CanRepair = 
						(m_Conditions.SpendMoney >= 5000) &&
						(m_Conditions.GemsLeftPass) &&
						(m_Conditions.PinkBottlesBroke >= 400);

					break;
				
				// Торжество
				case 10:
	
					Condition1.Text = Localisation.Local("Q11-1");
					Condition2.Text = Localisation.Local("Q11-2").Replace("@", Math.Max(0, 20 - m_Conditions.CocktailsP0).ToString());
					Condition3.Text = Localisation.Local("Q11-3").Replace("@", Math.Max(0, 5 - m_Conditions.BucketUsed).ToString());

					Cross1.renderer.enabled = m_Conditions.Score >= 9000;
					Cross2.renderer.enabled = m_Conditions.CocktailsP0 >= 20;
					Cross3.renderer.enabled = m_Conditions.BucketUsed >= 5;
					
					m_CanRepair = 
						(m_Conditions.Score >= 9000) &&
						(m_Conditions.CocktailsP0 >= 20) &&
						(m_Conditions.BucketUsed >= 5);
					
					break;

				// Буря
				case 11:

					Condition1.Text = Localisation.Local("Q12-1").Replace("@", Math.Max(0, 7000 - m_Conditions.SpendMoney).ToString());
					Condition2.Text = Localisation.Local("Q12-2").Replace("@", Math.Max(0, 5 - m_Conditions.GuestsYelow).ToString());
					Condition3.Text = Localisation.Local("Q13-3");

					Cross1.renderer.enabled = m_Conditions.SpendMoney >= 7000;
					Cross2.renderer.enabled = m_Conditions.GuestsYelow >= 5;
					// At step 11 DayOver sets GemsLeftPass from PinkLeft reaching 10.
					Cross3.renderer.enabled = m_Conditions.GemsLeftPass;
					
					m_CanRepair = 
						(m_Conditions.SpendMoney >= 7000) &&
						(m_Conditions.GuestsYelow >= 5) &&
						(m_Conditions.GemsLeftPass);
				
					break;
			}

			// Because Update calls this before its dock check, a repair can be granted in any game
			// state, in the same frame the last condition is met.
			if (m_CanRepair) {
				GetRepair();
			}
		}

		/// <summary>
		/// The order matters: the popup shows the earned part, then the panel hides, the counters
		/// reset, and only after that does the step advance.
		/// </summary>
		private void GetRepair() {
			Popup();

			// Изменяем иконку!
			Condition.InstantSwitch(false);
			ResetConditions();

			m_CanRepair = false;

			// Деталька ремонтируется? ремонтируется!
			if (m_CurrentRepair < Components.Count) {
                m_ShowRepair = true;
				Components[m_CurrentRepair].Swich(true, 1f);
				m_CurrentRepair++;

				// After the first of 12 parts this shows [2/12].
				Numbers.Text = "[" + (m_CurrentRepair + 1) + "/" + Components.Count + "]";				// Труд!

				// After the last part there is no next icon, but StartAnalys still runs so the
				// final flight plays.
				if (m_CurrentRepair < Components.Count) {
					Icon.GetComponent<MeshFilter>().sharedMesh = Components[m_CurrentRepair].GetComponent<MeshFilter>().sharedMesh;

					// Сохдаём матерал
					Color OldColor = Icon.renderer.material.color;
					Icon.renderer.material = Components[m_CurrentRepair].renderer.material;
					Icon.renderer.material.color = OldColor;
					
					ConditionHeader.Text = Components[m_CurrentRepair].Name;

					// Начинаем анализ!
					StartAnalys();
				} else {
					// Неее, пока рано
					StartAnalys();
				}
			}
		}

		public bool	CanSave																					// Можем ли сохранять? (на таверне)
		{ get { return m_CanSave; } set { m_CanSave = value; } } 

		/// <summary>
		/// Разбираем конец дня
		/// </summary>
		public void	DayOver() {
			// Sets end-of-day flags for the current step, each sticky through |=. At step 1, a
			// TimePass of 200 sets TimePassed.
			if (m_CurrentRepair == 1) {
				Conditions.TimePassed |= (m_Conditions.TimePass < 240);
			} else if (m_CurrentRepair == 4) {
				Conditions.GemsLeftPass |= (Conditions.GreenLeft > 9);
			} else if (m_CurrentRepair == 5) {
				Conditions.TimePassed |= (m_Conditions.TimePass < 300);
			} else if (m_CurrentRepair == 6) {
				Conditions.GemsLeftPass |= (m_Conditions.RedLeft >= 10);
			} else if (m_CurrentRepair == 9) {
				Conditions.GemsLeftPass |= (Conditions.YellowLeft >= 10);
			} else if (m_CurrentRepair == 11) {
				Conditions.TimePassed |= (m_Conditions.TimePass < 360);
				Conditions.GemsLeftPass |= (Conditions.PinkLeft >= 10);
			}
		}

		/// <summary>
		/// Каждый кадр
		/// </summary>
		public void Update() {
			// Останавливаем звук как только закончились сверлёжи
			if ((! UfoStart.Busy()) && ! m_Analys) {
			    // Stops the sources outright once UfoStart is idle and no animation runs, after
			    // the 2-second fades started by UpdateAnimation.
			    UfoStart.Stop(); UfoFly.Stop(); UfoProblem.Stop();
			}


			// Conditions are checked every frame, but the timers and the animation advance only in
			// the dock, so the flight pauses outside it.
			CheckCondition();			
			if (Game.State != GameState.GS_IN_DOCK) {
				return;
			}

			// The timers are ticked before UpdateState, so phase changes see this frame's time.
			m_LightTimer.Update();
			m_PhaseTimeOut.Update();

			UpdateState();						// Обновляем состояние
		}				

		/// <summary>
		/// Начало новой игры
		/// </summary>
		public void NewGame() {
			// Сбрасываем условия
			ResetConditions();

			// Возвращаемся в стартовую точку
			transform.position = m_StartFrom;
            
			// Отключаем лампочу
			Light.renderer.enabled = false;
			// Returns the ship to the ground and darkens the beacon without any animation.
			Light.enabled = false;

			// первый шажок в ремонте
			m_CurrentRepair = 0;
            // The repair button is shown again for the first part.
            m_ShowRepair = true;

			// Возвращаем в игру
			m_GameEnd = false;

			// Скрываем победу
			WinImage.InstantSwitch(false);

			// Включаем кнопку старта
			WinImage.GetComponent<Collider>().enabled = false;
			// Undoes EndGame: the win image stops taking clicks and the dock button is usable
			// again.
			DockButton.renderer.material.shader = DockButton.On;
			DockButton.GetComponent<Collider>().enabled = true;

			// Скрываем компоненты
			foreach (UFOItem lv_Item in Components) {	
				// Every part is hidden again, but the names localised in Start are kept.
				lv_Item.InstantSwitch(false);
			}

			// Скрываем условия
			Condition.InstantSwitch(false);

			// Можно устроить запуск
			if (m_CurrentRepair < Components.Count) {

				// Начинаем анализ условий
				StartAnalys();
				
				// Первая деталь
				Icon.GetComponent<MeshFilter>().sharedMesh = Components[m_CurrentRepair].GetComponent<MeshFilter>().sharedMesh;
				
				// Сохдаём матерал
				Color OldColor = Icon.renderer.material.color;
				// Rebuilds the icon for part 0, keeping the icon's own earlier colour, as Start
				// does.
				Icon.renderer.material = Components[m_CurrentRepair].renderer.material;
				Icon.renderer.material.color = OldColor;

				ConditionHeader.Text = Components[m_CurrentRepair].Name;
			}
		}
	}
}
