/*
 * Runs a bar-themed match-three game from one MonoBehaviour, across the main menu, comics, lobby,
 * dock, the in-game day and the day result. Start builds the menus, sound and game GUI, then calls
 * NextDay; Update then polls every frame, moving cameras and menus, fading music, serving guests,
 * throwing events and handling clicks. Matches reported through CollectGems and moves reported
 * through Action fill four colour counters, which requests spend on cocktails, and shrink or grow
 * the step bar GameTime. The guest bar GuestTime crossing fixed thresholds throws good or bad
 * events, whose effects wait until their particle flight ends. When steps run out and the field is
 * idle, ShowResult totals the day; Continue banks it, advances the day and saves to PlayerPrefs as
 * XML, and Load replays the difficulty day by day to rebuild the state.
 */
using UnityEngine;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.IO;
using Assets.Script.Tools;
using Assets.Script.Special;

namespace Assets.Script.Battle
{
    /// <summary>
    /// Serves as the hub that the other game scripts call back into: requests and upgrade items
    /// receive it through SetHandler, magic items get it in Used and Cast, and the field it drives
    /// is handed in through SetField. Most counters live in private fields spread through the
    /// class, and many of them are reset in Restart, UpdateDaylis or NewGame.
    /// </summary>
    public class DataHandler : MonoBehaviour
    {
        /// <summary>
        /// Template particle that flies from the guest to an event target; GetFX keeps it as the
        /// first pool entry and clones it whenever every pooled copy is still busy.
        /// </summary>
        public BezierMove GoodBadFX;
        /// <summary>
        /// Prefabs that events and missions copy into cells through Asset: Ice becomes a cell
        /// cover, and Box is the default gem when a guest's event names none.
        /// </summary>
        public Cover Ice;
        public Gem Box;

        /// <summary>
        /// Moved over the field by UpdatePeopleEvents while m_FogLife is above zero, and returned
        /// to m_FogBase when it runs out.
        /// </summary>
        public BezierMove Fog;

        /// <summary>
        /// Coin is placed by the coin good event; ConditionGem and ConditionGem2 are scattered by
        /// the down-follow and special-in-a-row missions; LockedBase is used by the base mission up
        /// to day 16 and DoubleBase after that.
        /// </summary>
        public Gem Coin;
        public Gem ConditionGem;
        public Gem ConditionGem2;
        public Base LockedBase;
        public Base DoubleBase;

        /// <summary>
        /// Mission texts written by SetEventConditions; UpdateConditions later rewrites Condition
        /// with live counts and recolours it.
        /// </summary>
        public EasyFontTextMesh MissionHeader;
        public TextMesh ConditionHeader;
        public TextMesh Condition;

        /// <summary>
        /// Played by IncCombo when a combo reaches 6, 8 or 11 moves; TurnsLeftSound goes with the
        /// turns-left warnings.
        /// </summary>
        public AudioSource GetHummer;
        public AudioSource GetBomb;
        public AudioSource GetLightning;
        public AudioSource TurnsLeftSound;

        /// <summary>
        /// When true, CollectGems copies the match's main gem into one random cell of the match;
        /// NextDay clears it each day.
        /// </summary>
        private bool m_OneGamLeft;
        /// <summary>
        /// Fog state: m_EnableFog is raised by the fog bad event, m_FogBase is the rest position
        /// captured in InitGameGUI, and m_FogLife counts the moves left, lowered once per Action
        /// and raised by 10 per fog event.
        /// </summary>
        private bool m_EnableFog;
        private Vector3 m_FogBase;

        private int m_FogLife;

        /// <summary>
        /// Shuffled pickers built lazily on first use: bad and good events draw enum values from 1
        /// to Count-1, and missions draw values from 2 to Count-1.
        /// </summary>
        private SpecialRandom m_BadEventsRandom;
        private SpecialRandom m_GoodEventsRandom;

        private SpecialRandom m_ConditionsRandom;

        /// <summary>
        /// Pool of event particles; m_LastSentFx is the most recent one sent, and UpdateEvents
        /// waits for it and ApplyBadEvent and ApplyGoodEvent place floating text at its position.
        /// </summary>
        private List<BezierMove> m_GoodBadFXs;
        private BezierMove m_LastSentFx;

        /// <summary>
        /// Centre cell for line, block, X and cross events, chosen when an event is thrown and
        /// reused when it is applied.
        /// </summary>
        private int m_RandomRow;
        private int m_RandomColumn;

        /// <summary>
        /// Gem and value of the pending event, kept between the throw and the deferred apply.
        /// </summary>
        private Gem m_CurrGem;
        private int m_CurrVal;

        /// <summary>
        /// Gem name sampled from a random cell for the colour-drop event; it picks both the flask
        /// the effect flies to and the gems destroyed later.
        /// </summary>
        private string m_EventGemName;

        /// <summary>
        /// Cells chosen when an event is thrown, so the apply step changes exactly the cells the
        /// effects flew to; each throw clears the list before filling it again.
        /// </summary>
        private List<Cell> m_RandomPoints = new List<Cell>();

        /// <summary>
        /// Pending bad and good events; the Start flags are raised by the throw methods and cleared
        /// by UpdateEvents once the effect has been applied.
        /// </summary>
        private BadEvents m_CurrBadEvent;
        private bool m_StartBadEvent;

        private GoodEvents m_CurrGoodEvent;
        /// <summary>
        /// Flask chosen for the add-colour good event: 0 red, 1 yellow, 2 green, 3 pink, as the two
        /// switches map it.
        /// </summary>
        private int m_AddColorId;
        private bool m_StartGoodEvent;

        #region Big Ice Handling
        /// <summary>
        /// Big ice overlay shown by the big-ice bad event; it breaks when every Crack in Cracks
        /// reports IsReady, and the two particle systems mark its appearing and breaking.
        /// </summary>
        public AlphaSwitch BigIce;
        public List<Crack> Cracks = new List<Crack>();
        public ParticleSystem BigIceShowFX;
        public ParticleSystem BigIceBreakFX;

        #endregion
        #region Conditions Handling

        /// <summary>
        /// Current mission kind, which CheckCondition tests and UpdateConditions displays.
        /// </summary>
        EventConditions m_Condition = EventConditions.EC_NONE;
        /// <summary>
        /// Mission counters set by SetEventConditions: bottles still to collect (lowered per
        /// matched gem), guests still to serve (lowered per non-fast guest change), the run length
        /// needed for a one-colour series (set to 0 by Action once a run completes), the money
        /// target, and the moves left in the current run.
        /// </summary>
        int m_CollectBottles = 0;
        int m_GuestsToServ = 0;
        int m_SeriesCount = 0;
        private int m_MoneyPlan;
        private int m_ActualSeries;

        /// <summary>
        /// Latched completion of the mission; CheckCondition returns it early once set.
        /// </summary>
        private bool m_ConditionComplite;

        /// <summary>
        /// Every assignment of true while a mission other than EC_NONE is active pops the
        /// achievement popup and adds one to the dock's daily count, so the flag must only be set
        /// true once per mission to count it once.
        /// </summary>
        public bool ConditionComplite
        {
            get
            {
                return this.m_ConditionComplite;
            }
            set
            {
                this.m_ConditionComplite = value;
                if (m_ConditionComplite && m_Condition != EventConditions.EC_NONE)
                {
                    Popup.Popup();
                    Dock.Conditions.DaylyConditions++;
                }
            }
        }
        /// <summary>
        /// Dock owns the Conditions statistics block that most methods here add to; NewMission is
        /// the lobby hint that UpdateClick hides when the dock is opened.
        /// </summary>
        public AlphaSwitch NewMission;
        public UFO Dock;
        public AchivmentPopup Popup;
        public Tutorial TutorialMenu;

        /// <summary>
        /// Returns false on a day with no event (m_Event 0), so no mission can complete then.
        /// Otherwise it returns the latched result or evaluates the mission's test and stores it
        /// through ConditionComplite, which fires the popup on the first success. Kinds missing
        /// from the switch, such as EC_SPECIAL_IN_A_ROW, stay false until CollectGems sets the flag
        /// directly.
        /// </summary>
        private bool CheckCondition()
        {
            if (m_Event == 0)
                return false;
            if (ConditionComplite)
                return true;
            switch (m_Condition)
            {
                case EventConditions.EC_NONE:
                    ConditionComplite = true;
                    break;
                case EventConditions.EC_BRAKE_ICE:
                    // Field-based missions complete when no locked cover, bad gem, locked base or
                    // gem named "Condition" remains anywhere on the field.
                    ConditionComplite = m_Field.LockedCoversCount() == 0;
                    break;
                case EventConditions.EC_BRAKE_BAD_GAMES:
                    ConditionComplite = m_Field.BadGemsCount() == 0;
                    break;
                case EventConditions.EC_BRAKE_BASE:
                    ConditionComplite = m_Field.LockedBaseCount() == 0;
                    break;
                case EventConditions.EC_DOWN_FOLLOW:
                    ConditionComplite = m_Field.GemCount("Condition") == 0;
                    break;
                case EventConditions.EC_COLLECT_BOTTLES:
                    // Counter missions complete when their counter reaches zero; the counters can
                    // go below zero, so the test is <= rather than ==.
                    ConditionComplite = m_CollectBottles <= 0;
                    break;
                case EventConditions.EC_SERV_GUESTS:
                    ConditionComplite = m_GuestsToServ <= 0;
                    break;
                case EventConditions.EC_COLLECT_ONECOLOR_SERIES:
                    ConditionComplite = m_SeriesCount <= 0;
                    break;
                case EventConditions.EC_MONEY_PLAN:
                    // Compares today's earnings with the plan: a plan of 600 and a day score of
                    // 650 completes it; the result stays latched even if the score later falls
                    // below the plan.
                    ConditionComplite = m_DayScore >= m_MoneyPlan;
                    break;
                case EventConditions.EC_COMBO:
                    // Checked every frame through UpdateConditions, so reaching a combo of 10 at
                    // any moment latches completion even though BreakeCombo later resets m_Combo.
                    ConditionComplite = m_Combo >= 10;
                    break;

            }
            return ConditionComplite;
        }

        /// <summary>
        /// Runs only in game, each frame. It recolours the mission text green when complete and
        /// orange (1, 0.7, 0) otherwise, then rewrites the live count into the localised template
        /// by replacing "@". Mathf.Max(0, ...) keeps negative counters shown as 0; the series
        /// mission shows m_ActualSeries, the moves still needed in the current run. Other kinds
        /// keep the text that SetEventConditions wrote.
        /// </summary>
        public void UpdateConditions()
        {
            if (Game.State != GameState.GS_IN_GAME)
                return;
            string cond = Condition.text;
            Condition.renderer.material.color = CheckCondition() ? Color.green : new Color(1, 0.7f, 0);
            switch (m_Condition)
            {
                case EventConditions.EC_COLLECT_BOTTLES:
                    cond = Localisation.Local("Task5").Replace("@", Mathf.Max(0, m_CollectBottles).ToString());
                    break;
                case EventConditions.EC_SERV_GUESTS:
                    cond = Localisation.Local("Task6").Replace("@", Mathf.Max(0, m_GuestsToServ).ToString());
                    break;
                case EventConditions.EC_COLLECT_ONECOLOR_SERIES:
                    cond = Localisation.Local("Task7").Replace("@", Mathf.Max(0, m_ActualSeries).ToString());
                    break;
                case EventConditions.EC_MONEY_PLAN:
                    cond = Localisation.Local("Task8").Replace("@", m_MoneyPlan.ToString());
                    break;
                case EventConditions.Count:
                    break;

            }
            Condition.text = cond;
        }

        /// <summary>
        /// Called once per day from NextDay and ApplyData, after StepsCount and m_EventVal are
        /// updated, because the targets and the fine-or-award label depend on both. The mission
        /// pool is created lazily with values from 2 up, so a random draw never gives the values
        /// below 2. Targets are reset for every kind, whichever is chosen.
        /// </summary>
        public void SetEventConditions(EventConditions _Condition)
        {
            if (m_ConditionsRandom == null)
            {
                m_ConditionsRandom = new SpecialRandom();
                for (int i = 2; i < (int)EventConditions.Count; i++)
                {
                    m_ConditionsRandom.Add(i);
                }

            }

            ConditionComplite = false;
            // With StepsCount 100 this gives 800 bottles and (int)(100 / 12.0) = 8 guests; on day
            // 12 the money plan is 400 + (12 / 5) * 100 = 600, using integer division.
            m_CollectBottles = StepsCount * 8;
            m_GuestsToServ = (int)(StepsCount / 12.0f);
            m_SeriesCount = 5;
            m_ActualSeries = m_SeriesCount;
            m_MoneyPlan = 400 + (m_Day / 5) * 100;

            // EC_RANDOM draws from the pool; any other value is taken as given, which is how
            // ApplyData restores the saved mission.
            EventConditions select =  _Condition == EventConditions.EC_RANDOM? (EventConditions)m_ConditionsRandom.GetRandom() : _Condition;
            // Before day 6 the ice mission is replaced by the next enum value, since
            // ChangeDifficult first adds ice blocks on day 6.
            if (m_Day < 6 && select == EventConditions.EC_BRAKE_ICE)
                select = (EventConditions)((int)select + 1);
           m_Condition = select;
            // A fine label is shown when the day's event value is zero or negative, and an award
            // label when it is positive.
            string _Gain = m_EventVal <= 0 ? Localisation.Local("Fine:") : Localisation.Local("Award:");
            string _Cond = string.Empty;
            MissionHeader.Text = Localisation.Local("Mission:");
            ConditionHeader.gameObject.SetActive(true);
            EventCost.gameObject.SetActive(true);
            // Each kind may place pieces on the field, show a tutorial and build the mission text,
            // with "@" replaced by the target.
            switch (select)
            {
                // With no mission the header shows the no-mission text and both the gain header
                // and the event cost are hidden.
                case EventConditions.EC_NONE:
                    _Gain = string.Empty;
                    _Cond = string.Empty;
                    MissionHeader.Text = Localisation.Local("Task0");
                    ConditionHeader.gameObject.SetActive(false);
                    EventCost.gameObject.SetActive(false);
                    break;
                case EventConditions.EC_BRAKE_ICE:
                    // Missions that need pieces to break place them now: 10 ice covers, 5 boxes,
                    // new bases, 5 condition gems or 3 second-kind condition gems.
                    m_Field.SetRandomCover(Ice, 10, false);
                    TutorialMenu.ShowTutorial("Tutorial15");
                    _Cond += Localisation.Local("Task1");
                    break;
                case EventConditions.EC_BRAKE_BAD_GAMES:
                    m_Field.SetRandom(Box, 5);
                    TutorialMenu.ShowTutorial("Tutorial16");
                    _Cond += Localisation.Local("Task2");
                    break;
                case EventConditions.EC_BRAKE_BASE:
                    m_Field.ReBase(m_Day <= 16 ? LockedBase : DoubleBase);
                    _Cond += Localisation.Local("Task3");
                    break;
                case EventConditions.EC_DOWN_FOLLOW:
                    m_Field.SetRandom(ConditionGem, 5);
                    _Cond += Localisation.Local("Task4");
                    break;
                case EventConditions.EC_COLLECT_BOTTLES:
                    _Cond += Localisation.Local("Task5").Replace("@", m_CollectBottles.ToString());
                    break;
                case EventConditions.EC_SERV_GUESTS:
                    _Cond += Localisation.Local("Task6").Replace("@", m_GuestsToServ.ToString());
                    break;
                case EventConditions.EC_COLLECT_ONECOLOR_SERIES:
                    _Cond += Localisation.Local("Task7").Replace("@", m_SeriesCount.ToString());
                    break;
                case EventConditions.EC_MONEY_PLAN:
                    _Cond += Localisation.Local("Task8").Replace("@", m_MoneyPlan.ToString());
                    break;
                case EventConditions.EC_COMBO:
                    _Cond += Localisation.Local("Task9");
                    break;
                case EventConditions.EC_SPECIAL_IN_A_ROW:
                    m_Field.SetRandom(ConditionGem2, 3);
                    _Cond += Localisation.Local("Task10");
                    break;
                case EventConditions.Count:
                    break;

            }
            ConditionHeader.text = _Gain;
            Condition.text = _Cond;
            // Starts orange; in game, UpdateConditions recolours and rewrites it from the next
            // frame.
            Condition.renderer.material.color = new Color(1, 0.7f, 0);
        }
        #endregion
        #region Additional Handling
        
        /// <summary>
        /// Called when Play enters the game, so fog left from an earlier part of the day does not
        /// keep moving.
        /// </summary>
        private void ResetEvents()
        {
            m_FogLife = 0;
        }
        /// <summary>
        /// Called once per Action. Because m_Combo rises by exactly one per call and BreakeCombo
        /// resets it to 0, each threshold fires at most once per combo run: the sixth move gives a
        /// hammer, the eighth a bomb and the eleventh a lightning, so a run of 11 moves earns all
        /// three. Each grant updates the dock statistics, the charge count and label, plays a sound
        /// and flies the bonus icon to its button.
        /// </summary>
        public void IncCombo()
        {
            m_Combo++;
            if (m_Combo == 6)
            {
                Dock.Conditions.HummerCount++;
                Hummer.CastCount++;
                Hummer.UpdateText();
                GetHummer.Play();
                FlowObjectAt(Hummer.This.transform.position, Hummer.This.MagickTexture);
                Dock.Conditions.BonusGet += 1;
            }
            else if (m_Combo == 8)
            {
                Dock.Conditions.BombCount++;
                Bomb.CastCount++;
                Bomb.UpdateText();
                GetBomb.Play();
                FlowObjectAt(Bomb.This.transform.position, Bomb.This.MagickTexture);
                Dock.Conditions.BonusGet += 1;
            }
            else if (m_Combo == 11)
            {
                Dock.Conditions.LightningCount++;
                Lightning.CastCount++;
                Lightning.UpdateText();
                GetLightning.Play();
                FlowObjectAt(Lightning.This.transform.position, Lightning.This.MagickTexture);
                Dock.Conditions.BonusGet += 1;
            }
        }
        #endregion
        #region UpgradeHandling

        /// <summary>
        /// Deducts the upgrade price from the balance m_Score and records it in the dock and
        /// achievement statistics, unlocking "Shopaholic" once lifetime spending passes 20000. The
        /// balance label uses the format "+ #;- #;0;", so 350 shows as "+ 350$", -20 as "- 20$" and
        /// 0 as "0$". UpdateUpgrades then re-checks which upgrades are still affordable.
        /// </summary>
        public void BuyUpdate(int _Price)
        {
            Dock.Conditions.UpgradesBought++;
            Dock.Conditions.SpendMoney += _Price;
            AchivControl.Statistic.FirstBuy = true;
            AchivControl.UnlockAchivement("First Buy");
            AchivControl.Statistic.MoneySpend += _Price;
            if (AchivControl.Statistic.MoneySpend > 20000)
            {
                AchivControl.UnlockAchivement("Shopaholic");
            }
            m_Score -= _Price;
            TotalLable.text = Localisation.Local("Balance:") + m_Score.ToString("+ #;- #;0;") + "$";

            UpdateUpgrades();
        }
        /// <summary>
        /// Replaces the multiplier that CollectGems applies to gem points; UpdateDaylis resets it
        /// to 1, so the upgrade lasts one day.
        /// </summary>
        public void IncHarvest(float _Coeff)
        {
            m_Harvest = _Coeff;
        }
        /// <summary>
        /// Stores the value and adds it at once to the guest bar; UpdateDaylis resets m_Fun to 0 at
        /// the next day.
        /// </summary>
        public void IncFun(float _Coeff)
        {
            m_Fun = _Coeff;
            GuestTime.Size += m_Fun;
        }
        /// <summary>
        /// Adds bonus steps both to the daily total and to m_Step; UpdateDaylis subtracts the daily
        /// total back from m_Step.
        /// </summary>
        public void IncStepsDayly(int _StepsCount)
        {
            m_DaylySteps += _StepsCount;
            m_Step += _StepsCount;
        }
        /// <summary>
        /// Raises only today's price coefficient; UpdateDaylis rebuilds it as 1 + m_AddPriceCoeff,
        /// so advertising lasts one day while IncCoctailCost stays for good.
        /// </summary>
        public void Advertisement(float _Coeff)
        {
            m_PriceCoeff += _Coeff;
            UpdateCoeff();
        }
        /// <summary>
        /// Ends the one-day upgrade effects: bonus steps are removed, fun and harvest return to 0
        /// and 1, and the price coefficient returns to its permanent part, which is then pushed to
        /// every request.
        /// </summary>
        private void UpdateDaylis()
        {
            m_Step -= m_DaylySteps;
            m_DaylySteps = 0;
            m_Fun = 0;
            m_Harvest = 1;
            m_PriceCoeff = 1 + m_AddPriceCoeff;
            UpdateCoeff();
        }
        public void IncSecurity(float _Coeff)
        {

        }
        /// <summary>
        /// Lowers m_Relationship, which scales the negative event values in UpdateEvent: at 0.8 the
        /// purchase event's base becomes -800 instead of -1000.
        /// </summary>
        public void IncRelationship(float _Coeff)
        {
            m_Relationship -= _Coeff;
        }
        /// <summary>
        /// Multiplies the guest-bar gain of "Drinc" gems in AddGems.
        /// </summary>
        public void IncDrincPower(float _Coeff)
        {
            m_DrincPower += _Coeff;
        }
        /// <summary>
        /// Lowers the field's BlockCount, which ShowResult reads to decide whether the ice-break
        /// line and bonus apply.
        /// </summary>
        public void DecIce(int _Count)
        {
            m_Field.BlockCount -= _Count;
        }
        /// <summary>
        /// Adds to the permanent coefficient and to today's, so the raise takes effect now and
        /// survives UpdateDaylis.
        /// </summary>
        public void IncCoctailCost(float _Coeff)
        {
            m_AddPriceCoeff += _Coeff;
            m_PriceCoeff += _Coeff;
            UpdateCoeff();
        }
        /// <summary>
        /// Multiplies the tip computed each frame in Update.
        /// </summary>
        public void IncCharisma(float _Coeff)
        {
            m_Charisma += _Coeff; 
        }
        public void IncCoctailEffect(float _Coeff)
        {
            m_CoctailEff += _Coeff;
        }
        public void Bought(Special.UpgradeType _Type)
        {

        }
        #endregion

        #region GUI

        #region Comics

        public List<AlphaSwitch> Slides;
        public AlphaSwitch MainFade;

        public AlphaSwitch SlideTex;

        public AlphaSwitch GameOverScreen;

        /// <summary>
        /// Comics state: m_NextSlide means the next step may run, m_StopSlide means the comics are
        /// ending, m_ComicsState indexes Slides, and m_ComicsControl is the fade that UpdateComics
        /// waits on before moving on.
        /// </summary>
        private bool m_NextSlide = true;
        private bool m_StopSlide;

        private TimeOut m_ComicsTimeOut = new TimeOut();
        private int m_ComicsState;
        private IBusy m_ComicsControl;
        #endregion
        #region Sounds
        /// <summary>
        /// PipleMusic and PipleMusicSolo are paired by index: ChangeMusic starts the solo with the
        /// same index as the chosen track, and Update raises the solo only while the guest bar is
        /// above 0.75.
        /// </summary>
        public List<AudioSource> PipleMusic;
        public List<AudioSource> PipleMusicSolo;
        public AudioSource MenuSound;

        public AudioSource ResultSound;

        public AudioSource ComboSound;

        public AudioSource MenuClick;

        public AudioSource GuestChange;
        public AudioSource GuestChangePositiv;
        public AudioSource GuestChangeNeg;

        public bool EnableMusic = true;
        /// <summary>
        /// Music fade state: m_FadeSound is -1 while crossfading into m_ChangeOn, 1 while raising
        /// the new track to 0.6, and 0 when steady.
        /// </summary>
        private AudioSource m_Solo;
        private int m_FadeSound;
        private AudioSource m_CurrentMusic;
        private AudioSource m_ChangeOn;
        #endregion
        #region GameGUI
        public Trembling CoctailIncPB;
        public AlphaSwitch CoctailIncSelect;
        public BezierMove SettingsButton;
        public BezierMove MusicSettings;
        public BezierMove SoundSettings;
        public BezierMove Achievements;
        public BezierMove GameName;
        public BezierMove PlayButton;
        public BezierMove ResumeButton;
        public BezierMove NewGameButton;
        /// <summary>
        /// MaxCount caps each colour counter and StepsCount is the number of moves per day;
        /// InitGameGUI stores the scene values in the m_Orig fields so that NewGame can restore
        /// them after ChangeDifficult has raised StepsCount.
        /// </summary>
        public int MaxCount = 30;
        public int StepsCount = 100;
        private int m_OrigStepsCount;
        private int m_OrigMaxCount;
        public AlphaSwitch GlassHolder;
        public BezierMove GlassCoctail;
        public BezierMove SpecialBezie;
        private bool m_OnOffPlay = true;
        private bool m_SettingsState = true;
        /// <summary>
        /// Glass holders are pooled in m_GlassHolders from GlassHolder; m_NeedToSwitch is how many
        /// to show for this guest, m_CurrentSwitch the last one shown, and m_CurrentCoctail the
        /// index of the last cocktail sent, reset to -1 per guest.
        /// </summary>
        private Vector3 m_StartGlassHoldersFrom;
        private List<AlphaSwitch> m_GlassHolders = new List<AlphaSwitch>();
        private int m_CurrentSwitch;
        private int m_NeedToSwitch;
        private int m_CurrentCoctail;
        private List<BezierMove> m_Coctails = new List<BezierMove>();
        private BezierMove m_LastSendCoctail;
        public List<ParticleSystem> Likes;
        public Texture2D Like;
        public Texture2D Dislike;
        #endregion

        #region Background Handling
        public Transform DayResult;
        public Transform GameMenu;
        public ListBox UpgradeStartPoint;

        /// <summary>
        /// Pool of day event ids, grown through MaxEvents; UpdateEvent draws from it.
        /// </summary>
        private SpecialRandom m_EventRandom = new SpecialRandom();
        /// <summary>
        /// Speed, in units per second, of the result panel and the game menu slides.
        /// </summary>
        private float m_MenuSpeed = 40;
        private bool m_NeedShowResult;
        public TextMesh Line1;
        public TextMesh Line2;
        public TextMesh Line3;
        public TextMesh Line4;
        public TextMesh Line5;
        public TextMesh Total;
        public TextMesh Red;
        public TextMesh Green;
        public TextMesh Yellow;
        public TextMesh Pink;
        public TextMesh Score;
        public TextMesh DayLable;
        public TextMesh EventLable;
        public TextMesh EventCost;
        public TextMesh TotalLable;
        /// <summary>
        /// m_TotalForDay is computed by ShowResult and added to the balance by NextDay; m_NoIce
        /// blocks the big ice while the result is shown.
        /// </summary>
        private int m_TotalForDay;
        private bool m_NoIce;
        private int m_ShowMenu;
        /// <summary>
        /// Events already thrown for the current guest; ChangeGuest resets both, which allows up to
        /// two good events and one bad event per guest.
        /// </summary>
        private int m_PositivCount;
        private int m_NegativeCount;
        /// <summary>
        /// Cocktails the current guest still needs; reaching 0 makes Update send the guest away.
        /// </summary>
        private int m_GuestCoctailsCount = 3;

        public Transform Redflask;
        public Transform Greenflask;
        public Transform Yellowflask;
        public Transform Pinkflask;

        public Gem Jocker;
        public Gem EmptyGem;

        public CurrentGuest Guest;
        public GuestTimeBar GuestTime;
        public StepBar GameTime;

        public List<Request> Requests;

        /// <summary>
        /// Per-colour guest attitudes, copied from the current guest by ChangeLikes.
        /// </summary>
        public int[] m_LikesFlags = new int[4];
        public float[] m_LikesAngle = new float[4];
        #endregion
        #region ParticleFunctions

        /// <summary>
        /// Returns the first idle effect in the pool, creating the pool with the inspector template
        /// on first use and cloning a new effect when all are busy, so any number of effects can
        /// fly at once.
        /// </summary>
        private BezierMove GetFX()
        {
            if (m_GoodBadFXs == null)
            {
                m_GoodBadFXs = new List<BezierMove>();
                m_GoodBadFXs.Add(GoodBadFX);
            }
            foreach (BezierMove ipart in m_GoodBadFXs)
            {
                if (!ipart.Busy())
                    return ipart;
            }
            BezierMove b = Instantiate(GoodBadFX) as BezierMove;
            m_GoodBadFXs.Add(b);
            return b;
        }

        /// <summary>
        /// Stops the particles of every pooled effect, including any still flying for another
        /// event.
        /// </summary>
        private void DisableEventFx()
        {
            if (m_GoodBadFXs == null)
                return;
            foreach (BezierMove part in m_GoodBadFXs)
            {
                part.GetComponent<ParticleSystem>().Stop();
            }
        }
        /// <summary>
        /// Simulate(0) then Play restarts the particles from the start; the colour is green for
        /// good events and red for bad ones. Both ends are placed at depth 11 so the flight stays
        /// in one plane, and the effect moves from the guest to the target over 1.0. Recording it
        /// as m_LastSentFx makes the event wait for it; when several effects are sent for one
        /// event, the last one sent is the one waited for.
        /// </summary>
        private void SendFx(Vector3 _To, bool _Good)
        {
            BezierMove part = GetFX();
            ParticleSystem p = part.GetComponent<ParticleSystem>();
            p.Simulate(0);
            p.Play();
            p.startColor = _Good ? Color.green : Color.red;
            Vector3 _From = Guest.transform.position;
            _From.z = 11;
            _To.z = 11;
            part.Move(_From, _To,1.0f);
            m_LastSentFx = part;
        }
        #endregion
        /// <summary>
        /// Runs every frame and applies each pending event once the last sent effect is idle, then
        /// clears the flag and stops all effects. If both kinds are pending, both are applied in
        /// the same frame.
        /// </summary>
        private void UpdateEvents()
        {
            if (m_StartBadEvent)
            {
                // Events wait until the last effect sent by SendFx has arrived; m_LastSentFx holds
                // only the last one sent.
                if (m_LastSentFx == null || !m_LastSentFx.Busy())
                {
                    ApplyBadEvent();
                    m_StartBadEvent = false;
                    DisableEventFx();
                }
            }
            if (m_StartGoodEvent)
            {
                if (m_LastSentFx == null || !m_LastSentFx.Busy())
                {
                    ApplyGoodEvent();
                    m_StartGoodEvent = false;
                    DisableEventFx();
                }
            }
        }

        /// <summary>
        /// Stores the event to apply later and sends its effects; the effect is applied by
        /// UpdateEvents through ApplyBadEvent. A null gem falls back to Box, a zero value to 10,
        /// and BE_RANDOM draws from a pool that is shuffled once on creation.
        /// </summary>
        private void ThrowBadEvent(BadEvents _Event, Gem _Gem, int _Val)
        {
            m_RandomPoints.Clear();
            if (m_BadEventsRandom == null)
            {
                m_BadEventsRandom = new SpecialRandom();
                for (int i = 1; i < (int)BadEvents.Count; i++)
                {
                    m_BadEventsRandom.Add(i);
                }
                m_BadEventsRandom.SetupRandom();
            }
            if (_Gem == null)
                _Gem = Box;
            if (_Val == 0)
                _Val = 10;
            if (_Event == BadEvents.BE_RANDOM)
                _Event = (BadEvents)m_BadEventsRandom.GetRandom();
            m_CurrBadEvent = _Event;
            m_CurrGem = _Gem;
            m_CurrVal = _Val;
            // Random.Range with integers excludes the upper bound, so the centre is at least one
            // cell from every edge: with 8 rows it falls in 1 to 6, and a 3x3 block around it
            // stays on the field.
            m_RandomRow = UnityEngine.Random.Range(1, m_Field.Rows() - 1);
            m_RandomColumn = UnityEngine.Random.Range(1, m_Field.Collums() - 1);
            m_StartBadEvent = true;
            
            // Each kind sends red effects to the place it will change: the flasks, the bonus
            // buttons, the requests, the score, the step bar, or the cells chosen now.
            switch (_Event)
            {
                case BadEvents.BE_DROP_VOLUMES:
                    SendFx(Yellow.transform.position, false);
                    SendFx(Red.transform.position, false);
                    SendFx(Green.transform.position, false);
                    SendFx(Pink.transform.position, false);
                    break;
                case BadEvents.BE_DROP_BONUSES:
                    SendFx(Hummer.This.transform.position, false);
                    SendFx(Bomb.This.transform.position, false);
                    SendFx(Lightning.This.transform.position, false);
                    break;
                case BadEvents.BE_DROP_COST:
                    foreach (Request r in Requests)
                    {
                        SendFx(r.transform.position, false);
                    }
                    break;
                case BadEvents.BE_DEDUCT_SCORE:
                    SendFx(Score.transform.position, false);
                    break;
                case BadEvents.BE_DROP_COLOR:
                    // Samples any cell over the whole field for its gem name; the flask the effect
                    // flies to follows the name, and ApplyBadEvent later clears that colour and
                    // destroys every gem with the name.
                    m_EventGemName = m_Field.GetCell(UnityEngine.Random.Range(0, m_Field.Rows()), UnityEngine.Random.Range(0, m_Field.Collums())).CellGem.GemName;
                    switch (m_EventGemName)
                    {
                        case "Vine":
                            SendFx(Red.transform.position, false);
                            break;
                        case "Wiscy":
                            SendFx(Yellow.transform.position, false);
                            break;
                        case "Abcent":
                            SendFx(Green.transform.position, false);
                            break;
                        case "Licu":
                            SendFx(Pink.transform.position, false);
                            break;
                        default:
                            // A kind with no flask still sends the effect that the drop is shown at.
                            SendFx(transform.position, false);
                            break;
                    }

                    break;
                case BadEvents.BE_DEDUCT_SEPS:
                    SendFx(GameTime.transform.position, false);
                    break;

                case BadEvents.BE_ICE_LINE:

                    SendFx(m_Field.GetCell(m_RandomRow, m_RandomColumn).CellGem.transform.position, false);
                    break;
                case BadEvents.BE_GEM_LINE:
                    SendFx(m_Field.GetCell(m_RandomRow, m_RandomColumn).CellGem.transform.position, false);
                    break;
                case BadEvents.BE_ICE_BLOCK:

                    SendFx(m_Field.GetCell(m_RandomRow, m_RandomColumn).CellGem.transform.position, false);
                    break;
                case BadEvents.BE_GEM_BLOCK:
                    SendFx(m_Field.GetCell(m_RandomRow, m_RandomColumn).CellGem.transform.position, false);
                    break;
                case BadEvents.BE_ICE_X:
                    SendFx(m_Field.GetCell(m_RandomRow, m_RandomColumn).CellGem.transform.position, false);
                    break;
                case BadEvents.BE_GEM_X:
                    SendFx(m_Field.GetCell(m_RandomRow, m_RandomColumn).CellGem.transform.position, false);
                    break;
                case BadEvents.BE_ICE_CROSS:
                    SendFx(m_Field.GetCell(m_RandomRow, m_RandomColumn).CellGem.transform.position, false);
                    break;
                case BadEvents.BE_GEM_CROSS:
                    SendFx(m_Field.GetCell(m_RandomRow, m_RandomColumn).CellGem.transform.position, false);
                    break;
                case BadEvents.BE_ADD_ICE:
                    // The field picks 5 cells into m_RandomPoints; ApplyBadEvent later covers or
                    // replaces exactly these.
                    m_Field.GetRandomCovers(Ice, 5, m_RandomPoints);
                    foreach (Cell i in m_RandomPoints)
                    {
                        SendFx(i.CellGem.transform.position, false);
                    }
                    break;
                case BadEvents.BE_ADD_GEM:
                    m_Field.GetRandom(m_CurrGem, 5, m_RandomPoints);
                    foreach (Cell i in m_RandomPoints)
                    {
                        SendFx(i.CellGem.transform.position, false);
                    }
                    break;
                // Sends no effect, so it applies on the next frame once the previous effect, if
                // any, has landed.
                case BadEvents.BE_FOG:
                    break;
                case BadEvents.BE_ICE_BIG:
                    // Shows the field's arrow and sends one effect at this object's position
                    // before the big ice appears.
                    m_Field.DropArrow();
                    SendFx(transform.position, false);

                    break;

            }
        }

        /// <summary>
        /// Carries out the event stored by ThrowBadEvent, using the saved centre, gem, value and
        /// cell list. Cell patterns go through ChangeCover and ChangeGem, which skip off-field
        /// positions and special gems.
        /// </summary>
        private void ApplyBadEvent()
        {

            Gem _Gem = m_CurrGem;

            switch (m_CurrBadEvent)
            {
                // Empties all four colour counters and shows "0" over each flask.
                case BadEvents.BE_DROP_VOLUMES:
                    m_Green = 0;
                    FlowTextAt(Greenflask.position, "0", Color.green);
                    m_Yellow = 0;
                    FlowTextAt(Yellowflask.position, "0", Color.yellow);
                    m_Pink = 0;
                    FlowTextAt(Pinkflask.position, "0", Color.magenta);
                    m_Red = 0;
                    FlowTextAt(Redflask.position, "0", Color.red);
                    UpdateScore();

                    
                    break;
                case BadEvents.BE_DROP_BONUSES:
                    // Removes one charge from each bonus without going below zero: 2 becomes 1, 0
                    // stays 0; the "-1" text is shown in both cases.
                    Hummer.CastCount -= Hummer.CastCount <= 0 ? 0 : 1;
                    Hummer.UpdateText();
                    Bomb.CastCount -= Bomb.CastCount <= 0 ? 0 : 1;
                    Bomb.UpdateText();
                    Lightning.CastCount -= Lightning.CastCount <= 0 ? 0 : 1;
                    Lightning.UpdateText();
                    FlowTextAt(Hummer.This.transform.position, "-1", Color.red);
                    FlowTextAt(Bomb.This.transform.position, "-1", Color.red);
                    FlowTextAt(Lightning.This.transform.position, "-1", Color.red);

                    break;
                case BadEvents.BE_DROP_COST:
                    // Every request's price becomes 0 for the rest of its life.
                    foreach (Request r in Requests)
                    {
                        FlowTextAt(r.transform.position, "0", Color.red);
                        r.SetPrice(0);
                    }
                    break;
                case BadEvents.BE_DEDUCT_SCORE:
                    // Takes 100 from today's earnings, which may go negative; the text appears
                    // where the effect landed.
                    m_DayScore -= 100;
                    FlowTextAt(m_LastSentFx.transform.position, "-100$", Color.red);
                    UpdateScore();
                    break;
                // Clears the counter of the sampled colour; a name with no counter clears nothing
                // but still has its gems destroyed. The scan covers every cell and destroys each
                // one whose gem has that name.
                case BadEvents.BE_DROP_COLOR:
                    switch (m_EventGemName)
                    {
                        case "Vine":
                            m_Red = 0;
                            break;
                        case "Wiscy":
                            m_Yellow = 0;
                            break;
                        case "Abcent":
                            m_Green = 0;
                            break;
                        case "Licu":
                            m_Pink = 0;
                            break;
                    }
                    UpdateScore();
                    for (int i = 0; i < m_Field.Rows(); i++)
                    {
                        for (int j = 0; j < m_Field.Collums(); j++)
                        {
                            if (m_Field.GetCell(i, j).CellGem.GemName == m_EventGemName)
                                m_Field.Destroy(i, j);
                        }
                    }
                    FlowTextAt(m_LastSentFx.transform.position, "0", Color.red);
                    break;

                case BadEvents.BE_ICE_LINE:
                    TutorialMenu.ShowTutorial("Tutorial15");
                    // Covers every cell of the centre row with ice.
                    for (int i = 0; i < m_Field.Collums(); i++)
                    {
                        ChangeCover(m_RandomRow, i, Ice);
                    }
                    
                    break;
                case BadEvents.BE_GEM_LINE:
                    TutorialMenu.ShowTutorial("Tutorial16");
                    for (int i = 0; i < m_Field.Collums(); i++)
                    {
                        ChangeGem(m_RandomRow, i, _Gem);
                    }
                    break;
                case BadEvents.BE_ICE_BLOCK:
                    TutorialMenu.ShowTutorial("Tutorial15");
                    // Covers the 3x3 block centred on the random cell; ShowTutorial is called on
                    // every application.
                    int _i = m_RandomRow;
                    int _j = m_RandomColumn;
                    for (int i = _i - 1; i < _i + 2; i++)
                    {
                        for (int j = _j - 1; j < _j + 2; j++)
                        {
                            ChangeCover(i, j, Ice);
                        }
                    }
                    break;
                case BadEvents.BE_GEM_BLOCK:
                    TutorialMenu.ShowTutorial("Tutorial16");
                    _i = m_RandomRow;
                    _j = m_RandomColumn;
                    for (int i = _i - 1; i < _i + 2; i++)
                    {
                        for (int j = _j - 1; j < _j + 2; j++)
                        {
                            ChangeGem(i, j, _Gem);
                        }
                    }

                    break;
                case BadEvents.BE_GEM_X:
                    TutorialMenu.ShowTutorial("Tutorial16");
                    _i = m_RandomRow;
                    _j = m_RandomColumn;
                    // The two diagonals through the centre: the anti-diagonal has column sum - i
                    // and the main diagonal has column i - diff. With the centre at (3, 4), sum is
                    // 7 and diff is -1, so row 0 gives columns 7 and 1, and row 3 gives column 4
                    // twice. Columns off the field are dropped by ChangeGem.
                    int _DiagSum = (_i + _j);
                    int _DiagDiff = (_i - _j);
                    for (int i = 0; i < m_Field.Rows(); i++)
                    {
                        ChangeGem(i,_DiagSum - i, _Gem);
                        ChangeGem(i, -(_DiagDiff - i), _Gem);
                    }
                    break;
                case BadEvents.BE_ICE_X:
                    TutorialMenu.ShowTutorial("Tutorial15");
                    _i = m_RandomRow;
                    _j = m_RandomColumn;
                     _DiagSum = (_i + _j);
                     _DiagDiff = (_i - _j);
                    for (int i = 0; i < m_Field.Rows(); i++)
                    {
                        ChangeCover(i, _DiagSum - i, Ice);
                        ChangeCover(i, -(_DiagDiff - i), Ice);
                    }
                    break;
                case BadEvents.BE_GEM_CROSS:
                    TutorialMenu.ShowTutorial("Tutorial16");
                    _i = m_RandomRow;
                    _j = m_RandomColumn;
                    // Replaces the centre's whole column, then its whole row, so the centre cell
                    // is handled twice.
                    for (int i = 0; i < m_Field.Rows(); i++)
                    {
                        ChangeGem(i, _j, _Gem);
                    }
                    for (int i = 0; i < m_Field.Collums(); i++)
                    {
                        ChangeGem(_i, i, _Gem);
                    }
                    break;
                case BadEvents.BE_ICE_CROSS:
                    TutorialMenu.ShowTutorial("Tutorial15");
                    _i = m_RandomRow;
                    _j = m_RandomColumn;
                    for (int i = 0; i < m_Field.Rows(); i++)
                    {
                        ChangeCover(i, _j, Ice);
                    }
                    for (int i = 0; i < m_Field.Collums(); i++)
                    {
                         ChangeCover(_i, i, Ice);
                    }
                    break;
                case BadEvents.BE_DEDUCT_SEPS:
                    // Takes m_CurrVal moves off the step bar: 10 moves with StepsCount 100 is 0.1.
                    GameTime.Size -= (float)m_CurrVal / StepsCount;
                    break;
                case BadEvents.BE_ADD_ICE:
                    // Applies to the cells picked when the event was thrown.
                    m_Field.SetRandomCover(Ice,true, m_RandomPoints);
                    TutorialMenu.ShowTutorial("Tutorial15");
                    break;
                case BadEvents.BE_ADD_GEM:
                    m_Field.SetRandom(_Gem,true, m_RandomPoints);
                    TutorialMenu.ShowTutorial("Tutorial16");
                    break;
                case BadEvents.BE_FOG:
                    // Lifetimes add up: two fog events in a row give 20 moves, counted down by
                    // Action.
                    m_EnableFog = true;
                    m_FogLife += 10;
                    
                    break;
                case BadEvents.BE_ICE_BIG:
                  
                    // ShowBigIce does nothing while the day result is showing.
                    ShowBigIce();

                    break;
            }
        }

        /// <summary>
        /// Returns quietly for positions off the field, so pattern loops may pass negative or
        /// too-large indexes. A cell holding a special gem keeps its cover.
        /// </summary>
        private void ChangeCover(int i, int j, Cover _Cover)
        {
            if (j >= m_Field.Collums() || j < 0 || i >= m_Field.Rows() || i < 0) return;
            Cell _Cell = m_Field.GetCell(i, j);
            if (_Cell.CellGem.IsSpecial)
                return;
            _Cell.CellCover.Asset(_Cover);
            _Cell.CellCover.PlayFX();
        }

        /// <summary>
        /// Same guards as ChangeCover; the cell's effect plays before the gem is replaced.
        /// </summary>
        private void ChangeGem(int i, int j, Gem _Gem)
        {
            if (j >= m_Field.Collums() || j < 0 || i >= m_Field.Rows() || i < 0) return;
            Cell _Cell = m_Field.GetCell(i, j);
            if (_Cell.CellGem.IsSpecial)
                return;
            _Cell.CellGem.PlayFX();
            _Cell.CellGem.Asset(_Gem);
            
        }

        #region Good Events
        /// <summary>
        /// A good event still pending is applied at once, before its stored state is overwritten by
        /// the new one. Defaults match ThrowBadEvent: Box for a null gem, 10 for a zero value, and
        /// a shuffled pool for GE_RANDOM.
        /// </summary>
        private void ThrowGoodEvent(GoodEvents _Event, Gem _Gem, int _Val)
        {
            if (m_StartGoodEvent)
                ApplyGoodEvent();
            m_RandomPoints.Clear();
            if (m_GoodEventsRandom == null)
            {
                m_GoodEventsRandom = new SpecialRandom();
                for (int i = 1; i < (int)GoodEvents.Count; i++)
                {
                    m_GoodEventsRandom.Add(i);
                }
                m_GoodEventsRandom.SetupRandom();
            }
            if (_Gem == null)
                _Gem = Box;
            if (_Val == 0)
                _Val = 10;
            if (_Event == GoodEvents.GE_RANDOM)
                _Event = (GoodEvents)m_GoodEventsRandom.GetRandom();
            // Ice drop is redrawn while no locked cover exists, and gem drop while no bad gem
            // exists, so these events are only used when they have something to remove.
            while (_Event == GoodEvents.GE_ICE_DROP && m_Field.LockedCoversCount() == 0)
            {
                _Event = (GoodEvents)m_GoodEventsRandom.GetRandom();
            }
            while (_Event == GoodEvents.GE_GEM_DROP && m_Field.BadGemsCount() == 0)
            {
                _Event = (GoodEvents)m_GoodEventsRandom.GetRandom();
            }
            m_CurrGoodEvent = _Event;
            m_CurrGem = _Gem;
            m_CurrVal = _Val;
            // Same centre choice as ThrowBadEvent: one cell in from each edge, so the 3x3 destroy
            // block stays on the field.
            m_RandomRow = UnityEngine.Random.Range(1, m_Field.Rows() - 1);
            m_RandomColumn = UnityEngine.Random.Range(1, m_Field.Collums() - 1);
            m_StartGoodEvent = true;
            switch (m_CurrGoodEvent)
            {
                case GoodEvents.GE_ADD_VOLUMES:
                    
                    SendFx(Yellow.transform.position, true);
                    SendFx(Red.transform.position, true);
                    SendFx(Green.transform.position, true);
                    SendFx(Pink.transform.position, true);
                    break;
                case GoodEvents.GE_ADD_BONUSE:
                    
                    SendFx(Hummer.This.transform.position, true);
                    SendFx(Bomb.This.transform.position, true);
                    SendFx(Lightning.This.transform.position, true);
                    break;
                case GoodEvents.GE_ADD_COST:
                    
                    foreach (Request r in Requests)
                    {
                        SendFx(r.transform.position, true);
                    }
                    break;
                case GoodEvents.GE_ADD_SCORE:
                    
                    SendFx(Score.transform.position, true);
                    break;
                case GoodEvents.GE_ADD_COLOR:
                    
                    m_EventGemName = m_Field.GetCell(UnityEngine.Random.Range(0, m_Field.Rows()), UnityEngine.Random.Range(0, m_Field.Collums())).CellGem.GemName;
                    // Range(0, 4) gives 0 to 3, which selects one of the four flasks both here and
                    // in ApplyGoodEvent.
                    m_AddColorId = UnityEngine.Random.Range(0, 4);
                    switch (m_AddColorId)
                    {
                        case 0:
                            SendFx(Red.transform.position, true);
                            break;
                        case 1:
                            SendFx(Yellow.transform.position, true);
                            break;
                        case 2:
                            SendFx(Green.transform.position, true);
                            break;
                        case 3:
                            SendFx(Pink.transform.position, true);
                            break;

                    }
                    break;
                case GoodEvents.GE_ADD_SEPS:
                    SendFx(GameTime.transform.position, true);
                    break;
                case GoodEvents.GE_ICE_DROP:
                    // Scans row by row and keeps the first _Val locked cells, leaving both loops
                    // once the count reaches 0; with 10 requested and 4 locked, all 4 are kept.
                    int _Cnt = _Val;
                    for (int i = 0; i < m_Field.Rows(); i++)
                    {
                        for (int j = 0; j < m_Field.Collums(); j++)
                        {
                            Cell _Cell = m_Field.GetCell(i, j);
                            if (_Cell.CellCover.IsLocked())
                            {
                                _Cnt--;
                                m_RandomPoints.Add(_Cell);
                            }
                            if (_Cnt == 0)
                                break;
                        }
                        if (_Cnt == 0)
                            break;
                    }
                    foreach (Cell c in m_RandomPoints)
                    {
                        SendFx(c.CellGem.transform.position, true);
                    }
                    break;
                case GoodEvents.GE_GEM_DROP:
                    // Same scan for bad gems: the first _Val in row order are kept.
                    _Cnt = _Val;
                    for (int i = 0; i < m_Field.Rows(); i++)
                    {
                        for (int j = 0; j < m_Field.Collums(); j++)
                        {
                            Cell _Cell = m_Field.GetCell(i, j);
                            if (_Cell.CellGem.IsBad)
                            {
                                _Cnt--;
                                m_RandomPoints.Add(_Cell);
                            }
                            if (_Cnt == 0)
                                break;
                        }
                        if (_Cnt == 0)
                            break;
                    }
                    foreach (Cell c in m_RandomPoints)
                    {
                        SendFx(c.CellGem.transform.position, true);
                    }
                    break;
                case GoodEvents.GE_COINS:
                    // Coin cells are chosen now and filled with coins when the event applies.
                    m_Field.GetRandom(Coin, 5, m_RandomPoints);
                    foreach (Cell c in m_RandomPoints)
                    {
                        SendFx(c.CellGem.transform.position, true);
                    }
                    break;
                case GoodEvents.GE_DESTROY_LINE:
                    // Destroy events send one effect to the centre cell; the cells are chosen only
                    // when the event applies.
                    SendFx(m_Field.GetCell(m_RandomRow, m_RandomColumn).CellGem.transform.position, true);
                    break;
                case GoodEvents.GE_DESTROY_BLOCK:
                    SendFx(m_Field.GetCell(m_RandomRow, m_RandomColumn).CellGem.transform.position, true);
                    break;
                case GoodEvents.GE_DESTROY_X:
                    SendFx(m_Field.GetCell(m_RandomRow, m_RandomColumn).CellGem.transform.position, true);
                    break;
                case GoodEvents.GE_DESTROY_CROSS:
                    SendFx(m_Field.GetCell(m_RandomRow, m_RandomColumn).CellGem.transform.position, true);
                    break;
            }
        }

        /// <summary>
        /// Carries out the event stored by ThrowGoodEvent. Destroy patterns go through
        /// DestroyAndAdd, which also credits each destroyed gem to its colour counter.
        /// </summary>
        private void ApplyGoodEvent()
        {

            Gem _Gem = m_CurrGem;
            int _Val = m_CurrVal;
            switch (m_CurrGoodEvent)
            {
                case GoodEvents.GE_ADD_VOLUMES:
                    // Adds 5 to each counter; UpdateScore then caps them at MaxCount, so a counter
                    // at 28 with a cap of 30 ends at 30.
                    m_Green += 5;
                    FlowTextAt(Greenflask.position, "+5", Color.green);
                    m_Yellow += 5;
                    FlowTextAt(Yellowflask.position, "+5", Color.yellow);
                    m_Pink += 5;
                    FlowTextAt(Pinkflask.position, "+5", Color.magenta);
                    m_Red += 5;
                    FlowTextAt(Redflask.position, "+5", Color.red);
                    UpdateScore();
                    
                    break;
                case GoodEvents.GE_ADD_BONUSE:
                    
                    Hummer.CastCount ++;
                    Hummer.UpdateText();
                    FlowTextAt(Hummer.This.transform.position, "+1", Color.green);
                    Bomb.CastCount ++;
                    Bomb.UpdateText();
                    FlowTextAt(Bomb.This.transform.position, "+1", Color.green);
                    Lightning.CastCount ++;
                    Lightning.UpdateText();
                    FlowTextAt(Lightning.This.transform.position, "+1", Color.green);

                    break;
                case GoodEvents.GE_COINS:
                    m_Field.SetRandom(Coin,true, m_RandomPoints);
                    break;
                case GoodEvents.GE_ADD_COST:
                   
                    foreach (Request r in Requests)
                    {
                        // Doubles each request's current price: 120 becomes 240.
                        r.SetPrice(r.Money * 2);
                        FlowTextAt(r.transform.position, "x2", Color.green);
                    }
                    break;
                case GoodEvents.GE_ADD_SCORE:
                    // Adds 100 to today's earnings.
                    m_DayScore += 100;
                    UpdateScore();
                    FlowTextAt(m_LastSentFx.transform.position, "+100$", Color.green);
                    break;
                case GoodEvents.GE_ADD_COLOR:
                    
                    switch (m_AddColorId)
                    {
                        case 0:
                            // Fills the chosen flask to the cap at once.
                            m_Red = MaxCount;
                            break;
                        case 1:
                            m_Yellow = MaxCount;
                            break;
                        case 2:
                            m_Green = MaxCount;
                            break;
                        case 3:
                            m_Pink = MaxCount;
                            break;
                    }
                    FlowTextAt(m_LastSentFx.transform.position, MaxCount.ToString(), Color.green);
                    UpdateScore();
                    break;
                case GoodEvents.GE_ADD_SEPS:
                    // Adds _Val moves to the step bar: 10 moves with StepsCount 100 adds 0.1.
                    GameTime.Size += (float)_Val / StepsCount;
                    FlowTextAt(m_LastSentFx.transform.position, "+" + _Val.ToString(), Color.green);
                    break;
                case GoodEvents.GE_ICE_DROP:
                    // The effect plays once per cell, then Unlock repeats until the cover is no
                    // longer locked, so covers with several layers are cleared completely.
                    foreach (Cell c in m_RandomPoints)
                    {
                        if (c.CellCover.IsLocked())
                            c.CellCover.PlayFX();
                        while (c.CellCover.IsLocked())
                        {
                            c.CellCover.Unlock();
                        }
                    }

                    break;
                case GoodEvents.GE_GEM_DROP:
                    // The gem is fully unlocked first and then destroyed at its own stored
                    // indices.
                    foreach (Cell c in m_RandomPoints)
                    {
                        while (c.CellGem.IsLocked())
                        {
                            c.CellGem.Unlock();
                        }
                        m_Field.Destroy(c.CellGem.i, c.CellGem.j);
                    }
                    break;
                case GoodEvents.GE_DESTROY_LINE:
                    // Destroys the centre row.
                    for (int i = 0; i < m_Field.Collums(); i++)
                    {
                        DestroyAndAdd(m_RandomRow, i);
                    }
                    break;
                case GoodEvents.GE_DESTROY_BLOCK:
                    // Destroys the 3x3 block around the centre.
                    for (int i = m_RandomRow - 1; i < m_RandomRow + 2; i++)
                    {
                        for (int j = m_RandomColumn - 1; j < m_RandomColumn + 2; j++)
                        {
                            DestroyAndAdd(i, j);
                        }
                    }
                    break;
                case GoodEvents.GE_DESTROY_X:
                    // Same diagonals as the X bad events, with off-field columns skipped by
                    // DestroyAndAdd.
                    int _DiagSum = (m_RandomRow + m_RandomColumn);
                    int _DiagDiff = (m_RandomRow - m_RandomColumn);
                    for (int i = 0; i < m_Field.Rows(); i++)
                    {
                        DestroyAndAdd(i, _DiagSum - i);
                        DestroyAndAdd(i, -(_DiagDiff - i));
                    }
                    break;
                case GoodEvents.GE_DESTROY_CROSS:
                    // Destroys the centre column, then the centre row.
                    for (int i = 0; i < m_Field.Rows(); i++)
                    {
                        DestroyAndAdd(i, m_RandomColumn);
                    }
                    for (int i = 0; i < m_Field.Collums(); i++)
                    {
                        DestroyAndAdd(m_RandomRow, i);
                    }
                    break;
            }
        }

        /// <summary>
        /// Skips positions off the field and special gems. Otherwise it adds one point to the gem's
        /// colour counter through AddGems, shows "+1" at the gem in its colour, and destroys the
        /// cell.
        /// </summary>
        private void DestroyAndAdd(int i, int j)
        {
            if (j >= m_Field.Collums() || j < 0 || i >= m_Field.Rows() || i < 0) return;
            Gem _CellGem = m_Field.GetCell(i, j).CellGem;
            if (_CellGem.IsSpecial)
                return;
            AddGems(_CellGem.GemName, 1);
            DestroyedGems _Gems = new DestroyedGems();
            _Gems.Add(_CellGem);
            FlowTextAt(_Gems, 1, _CellGem.GemColor);
            m_Field.Destroy(i, j);
        }

      
        #endregion

        #region Binimation

        /// <summary>
        /// Rotates about the Y axis by degrees, changing only x and z: (0, 1, 2.8) turned by 90
        /// gives c = 0 and s = 1, so x becomes 2.8 and z becomes 0.
        /// </summary>
        static public Vector3 Rotate(Vector3 _Vec, float angle)
        {
            angle *= Mathf.Deg2Rad;
            float s = Mathf.Sin(angle);
            float c = Mathf.Cos(angle);
            float tempx = _Vec.x;
            float tempz = _Vec.z;

            _Vec.x = c * tempx + s * tempz;
            _Vec.z = c * tempz - s * tempx;
            return _Vec;
        }

        /// <summary>
        /// Shows the big ice and spreads its cracks around a circle of radius 2.8 at height 1. The
        /// angle budget starts at 360; each crack takes a random slice of at least 50 and at most
        /// an even share of what is left, and is placed at the end of its slice. With 4 cracks, the
        /// first slice lies between 50 and 90 degrees, and the budget shrinks by each slice taken.
        /// </summary>
        private void ShowBigIce()
        {
            if (m_NoIce)
                return;
            BigIce.gameObject.SetActive(true);
            BigIce.Swich(true, 2);
            BigIceShowFX.Emit(10);
            Vector3 _Start = new Vector3(0, 1, 2.8f);
            float rot = 360;
            for (int i = 0; i < Cracks.Count; i++)
            {
                Vector3 _Dir = _Start;
                float _Div = UnityEngine.Random.Range(50, rot / (Cracks.Count - i));
                _Dir = Rotate(_Start, 360 - rot + _Div);
                Debug.Log(360 - rot + _Div);
                Debug.Log(_Dir);
                rot -= _Div;
                Cracks[i].transform.localPosition = _Dir;
                Cracks[i].Reset();
            }
        }

        #endregion
        #region Persons Events Handling

        /// <summary>
        /// Runs every frame. While the big ice is idle and visible, the field's arrow is dropped
        /// each frame, and the ice breaks with particles once every crack is ready; when it is
        /// fully faded, the object is switched off. The fog moves only when it is idle, so each
        /// move runs to the end.
        /// </summary>
        private void UpdatePeopleEvents()
        {
            if (!BigIce.Busy())
            {
                if (BigIce.Value() > 0)
                {
                    m_Field.DropArrow();
                    bool all = true;
                    foreach (Crack i in Cracks)
                    {
                        if (!i.IsReady)
                            all = false;
                    }
                    if (all)
                    {
                        BigIce.InstantSwitch(false);
                        BigIceBreakFX.Emit(12);
                        for (int i = 0; i < BigIceBreakFX.transform.GetChildCount(); i++)
                        {
                            BigIceBreakFX.transform.GetChild(i).GetComponent<ParticleSystem>().Emit(1);
                        }
                    }
                    

                }
                else
                {
                    BigIce.gameObject.SetActive(false);
                }
            }

            if (m_EnableFog && !Fog.Busy())
            {
                Vector3 _From = Fog.transform.position;

                if (m_FogLife > 0)
                {
                    Vector3 _To;

                    // Aims at the gem of a random possible move when one exists, otherwise at a
                    // random cell. The target is clamped one cell in from the edges (rows 1 to 6
                    // on 8 rows), and the fog moves there over 0.3.
                    Gem _Target = m_Field.m_PossibleMoves.Count > 0 ? m_Field.m_PossibleMoves[UnityEngine.Random.Range(0, m_Field.m_PossibleMoves.Count)].m_Gem : m_Field.GetCell(UnityEngine.Random.Range(0, m_Field.Rows()), UnityEngine.Random.Range(0, m_Field.Collums())).CellGem;
                    int i = Mathf.Clamp(_Target.i, 1, m_Field.Rows() - 2);
                    int j = Mathf.Clamp(_Target.j, 1, m_Field.Collums() - 2);
                    _To = m_Field.GetCell(i, j).CellBase.transform.position;
                    _To.z = m_FogBase.z;
                    Fog.TimeOut = 10;
                    Fog.Move(_From, _To, 0.3f);
                }
                else
                {
                    // With no moves of life left, the fog returns home and stops.
                    Fog.transform.position = m_FogBase;
                    Fog.TimeOut = 0;
                    m_EnableFog = false;
                }

            }

        }
        #endregion

        /// <summary>
        /// The setter only grows the pool: moving from 1 to 4 adds ids 1, 2 and 3, and a smaller
        /// value is ignored. NewGame sets m_MaxEvents to 0 and clears the pool before setting 1,
        /// which adds id 0.
        /// </summary>
        public int MaxEvents
        {
            get { return m_MaxEvents; }
            set
            {
                while (m_MaxEvents < value)
                {
                    m_EventRandom.Add(m_MaxEvents);
                    m_MaxEvents++;
                }
            }
        }

        /// <summary>
        /// Moves to the next day, and the order of steps matters. The previous day's total is
        /// banked before the day counter rises, ChangeDifficult runs before UpdateEvent, and
        /// UpdateEvent runs before SetEventConditions, whose mission and label depend on
        /// m_EventVal. Also called by Start and NewGame with m_TotalForDay 0, taking the day from 0
        /// to 1.
        /// </summary>
        private void NextDay()
        {
            m_NoIce = false;
            m_Score += m_TotalForDay;
            Dock.Conditions.TimePass = 0;
            Dock.Conditions.Score = m_Score;
            AchivControl.Statistic.MoneyGet += m_TotalForDay;
            if (AchivControl.Statistic.MoneyGet > 20000)
            {
                AchivControl.UnlockAchivement("Rich Man");
            }
            m_DayScore = 0;
            Score.text = m_DayScore.ToString();
            m_Day++;
            // Guest level is 4 plus the day, so day 21 gives 25, which is above 24 and unlocks
            // "Barker".
            Guest.ActivLvl = 4 + m_Day;
            if (Guest.ActivLvl > 24)
            {
                AchivControl.Statistic.AllGuests = true;
                AchivControl.UnlockAchivement("Barker");
            }
            DayLable.text = Localisation.Local("Day:") + m_Day.ToString();
            TotalLable.text = Localisation.Local("Balance:") + m_Score.ToString("+ #;- #;0;") + "$";
            m_OneGamLeft = false;
            // A magic item left selected from the previous day is deselected.
            if (m_Magick)
            {
                m_Magick.Deselect();
                m_Magick = null;
            }
            foreach (UpgradeItem u in Upgrades)
            {
                u.Unlock();
            }
            ChangeGuest(true);
            UpdateUpgrades();
           ChangeDifficult();

            UpdateEvent(-1);

            if (m_EventVal != 0)
                SetEventConditions(m_ConditionForNextDay);
            else
                SetEventConditions(EventConditions.EC_NONE);

            // Clearing the day-start flag lets Play save once more when it first enters the new
            // day, and lets the dock save until then.
            m_DayStart = false;
            Dock.CanSave = true;
        }

        /// <summary>
        /// Re-checks each upgrade's affordability against the balance. The all-upgrades flag is set
        /// when every upgrade whose type value is above 100 has reached level 9.
        /// </summary>
        private void UpdateUpgrades()
        {
            bool done = true;
            foreach (UpgradeItem u in Upgrades)
            {
                u.EnableToBy(m_Score);
                if ((int)u.Type > 100)
                    if (u.CurrentLvl() < 9)
                        done = false;
            }
            if (done)
                AchivControl.Statistic.AllUpgrades = true;
        }

        /// <summary>
        /// Changes are cumulative per call, which is why ApplyData replays this for every day up to
        /// the saved one. StepsCount rises by 10 on days 2, 4, 6, 8 and 10 (100 becomes 150);
        /// requests get one more MaxUp on days 2, 4, 6 and 8. Day 4 turns on random missions and
        /// events 0 to 3 and forces event 1 next; days 8 and 13 widen the event pool to 5 and 9.
        /// Ice blocks grow by 5, 5, 3 and 3 on days 6, 13, 17 and 24, and from day 16 on, empty
        /// gems are placed every day.
        /// </summary>
        private void ChangeDifficult()
        {
            foreach (Request r in Requests)
            {
                if (m_Day % 2 == 0 && m_Day < 9)
                {
                    r.MaxUp += 1;
                    r.m_MaxCount++;
                }
                if (m_Day == 10)
                {
                    r.m_EnableSpecial = true;
                }
            }
            if (m_Day % 2 == 0 && m_Day < 11)
            {
                StepsCount += 10;
            }
            if (m_Day == 4)
            {
                m_ConditionForNextDay = EventConditions.EC_RANDOM;
                MaxEvents = 4;
                m_FirstEvent = true;
            }
            if (m_Day == 8)
            {
                MaxEvents = 5;
            }
            if (m_Day == 6)
            {
                m_Field.BlockCount += 5;
                TutorialMenu.ShowTutorial("Tutorial15");
                m_Field.CheckCovers();
            }
            if (m_Day == 13)
            {
                MaxEvents = 9;
            }
            if (m_Day == 13)
            {
                m_Field.BlockCount += 5;
                m_Field.CheckCovers();
            }
            if (m_Day == 17)
            {
                m_Field.BlockCount += 3;
                m_Field.CheckCovers();
            }
            if (m_Day == 24)
            {
                m_Field.BlockCount += 3;
            }
            if (m_Day >= 16 && m_Day <= 21)
            {
                m_Field.SetRandom(EmptyGem, 2);
                TutorialMenu.ShowTutorial("Tutorial16");
            }
            if (m_Day > 21 && m_Day <= 27)
            {
                m_Field.SetRandom(EmptyGem, 5);
            }
            if (m_Day > 27)
            {
                m_Field.SetRandom(EmptyGem, 10);
            }
        }

        /// <summary>
        /// Mission kind passed to SetEventConditions on days that have an event; ChangeDifficult
        /// sets it to EC_RANDOM on day 4. m_FirstEvent forces event 1 on the next UpdateEvent.
        /// </summary>
        EventConditions m_ConditionForNextDay;
        bool m_FirstEvent;

        /// <summary>
        /// A non-negative argument forces the event id, which is how ApplyData restores a save;
        /// otherwise the id comes from the pool. Negative events scale with m_Relationship, and
        /// every value is then randomised to between 0.8 and 1.2 times its base. For example, id 3
        /// at relationship 1 has base -2000 and lands between -1600 and -2400. Since MaxEvents
        /// grows to at most 9 here, the pool holds only ids 0 to 8, all handled by the switch.
        /// </summary>
        public void UpdateEvent(int _Special)
        {

            int _Ev = _Special >= 0 ? _Special : m_EventRandom.GetRandom();
            if (m_FirstEvent)
                _Ev = 1;
            m_FirstEvent = false;
            m_Event = _Ev;
            switch (m_Event)
            {

                case 0:
                    m_EventVal = 0;
                    EventLable.text = "No events today.";
                    break;
                case 1:
                    m_EventVal = 1000;
                    EventLable.text = "National holiday.";
                    break;
                case 2:
                    m_EventVal = (int)(-1000 * m_Relationship);
                    EventLable.text = "Purchase drinks.";
                    break;
                case 3:
                    m_EventVal = (int)(-2000 * m_Relationship);
                    EventLable.text = "Sanitary inspection.";
                    break;
                case 4:
                    m_EventVal = 2000;
                    EventLable.text = "Football match.";
                    break;
                case 5:
                    m_EventVal = (int)(-2500 * m_Relationship);
                    EventLable.text = "Сosmetic alterations.";
                    break;
                case 6:
                    m_EventVal = 2500;
                    EventLable.text = "Birthday party.";
                    break;
                case 7:
                    m_EventVal = (int)(-3000 * m_Relationship);
                    EventLable.text = "Tax audit.";
                    break;
                case 8:
                    m_EventVal = 3000;
                    EventLable.text = "Rock group in the city.";
                    break;
            }
            // An event value of 0 stays 0 because both bounds are 0.
            m_EventVal = (int)UnityEngine.Random.Range(m_EventVal * 0.8f, m_EventVal * 1.2f);
            EventCost.text = m_EventVal.ToString("+ #;- #;0;") + "$";
        }

        /// <summary>
        /// Called once from Update when the day ends. The event value is kept only when it matches
        /// the mission outcome: on failure only a fine (negative) remains, and on success only an
        /// award (positive). An award of +1000 with the mission failed becomes 0, and a fine of
        /// -1500 with the mission met also becomes 0. The result panel is then filled and slid in
        /// by UpdateResultGui.
        /// </summary>
        public void ShowResult()
        {
            m_NoIce = true;
            BigIce.InstantSwitch(false);
            BigIce.gameObject.SetActive(false);
            Dock.Conditions.GreenLeft = (int)m_Green;
            Dock.Conditions.YellowLeft = (int)m_Yellow;
            Dock.Conditions.RedLeft = (int)m_Red;
            Dock.Conditions.PinkLeft = (int)m_Pink;
            Dock.DayOver();
            m_EventVal = !CheckCondition() ? (m_EventVal <= 0 ? m_EventVal : 0) : (m_EventVal >= 0 ? m_EventVal : 0);
            Fog.transform.position = m_FogBase;
            m_FogLife = 0;
            ResultSound.Play();
            Game.State = GameState.GS_SHOW_RESULT;
            m_TotalForDay = 0;
            // Rent is 100 per started block of ten days, with a minimum of 100: day 9 pays -100,
            // day 25 pays -200.
            int rent = -100 * Mathf.Max(1, m_Day / 10);
            m_NeedShowResult = true;

            // Leftover volumes pay 1.75 each, truncated: 10 + 20 + 0 + 5 = 35 gives 61.
            int _leftVolumesBonus = (int)((m_Green + m_Yellow + m_Red + m_Pink) * 1.75f);

            Line1.text = Localisation.Local("Earning:") + m_DayScore.ToString("+ #;- #;0;") + "$";
            Line2.text = Localisation.Local("Bonus:") + _leftVolumesBonus.ToString("+ #;- #;0;") + "$";
            Line3.text = Localisation.Local("Event:") + m_EventVal.ToString("+ #;- #;0;") + "$";
            Line4.text = Localisation.Local("Pay rent:") + rent.ToString("+ #;- #;0;") + "$";
            // With no ice blocks configured, _IceLeft is forced to 1 so the ice-break bonus of 100
            // is never paid; otherwise the bonus needs every locked cover broken.
            int _IceLeft = (m_Field.BlockCount <= 0) ? 1 : m_Field.LockedCoversCount();
            if (m_Field.BlockCount > 0)
            {
                Line5.text = Localisation.Local("Ice break:") + ((_IceLeft <= 0) ? "+ 100" : "0$");
            }
            else
            {
                Line5.text = string.Empty;
            }
            // For example, 500 earned + 61 bonus + 0 event - 100 rent + 100 ice bonus gives 561,
            // which NextDay adds to the balance when Continue is clicked.
            m_TotalForDay = m_DayScore + _leftVolumesBonus + m_EventVal + rent + ((_IceLeft <= 0) ? 100 : 0);
            Total.text = Localisation.Local("Total:") + m_TotalForDay.ToString("+ #;- #;0;") + "$";
        }

        /// <summary>
        /// Slides the result panel down at m_MenuSpeed each frame and snaps it to y 0 when it
        /// passes, ending the slide.
        /// </summary>
        public void UpdateResultGui()
        {
            if (!m_NeedShowResult)
                return;
            DayResult.position -= new Vector3(0, Time.deltaTime * m_MenuSpeed, 0);
            if (DayResult.position.y <= 0)
            {
                DayResult.position -= new Vector3(0, DayResult.position.y, 0);
                m_NeedShowResult = false;
            }
        }

        /// <summary>
        /// Registers every sound and track with AudioControl, then starts the first track at 0.6
        /// and its paired solo muted through SoundFade. PipleMusic and PipleMusicSolo must each
        /// hold at least one entry.
        /// </summary>
        private void InitSound()
        {
            AudioControl.AddSound(ComboSound);
            AudioControl.AddSound(ResultSound);




            foreach (AudioSource _As in PipleMusic)
                AudioControl.AddMusic(_As);
            foreach (AudioSource _As in PipleMusicSolo)
                AudioControl.AddMusic(_As);

            AudioControl.AddSound(MenuClick);
            AudioControl.AddSound(GuestChange);
            AudioControl.AddSound(GuestChangeNeg);
            AudioControl.AddSound(GuestChangePositiv);

            AudioControl.AddSound(TurnsLeftSound);
            AudioControl.AddSound(GetHummer);
            AudioControl.AddSound(GetBomb);
            AudioControl.AddSound(GetLightning);
            AudioControl.AddSound(ComboSound);

            AudioControl.AddMusic(MenuSound);

            m_CurrentMusic = PipleMusic[0];
            m_CurrentMusic.volume = 0.6f;
            m_CurrentMusic.Play();
            m_Solo = PipleMusicSolo[0];
            m_Solo.Play();
            m_Solo.GetComponent<SoundFade>().InstantSwitch(false);
            GuestTime.Size = 0f;
        }
        /// <summary>
        /// The order matters: sound must exist before NextDay, since ChangeGuest fades m_Solo;
        /// InitGameGUI records the original step and cap values and the glass-holder template
        /// first; InitLobby sets MaxEvents to 1, putting id 0 in the pool before UpdateEvent draws.
        /// </summary>
        public void Start()
        {
            AchivControl.LoadStatistic();
            InitMainMenu();

            InitSound();
            InitGameGUI();


            InitLobby();
            UpdateScore();
            NextDay();
        }

        /// <summary>
        /// Hides the mission hint and game-over screen and starts the event pool at one id. Only
        /// list-box items that are UpgradeItem are collected and linked to this handler; the order
        /// they are added in is the order that saved upgrades are applied to.
        /// </summary>
        private void InitLobby()
        {
            NewMission.InstantSwitch(false);
            MaxEvents = 1;
            GameOverScreen.InstantSwitch(false);
            GameOverScreen.gameObject.SetActive(false);
            for (int i = 0; i < UpgradeStartPoint.Items.Count; i++)
            {
                UpgradeItem _Item = UpgradeStartPoint.Items[i] as UpgradeItem;
                if (_Item != null)
                {
                    Upgrades.Add(_Item);
                    _Item.SetHandler(this);
                }
            }
        }

        /// <summary>
        /// Shows the slide container with every slide hidden, fades in the text and the main fade
        /// over 1, and starts the state machine at slide 0, waiting on MainFade.
        /// </summary>
        private void PlayComics()
        {
            Slides[0].transform.parent.gameObject.SetActive(true);
            foreach (AlphaSwitch i in Slides)
            {
                i.InstantSwitch(false);
            }
            SlideTex.InstantSwitch(false);
            SlideTex.Swich(true, 1);
            MainFade.Swich(true, 1);
            m_ComicsControl = MainFade;
            m_ComicsTimeOut.Set(0f);
            m_ComicsState = 0;
            m_StopSlide = false;
            m_NextSlide = true;
        }

        /// <summary>
        /// Fades everything out and arms the stop path, which UpdateComics takes after a 1-second
        /// wait and once the first slide's fade ends.
        /// </summary>
        private void StopComics()
        {
            foreach (AlphaSwitch i in Slides)
            {
                i.Swich(false, 1);
            }
            m_ComicsState = 0;
            SlideTex.Swich(false, 1);
            m_ComicsTimeOut.Set(1f);
            m_ComicsControl = Slides[0];
            m_StopSlide = true;
            m_NextSlide = true;
        }

        /// <summary>
        /// A "Next" click advances only when the timer has run out and the current slide has
        /// finished fading, so fast clicks cannot skip slides.
        /// </summary>
        private void NextSlide()
        {

            if (m_ComicsTimeOut.Update() || m_ComicsControl.Busy()) return;
            m_NextSlide = true;
            m_ComicsState++;
        }

        /// <summary>
        /// Advances one step each time the timer, the current fade and m_NextSlide allow. With 3
        /// slides: state 0 shows slide 0; after Next, state 1 hides 0 and shows 1, and state 2 does
        /// the same for 2; state 3 equals Count, so it hides slide 2, fades the text and moves on
        /// by itself to 4; state 4 is past Count, so everything fades and the stop flag is set; the
        /// next pass goes to the lobby.
        /// </summary>
        private void UpdateComics()
        {
            // Once the camera has reached the lobby after the comics, the main fade is removed at
            // once.
            if(!m_NeedUpdateCamera && m_StopSlide && Game.State == GameState.GS_IN_LOBBY)
                MainFade.InstantSwitch(false);
            if (m_ComicsTimeOut.Update() || m_ComicsControl == null || m_ComicsControl.Busy() || !m_NextSlide) return;
            if (m_StopSlide)
            {
                m_ComicsControl = null;
                PlayButtonClick();
                MoveCameraTo(LobbyCamera);
                Game.State = GameState.GS_IN_LOBBY;
                m_ComicsTimeOut.Set(0f);
                Slides[0].transform.parent.gameObject.SetActive(false);
            }
            if (m_ComicsState < 0 || m_ComicsState > Slides.Count)
            {
                foreach (AlphaSwitch i in Slides)
                {
                    i.Swich(false, 1);
                }
                SlideTex.Swich(false, 1);
                m_StopSlide = true;
                m_NextSlide = true;
                return;
            }
            m_NextSlide = false;
            if (m_ComicsState > 0)
            {
                Slides[m_ComicsState - 1].Swich(false, 1);
            }
            if (m_ComicsState == Slides.Count)
            {
                m_NextSlide = true;
                m_ComicsState++;
                SlideTex.Swich(false, 1);
                return;
            }
            m_ComicsControl = Slides[m_ComicsState];
            Slides[m_ComicsState].Swich(true, 1);
            
        }

        /// <summary>
        /// Captures the fog rest position and the inspector step and cap values, hides the big ice
        /// and bucket selection, and starts the ice bucket at state 0. The glass holder, cocktail
        /// and special-flight templates become the first entries of their pools.
        /// </summary>
        private void InitGameGUI()
        {
            m_EnableFog = false;
            m_FogBase = Fog.transform.position;
            m_OrigStepsCount = StepsCount;
            m_OrigMaxCount = MaxCount;
            BigIce.InstantSwitch(false);
            CoctailIncSelect.InstantSwitch(false);
            m_IceBucketState = 0;
            CoctailIncPB.renderer.material.mainTexture = IceBucketStates[m_IceBucketState];
            CoctailIncPB.Enable = m_IceBucketState >= 3;
            m_StartGlassHoldersFrom = GlassHolder.transform.localPosition;
            m_GlassHolders.Add(GlassHolder);
            // Multiplying the colour by (1, 1, 1, 0) sets alpha to zero, so the template holder
            // starts invisible until it is faded in.
            GlassHolder.renderer.material.color *= new Color(1, 1, 1, 0);
            m_Coctails.Add(GlassCoctail);
            SpecialBezie.renderer.material.color *= new Color(1, 1, 1, 0);
            m_SpecialBezie.Add(SpecialBezie);
            foreach (Request r in Requests)
            {
                r.SetHandler(this);
            }
        }
        /// <summary>
        /// Slides the title down from 5 units above its place, and the play, settings and
        /// achievement buttons up from 5 units below theirs, over 1.
        /// </summary>
        private void InitMainMenu()
        {
            Vector3 _OrigPos = GameName.transform.position;
            Vector3 _Pos = _OrigPos;
            _Pos.y = _Pos.y + 5;
            GameName.MoveEx(_Pos, _OrigPos, _Pos, _OrigPos, 1f);
            m_Loaded = false;
            MainFade.InstantSwitch(false);
            Slides[0].transform.parent.gameObject.SetActive(false);
            MusicSettings.GetComponent<AlphaSwitch>().InstantSwitch(false);
            SoundSettings.GetComponent<AlphaSwitch>().InstantSwitch(false);
            PlayButton.GetComponent<AlphaSwitch>().InstantSwitch(true);
            ResumeButton.GetComponent<AlphaSwitch>().InstantSwitch(false);
            NewGameButton.GetComponent<AlphaSwitch>().InstantSwitch(false);
            Vector3 _Start = new Vector3(-37, -3, 7);
            Vector3 _End = _Start;
            _End.y = _End.y - 5;
            PlayButton.MoveEx(_End, _Start, _End, _Start, 1f);
            _Start = SettingsButton.transform.position;
            _End = _Start;
            _End.y = _End.y - 5;
            SettingsButton.MoveEx(_End, _Start, _End, _Start, 1f);
            _Start = Achievements.transform.position;
            _End = _Start;
            _End.y = _End.y - 5;
            Achievements.MoveEx(_End, _Start, _End, _Start, 1f);
        }


        #region Guests

        /// <summary>
        /// Creates any missing holders, each one unit to the right of the last (with 1 holder and 3
        /// needed, new ones sit at +1 and +2 in x), fades every holder and cocktail out, and resets
        /// both indices. UpdateGlassHolders then fades the needed holders back in one by one. A
        /// guest that is not new gets no holders.
        /// </summary>
        private void ChangeGlassHolders(int _Count)
        {
            m_NeedToSwitch = _Count;
            while (m_GlassHolders.Count < _Count)
            {
                AlphaSwitch _Obj = Instantiate(GlassHolder) as AlphaSwitch;
                _Obj.transform.parent = GlassHolder.transform.parent;
                _Obj.transform.localPosition = new Vector3(m_StartGlassHoldersFrom.x + m_GlassHolders.Count, m_StartGlassHoldersFrom.y, m_StartGlassHoldersFrom.z);
                m_GlassHolders.Add(_Obj);
                _Obj.renderer.material.color *= new Color(1, 1, 1, 0);
            }
            m_CurrentSwitch = -1;
            foreach (AlphaSwitch holder in m_GlassHolders)
            {
                holder.Swich(false, 5);
            }
            foreach (BezierMove _Obj in m_Coctails)
            {
                _Obj.GetComponent<AlphaSwitch>().Swich(false, 5);
            }
            m_CurrentCoctail = -1;
            if (!Guest.NewCome)
                m_NeedToSwitch = 0;
        }

        /// <summary>
        /// Shows one more holder each time the guest is idle and the last holder shown has finished
        /// fading, until m_NeedToSwitch are visible; then it sets the count to 0 and stops.
        /// </summary>
        private void UpdateGlassHolders()
        {
            if (m_NeedToSwitch == 0 || Guest.Busy())
                return;
            if (m_GlassHolders[m_CurrentSwitch >= 0 ? m_CurrentSwitch : 0].Busy())
                return;
            if (m_CurrentSwitch < m_NeedToSwitch - 1)
            {
                m_CurrentSwitch++;
                m_GlassHolders[m_CurrentSwitch].Swich(true, 5);
            }
            else
                m_NeedToSwitch = 0;
        }

        /// <summary>
        /// Takes the next cocktail from the pool in the same order as the holders, cloning one when
        /// needed, and copies the request's mesh onto it. The child named "Special" shows the
        /// special mesh only when one is given. The target is raised 0.5 and brought forward 1.5,
        /// and the start is moved to the same depth before the 2-second flight.
        /// </summary>
        private void SendCoctail(Vector3 _From, Vector3 _To, Transform _Mat, Transform _SpecialMat)
        {
            m_CurrentCoctail++;
            BezierMove _Object;
            if(m_CurrentCoctail >= m_Coctails.Count)
            {
                _Object = Instantiate(GlassCoctail) as BezierMove;
                _Object.transform.parent = GlassCoctail.transform.parent;
                m_Coctails.Add(_Object);
            }
            else
            _Object = m_Coctails[m_CurrentCoctail];
            m_LastSendCoctail = _Object;
            _Object.GetComponent<MeshFilter>().sharedMesh = _Mat.GetComponent<MeshFilter>().sharedMesh;
            if (_SpecialMat == null)
            {
                _Object.transform.FindChild("Special").renderer.enabled = false;
            }
            else
            {

                Transform _Spec = _Object.transform.FindChild("Special");
                _Spec.renderer.enabled = true;
                _Spec.GetComponent<MeshFilter>().sharedMesh = _SpecialMat.GetComponent<MeshFilter>().sharedMesh;
            }
            _Object.GetComponent<AlphaSwitch>().InstantSwitch(true);
            _To.y += 0.5f;
            _To.z += 1.5f;
            _From.z = _To.z;
            _Object.Move(_From, _To, 2);
        }

        /// <summary>
        /// A null argument picks a random track, and the pick is redrawn until it differs from the
        /// one playing. Asking again for the menu track while it is already playing does nothing.
        /// The current solo fades out and the solo with the drawn index starts muted, then the new
        /// track starts and the crossfade state is set.
        /// </summary>
        public void ChangeMusic(AudioSource _Music)
        {
            int _num = UnityEngine.Random.Range(0, PipleMusic.Count);
            m_ChangeOn = _Music == null ? PipleMusic[_num] : _Music;

            if (  m_ChangeOn == MenuSound && m_CurrentMusic == m_ChangeOn)
            {
                return;
            }

            if (m_ChangeOn != MenuSound)
                while (m_CurrentMusic == m_ChangeOn)
                {
                    _num = UnityEngine.Random.Range(0, PipleMusic.Count);
                    m_ChangeOn = PipleMusic[_num];
                }

            m_Solo.GetComponent<SoundFade>().Swich(false, 1);
            m_Solo = PipleMusicSolo[_num];
            m_Solo.Play();
            m_Solo.GetComponent<SoundFade>().InstantSwitch(false);
            m_ChangeOn.Play();
            m_FadeSound = -1;
            
        }

        /// <summary>
        /// Starts a new random track when the current one is within 2 seconds of its end. During a
        /// crossfade, each frame moves deltaTime of volume from the old track to the new; when the
        /// old one reaches 0 it stops and the new one is raised to 0.6. A full crossfade from 0.6
        /// therefore takes about 0.6 seconds.
        /// </summary>
        public void UpdateMusic()
        {
            if (m_FadeSound == 0 && m_CurrentMusic.time >= m_CurrentMusic.clip.length - 2)
                ChangeMusic(null);
            float _Time = Time.deltaTime;
            if (m_FadeSound < 0)
            {
                if (m_CurrentMusic.volume > 0)
                {
                    m_CurrentMusic.volume = m_CurrentMusic.volume - _Time;
                    m_ChangeOn.volume = m_ChangeOn.volume + _Time;
                }
                else
                {
                    m_CurrentMusic.Stop();
                    m_CurrentMusic = m_ChangeOn;
                    m_FadeSound = 1;
                }
                return;
            }
            if (m_FadeSound > 0)
                if (m_CurrentMusic.volume < 0.6f)
                {
                    m_CurrentMusic.volume += _Time;
                }
                else
                {
                    m_CurrentMusic.volume = 0.6f;
                    m_FadeSound = 0;
                }
        }

        /// <summary>
        /// A fast change, used when a new day starts, does not count toward the serve-guests
        /// mission. It resets the per-guest event counts, fades the solo out, sets up holders and
        /// likes for the new guest, starts the guest bar at 0.25 and has every request recalculate
        /// its quality.
        /// </summary>
        private void ChangeGuest(bool _Fast)
        {
            m_PositivCount = 0;
            m_NegativeCount = 0;
            m_Solo.GetComponent<SoundFade>().Swich(false, 1);
            if (!_Fast)
                m_GuestsToServ--;
            Guest.NeedChange(_Fast);
            ChangeGlassHolders(Guest.CurrGuest.NeedCoctails);
            ChangeLikes();
            m_GuestCoctailsCount = Guest.CurrGuest.NeedCoctails;
            GuestTime.Size = 0.25f;
            foreach (Request r in Requests)
            {
                r.CalculateQuality();
            }
        }

        private void ChangeLikes()
        {
            for (int i = 0; i < 4; i++)
            {
                m_LikesFlags[i] = Guest.CurrGuest.Attitude[i];
            }
        }

        private void UpdateLikes()
        {
        }

        /// <summary>
        /// Records the cocktail statistics by the request's Plus value, then spends its colour
        /// amounts, adds its price to today's earnings and shows the first-day tutorials. The new
        /// cocktail flies to the holder with the next index, and the request is then replaced.
        /// </summary>
        private void CreateCoctail(Request _Request)
        {
            AchivControl.Statistic.CocktailsCollect++;
            if (AchivControl.Statistic.CocktailsCollect > 9000)
            {
                AchivControl.UnlockAchivement("Barman Of The Month");
            }
            if (_Request.Plus == 0)
                Dock.Conditions.CocktailsP0++;
            else if (_Request.Plus == 1)
                Dock.Conditions.CocktailsP1++;
            else if (_Request.Plus == 2)
                Dock.Conditions.CocktailsP2++;
            else if (_Request.Plus == 3)
                Dock.Conditions.CocktailsP3++;
            _Request.CreateCoctail.Play();
            m_Green -= _Request.Green;
            m_Red -= _Request.Red;
            m_Yellow -= _Request.Yellow;
            m_Pink -= _Request.Pink;
            m_DayScore += _Request.Money;
            if (m_Day == 1)
            {
                TutorialMenu.ShowTutorial("Tutorial4");
                TutorialMenu.ShowTutorial("Tutorial5");
                TutorialMenu.ShowTutorial("Tutorial1");
                TutorialMenu.ShowTutorial("Tutorial7");
            }
            // The bar gain shrinks with the number of cocktails needed: Plus 2 for a guest needing
            // 3 gives 2 / 8 * 0.75 = 0.1875.
            GuestTime.Size += _Request.Plus / (Guest.CurrGuest.NeedCoctails * 3f - 1f) * 0.75f;
            m_GuestCoctailsCount--;
            Transform _Special = null;
            if (_Request.SpecialID >= 0)
                _Special = _Request.SpecialImage;
            // The holder index m_CurrentCoctail + 1 is the one SendCoctail uses after its own
            // increment, so the cocktail lands on the matching holder.
            SendCoctail(_Request.RequestImage.position, m_GlassHolders[m_CurrentCoctail + 1].transform.position, _Request.RequestImage, _Special);
            UpdateScore();
            _Request.NeedChange();
        }
        #endregion

        private Elemental_Warlords.Battle.Battle m_Field;

        /// <summary>
        /// Must be called before Update runs, since nearly every frame step uses the field.
        /// </summary>
        public void SetField(Elemental_Warlords.Battle.Battle _Field)
        {
            m_Field = _Field;
        }
 
        /// <summary>
        /// Caps each counter at MaxCount, writes them out, shows today's earnings with a space
        /// after each character (120 becomes "1 2 0 "), and scales each flask by its fill: 15 of 30
        /// gives a height of 0.5. The division is in float because the counters are float.
        /// </summary>
        public void UpdateScore()
        {
            m_Red = Mathf.Min(m_Red, MaxCount);
            m_Green = Mathf.Min(m_Green, MaxCount);
            m_Yellow = Mathf.Min(m_Yellow, MaxCount);
            m_Pink = Mathf.Min(m_Pink, MaxCount);

            Red.text = m_Red.ToString();
            Green.text = m_Green.ToString();
            Yellow.text = m_Yellow.ToString();
            Pink.text = m_Pink.ToString();

            string _Sc = m_DayScore.ToString();
            Score.text = string.Empty;
            for (int i = 0; i < _Sc.Length; i++)
            {
                Score.text += _Sc[i] + " ";
            }

            Redflask.transform.localScale = new Vector3(1, m_Red / MaxCount, 1);
            Greenflask.transform.localScale = new Vector3(1, m_Green / MaxCount, 1);
            Yellowflask.transform.localScale = new Vector3(1, m_Yellow / MaxCount, 1);
            Pinkflask.transform.localScale = new Vector3(1, m_Pink / MaxCount, 1);
        }
        /// <summary>
        /// Colour counters are float, but every change to them shown here adds or subtracts whole
        /// numbers. m_Score is the balance carried between days, starting at 400.
        /// </summary>
        private float m_Red;
        private float m_Green;
        private float m_Yellow;
        private float m_Pink;
        private int m_Score = 400;

        /// <summary>
        /// m_Step is the step-bar share of the last move, refunded by a match of four;
        /// m_PrivMovedGem and m_Steps track the last moved gem name and the total moves, for the
        /// series mission and the tutorials.
        /// </summary>
        private float m_Step;
        private string m_PrivMovedGem = string.Empty;
        private int m_Steps;
        private int m_IceBucketState;

        /// <summary>
        /// Called once per player move with the moved gem. Besides tutorials by move count, it
        /// tracks one-colour runs, counts down fog, grows the combo and spends 1/StepsCount of the
        /// step bar (0.01 at 100 steps), remembering that share in m_Step.
        /// </summary>
        public void Action(Gem _Gem)
        {
            if (m_Steps >= 5)
                TutorialMenu.ShowTutorial("Tutorial17");
            if (m_Steps >= 10)
                TutorialMenu.ShowTutorial("Tutorial12");
            if (m_Steps >= 15)
                TutorialMenu.ShowTutorial("Tutorial8");
            m_Steps++;
            if (m_Day == 1)
            {
                if (m_Steps >= 3)
                    TutorialMenu.ShowTutorial("Tutorial9");
                if (m_Steps >= 20)
                    TutorialMenu.ShowTutorial("Tutorial2");
            }
            // A new gem name starts a run that already counts this move; the same name continues
            // it. With a run length of 5, five moves of one gem take m_ActualSeries from 4 down to
            // 0, and m_SeriesCount then drops to 0, completing the series mission.
            if (m_PrivMovedGem != _Gem.GemName)
            {
                m_ActualSeries = m_SeriesCount - 1;
                m_PrivMovedGem = _Gem.GemName;

            }
            else
                m_ActualSeries--;
            if (m_ActualSeries <= 0)
                m_SeriesCount = 0;
            if (m_FogLife > 0)
            {
                m_FogLife--;

            }
            IncCombo();
            Dock.Conditions.StepsCount++;
            GameTime.Size -= 1.0f / StepsCount;
            m_Step = 1.0f / StepsCount;

        }

        List<UpgradeItem> Upgrades = new List<UpgradeItem>();

        /// <summary>
        /// Called for each matched gem standing on a locked cover. The bucket state runs from 0 to
        /// 5, with one texture per state, so IceBucketStates needs at least six entries; the bucket
        /// can be used from state 3 on.
        /// </summary>
        private void IceBucketInc()
        {
            TutorialMenu.ShowTutorial("Tutorial6");
            AchivControl.Statistic.IceCollected++;
            if (AchivControl.Statistic.IceCollected > 1000)
            {
                AchivControl.UnlockAchivement("Ice Breaker");
            }
            if (m_IceBucketState < 5)
            {
                m_IceBucketState++;
                CoctailIncPB.renderer.material.mainTexture = IceBucketStates[m_IceBucketState];
                CoctailIncPB.Enable = m_IceBucketState >= 3;
            }
        }

        private bool CanUseBucket()
        {
            return m_IceBucketState >= 3;
        }

        /// <summary>
        /// Using the bucket costs three states (5 becomes 2); the button and selection are then
        /// enabled only if at least three are left.
        /// </summary>
        private void UseBucket()
        {
            if (m_IceBucketState >= 3)
            {
                m_IceBucketState -= 3;
            }
            Dock.Conditions.BucketUsed++;
            CoctailIncPB.Enable = m_IceBucketState >= 3;
            CoctailIncPB.renderer.material.mainTexture = IceBucketStates[m_IceBucketState];
            CoctailIncSelect.Swich(CoctailIncPB.Enable, 2);
        }

        /// <summary>
        /// A cocktail can be made when every colour counter covers the request, the request waits
        /// for no special gem, the guest still needs cocktails and is not busy. On day 1, the first
        /// time this is possible shows two tutorials.
        /// </summary>
        private bool CanCreate(Special.Request _Request)
        {
            bool _can = _Request.Green <= m_Green && _Request.Red <= m_Red && _Request.Yellow <= m_Yellow && _Request.Pink <= m_Pink
                && _Request.NeedSpecial == null && m_GuestCoctailsCount != 0 && !Guest.Busy();
            if (m_Day == 1)
            {
                if (_can)
                {
                    TutorialMenu.ShowTutorial("Tutorial10");
                    TutorialMenu.ShowTutorial("Tutorial3");
                }
            }
            return _can;
        }

        /// <summary>
        /// Deleting the save hides Resume in PlayButtonClick, and clearing m_Loaded lets Load run
        /// again.
        /// </summary>
        public void GameOver()
        {
            m_Loaded = false;
            PlayerPrefs.DeleteKey("GameData");
            GameOverScreen.gameObject.SetActive(true);
            GameOverScreen.Swich(true, 1);
        }
        

        /// <summary>
        /// Restores starting values for the whole run: the dock and tutorials, the event pool, the
        /// day, a balance of 400, three charges of each bonus, the upgrade factors, the inspector
        /// step and cap values, and the requests and upgrades. UpdateDaylis, Restart and NextDay
        /// then start day 1 with a fresh field.
        /// </summary>
        public void NewGame()
        {
            Dock.NewGame();
            TutorialMenu.ResetTutorials();
            GameOverScreen.InstantSwitch(false);
            GameOverScreen.gameObject.SetActive(false);
            m_EventRandom.Clear();
            m_MaxEvents = 0;
            m_FogLife = 0;

            m_Day = 0;
            m_Score = 400;
            m_EventVal = 0;
            Bomb.CastCount = 3;
            Hummer.CastCount = 3;
            Lightning.CastCount = 3;
                Guest.ActivLvl = 0;
            m_Harvest = 1;
            m_Fun = 0;
            m_DaylySteps = 0;
            m_Relationship = 1;
            m_DrincPower = 1;
            m_AddPriceCoeff = 0;
            m_Charisma = 1;
            m_CoctailEff = 1;

            m_Field.BlockCount = 0;
            MaxEvents = 1;
            StepsCount = m_OrigStepsCount;
            MaxCount = m_OrigMaxCount;
            foreach (Request r in Requests)
            {
                r.MaxUp = 4;
                r.m_MaxCount = 1;
                r.m_EnableSpecial = false;
                r.NeedChange();
            }
            foreach (UpgradeItem u in Upgrades)
            {
                u.Reset();
            }
            m_TotalForDay = 0;
            UpdateDaylis();
            Restart();
            NextDay();
            
        }

        GameData m_Data;
        public bool m_Loaded = false;


        /// <summary>
        /// Only the day, balance, event, event value, mission, bonus charges and upgrade states are
        /// saved, not the colour counters or the field; a load therefore starts the saved day from
        /// its beginning.
        /// </summary>
        private void FillData()
        {
            m_Data = new GameData();
            m_Data.Day = m_Day;
            m_Data.Money = m_Score;

            m_Data.EventCost = m_EventVal;
            m_Data.Event = m_Event;
            m_Data.Condition = (int)m_Condition;
            m_Data.BombsCount = Bomb.CastCount;
            m_Data.HummerCount = Hummer.CastCount;
            m_Data.LightningCount = Lightning.CastCount;
            m_Data.Upgrades = new List<UpgradeSave>();
            foreach (UpgradeItem _It in Upgrades)
            {
                m_Data.Upgrades.Add(new UpgradeSave(_It));
            }
        }

        /// <summary>
        /// Starts from NewGame, then restores money and charges and replays ChangeDifficult for
        /// each day: with a saved day of 5, the loop runs days 1 to 4, the field is reset, and day
        /// 5 runs last, so cumulative difficulty is rebuilt. Guest level, upgrades, event and
        /// mission follow.
        /// </summary>
        private void ApplyData()
        {
            NewGame();
            m_Score = m_Data.Money;
            Bomb.CastCount = m_Data.BombsCount;
            Hummer.CastCount = m_Data.HummerCount;
            Lightning.CastCount = m_Data.LightningCount;
            Restart();
            m_Day = 0;
            m_Day = 0;
            while (m_Day < m_Data.Day - 1)
            {
                m_Day++;
                ChangeDifficult();
            }
            m_Field.ResetField(false, false);
            m_Day++;
            ChangeDifficult();
            m_DayStart = false;
            Guest.ActivLvl = 0;
            Guest.ActivLvl = 4 + m_Day;
            ChangeGuest(false);
            for (int i = 0; i < m_Data.Upgrades.Count; i++)
            {
                // Saved upgrades are applied by position, so Upgrades must be in the same order as
                // when the game was saved.
                Upgrades[i].Load(m_Data.Upgrades[i]);
            }

            UpdateDaylis();
            m_FirstEvent = false;
            UpdateEvent(m_Data.Event);
            SetEventConditions((EventConditions)m_Data.Condition);
            DayLable.text = Localisation.Local("Day:") + m_Day.ToString();
            TotalLable.text = Localisation.Local("Balance:") + m_Score.ToString("+ #;- #;0;") + "$";
            // UpdateEvent has randomised the value again, so the saved value is restored
            // afterwards and the label is rewritten.
            m_EventVal = m_Data.EventCost;
            EventCost.text = m_EventVal.ToString("+ #;- #;0;") + "$";
            // The mission pool exists here because SetEventConditions above creates it on first
            // use.
            m_ConditionsRandom.SetupRandom();
            m_EventRandom.SetupRandom();
        }

        /// <summary>
        /// Saves the dock and statistics, then writes the game state as one XML string under the
        /// key "GameData".
        /// </summary>
        public void Save()
        {
            Dock.Save();
            AchivControl.SaveStatistic();
            FillData();
            XmlSerializer _Serial = new XmlSerializer(typeof(GameData));
            using (StringWriter _Writer = new StringWriter())
            {
                _Serial.Serialize(_Writer, m_Data);
                PlayerPrefs.SetString("GameData", _Writer.ToString());
            }
        }

        /// <summary>
        /// Runs once until GameOver clears m_Loaded. With no XmlResolver set, the reader does not
        /// fetch external resources while parsing the stored string. Without a save, it starts a
        /// new game instead.
        /// </summary>
        public void Load()
        {
            if (m_Loaded)
                return;
            m_Loaded = true;

            if (PlayerPrefs.HasKey("GameData"))
            {
                XmlSerializer _Serial = new XmlSerializer(typeof(GameData));
                StringReader _Read = new StringReader(PlayerPrefs.GetString("GameData"));
                XmlReaderSettings _Settings = new XmlReaderSettings();
                _Settings.XmlResolver = null;
                m_Data = _Serial.Deserialize(XmlReader.Create(_Read, _Settings)) as GameData;
                ApplyData();
                TutorialMenu.Load();
                Dock.Load();
            }
            else
            {
                NewGame();
            }
        }

        public bool CanLoad()
        {
            return PlayerPrefs.HasKey("GameData");
        }

        /// <summary>
        /// m_Magick is the selected magic item waiting for a target, and m_CoctailInc means the ice
        /// bucket is armed for the next request clicked.
        /// </summary>
        private Special.Magick m_Magick;
        private bool m_CoctailInc;

        /// <summary>
        /// Escape quits only from the main menu. Each frame a mouse button is held, a ray from the
        /// cursor finds the object under it. In game, a request or magic item may take the click;
        /// then, on a fresh press, the object's tag picks a menu action, and only known tags play
        /// the click sound.
        /// </summary>
        public void UpdateClick()
        {

            if (Input.GetKey(KeyCode.Escape) && Game.State == GameState.GS_IN_MAIN_MENU)
            {
                Application.Quit();
            }

            // Held buttons still cast the ray, but every action below needs a press in this frame.
            if (!Input.GetMouseButton(0) && !Input.GetMouseButton(1)) return;
            RaycastHit _Info = new RaycastHit();
            Ray _Ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            if (!Physics.Raycast(_Ray, out _Info)) return;
            if (_Info.transform == null) return;
            if (Game.State == GameState.GS_IN_GAME)
            {
                Special.Request _Request = _Info.transform.GetComponent<Special.Request>();
                if (_Request != null && !_Request.Changing())
                {
                    if (Input.GetMouseButtonDown(0))
                    {
                        // Magic on a request spends a charge and swaps the request. Its special
                        // gem is withdrawn from the field before the swap, and the new request's
                        // special gem is asked for after it.
                        if (m_Magick != null)
                        {
                            m_Magick.Decrease();
                            m_Magick.Used(this);
                            m_Magick.Deselect();
                            m_Magick = null;
                            if (_Request.SpecialID >= 0)
                            {
                                m_Field.RemoveNeed(_Request.NeedSpecial);
                            }
                            _Request.NeedChangeOpposite();
                            if (_Request.SpecialID >= 0)
                            {
                                m_Field.NeedCreate(_Request.NeedSpecial);
                                TutorialMenu.ShowTutorial("Tutorial14");
                            }
                        }
                        else if (m_CoctailInc)
                        {
                            _Request.IncrCoctail(1.5f);
                            _Request.IncPlus();
                            m_CoctailInc = false;
                            UseBucket();
                        }
                        else if (CanCreate(_Request))
                        {
                            CreateCoctail(_Request);
                            if (_Request.SpecialID >= 0)
                            {
                                m_Field.NeedCreate(_Request.NeedSpecial);
                                TutorialMenu.ShowTutorial("Tutorial14");
                            }
                        }
                    }
                }
                // Clicking the selected magic item again deselects it; another item with charges
                // left becomes selected; an item with no charges clears the selection.
                if (Input.GetMouseButtonDown(0))
                {
                    Special.Magick _Magick = _Info.transform.GetComponent<Special.Magick>();
                    if (_Magick != null)
                    {
                        if (m_Magick != null || m_Magick == _Magick)
                        {
                            m_Magick.Deselect();
                        }
                        if (m_Magick != _Magick && _Magick.GetCount() > 0)
                        {
                            m_Magick = _Magick;
                            m_Magick.Select();
                        }
                        else
                            m_Magick = null;
                    }
                }
            }
            if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
            {
                bool ClickSound = true;
                switch (_Info.transform.tag)
                {
                    // The bucket button disarms when armed; otherwise it arms only if the bucket
                    // can be used.
                    case "CoctailInc":
                        if (m_CoctailInc)
                            m_CoctailInc = false;
                        else
                            m_CoctailInc = CanUseBucket();
                        CoctailIncSelect.Swich(m_CoctailInc, 2);
                        break;
                    case "Next":
                        NextSlide();
                        break;
                    case "Close":
                        Application.Quit();
                        break;
                    case "ResumeMainMenu":
                        {
                            Load();
                            PlayButtonClick();
                            MoveCameraTo(LobbyCamera);
                            Game.State = GameState.GS_IN_LOBBY;
                            break;
                        }
                    case "Dock":
                        NewMission.Swich(false, 2);
                        MoveCameraTo(DockCamera);
                        break;
                    case "Achievements":
                        MoveCameraTo(AchivementCamera);
                        Game.State = GameState.GS_IN_ACHIVE;
                        break;
                    case "BackToLobby":
                        MoveCameraTo(LobbyCamera);
                        Game.State = GameState.GS_IN_LOBBY;
                        break;
                    case "SkipDay":
                        SkipDay();
                        break;
                    case "Skip":
                        StopComics();
                        break;
                    // Starting a new game also sets m_Loaded, so a later Resume does not load over
                    // it.
                    case "NewGame":
                        NewGame();
                        PlayComics();
                        m_Loaded = true;
                        break;
                    case "PlayNowButton":
                        PlayButtonClick();
                        break;
                    // The first entry into the game each day checks covers and saves, and blocks
                    // dock saving until the day ends; later entries only refresh the requests and
                    // menus.
                    case "Play":
                        if (!m_DayStart)
                        {
                            BigIce.InstantSwitch(false);
                            m_DayStart = true;
                            Dock.CanSave = false;
                            m_Field.CheckCovers();
                            Save();
                        }
                        foreach (Request _R in Requests)
                        {
                            _R.CalculateQuality();
                        }
                        ResetBucket();
                        ChangeLikes();
                        RestartMenu();
                        ResetEvents();
                        MoveCameraTo(GameCamera);
                        Game.State = GameState.GS_IN_GAME;
                        break;
                    case "BackToMainMenu":
                        MoveCameraTo(MainMenuCamera);
                        Game.State = GameState.GS_IN_MAIN_MENU;
                        break;
                    case "GameOver":
                        MoveCameraTo(MainMenuCamera);
                        Game.State = GameState.GS_IN_MAIN_MENU;
                        break;
                    case "Settings":
                        Settings();
                        break;
                    case "Music":
                        AudioControl.EnableMusic = !AudioControl.EnableMusic;
                        break;
                    case "Sound":
                        AudioControl.EnableSounds = !AudioControl.EnableSounds;
                        break;

                    case "Lobby":
                        MoveCameraTo(LobbyCamera);
                        Game.State = GameState.GS_IN_LOBBY;
                        break;
                    case "Menu":
                        MoveCameraTo(LobbyCamera);
                        Game.State = GameState.GS_IN_LOBBY;
                        break;

                    // Banks the shown result through NextDay and returns to the lobby; a negative
                    // balance ends the run instead of saving.
                    case "Continue":
                        Guest.NewCome = true;

                        UpdateDaylis();
                        Restart();
                        NextDay();
                        m_FogLife = 0;

                        if (m_Score < 0)
                        {
                            GameOver();
                        }
                        else
                            Save();
                        MoveCameraTo(LobbyCamera);
                        Game.State = GameState.GS_IN_LOBBY;
                        break;
                    default:
                        ClickSound = false;
                        break;
                }
                if (ClickSound)
                    MenuClick.Play();
            }
        }

        private void ResetBucket()
        {
        }

        /// <summary>
        /// Zeroing the total first means skipping a day adds nothing to the balance and charges no
        /// rent.
        /// </summary>
        private void SkipDay()
        {
            m_TotalForDay = 0;
            NextDay();
        }

        /// <summary>
        /// Toggles between the single Play button and the Resume and New Game pair. With Play at y
        /// -3, opening moves Play up to 2, Resume from -3 to -1.5 and New Game from -1.5 to -3.5,
        /// and fades and colliders follow; closing reverses it. Resume is active only when a save
        /// exists.
        /// </summary>
        private void PlayButtonClick()
        {
            float _Speed = 3.5f;
            Vector3 _PlayPos = new Vector3(-37, -3, 7);
            Vector3 _StartPos = _PlayPos;
            _StartPos.y = _StartPos.y + 5;
            Vector3 _nextPos = _StartPos;
            _nextPos.y = _nextPos.y - 3.5f;
            Vector3 _End = _nextPos;
            _End.y = _End.y - 2;
            if (m_OnOffPlay)
            {
                PlayButton.MoveEx(_PlayPos, _StartPos, _PlayPos, _StartPos, _Speed);
                ResumeButton.MoveEx(_PlayPos, _nextPos, _PlayPos, _nextPos, _Speed);
                NewGameButton.MoveEx(_nextPos, _End, _nextPos, _End, _Speed);

                PlayButton.GetComponent<BoxCollider>().enabled = false;
                ResumeButton.GetComponent<BoxCollider>().enabled = true;
                NewGameButton.GetComponent<BoxCollider>().enabled = true;

                PlayButton.GetComponent<AlphaSwitch>().Swich(false, _Speed);
                ResumeButton.GetComponent<AlphaSwitch>().Swich(true, _Speed);
                NewGameButton.GetComponent<AlphaSwitch>().Swich(true, _Speed);
            }
            else
            {
                PlayButton.MoveEx(_StartPos, _PlayPos, _StartPos, _PlayPos, _Speed);
                ResumeButton.MoveEx(_nextPos, _PlayPos, _nextPos, _PlayPos, _Speed);
                NewGameButton.MoveEx(_End, _nextPos, _End, _nextPos, _Speed);

                PlayButton.GetComponent<BoxCollider>().enabled = true;
                ResumeButton.GetComponent<BoxCollider>().enabled = false;
                NewGameButton.GetComponent<BoxCollider>().enabled = false;

                PlayButton.GetComponent<AlphaSwitch>().Swich(true, _Speed);
                ResumeButton.GetComponent<AlphaSwitch>().Swich(false, _Speed);
                NewGameButton.GetComponent<AlphaSwitch>().Swich(false, _Speed);
            }
            ResumeButton.gameObject.SetActive(CanLoad());
            m_OnOffPlay = !m_OnOffPlay;
        }

        /// <summary>
        /// Toggles the music and sound buttons: opening fades them in and moves them to 3 and 1.5
        /// units above the settings button, 2 units nearer; closing fades them out and moves both
        /// back onto that spot.
        /// </summary>
        private void Settings()
        {
            

            Vector3 _Normal = SettingsButton.transform.position;
            _Normal.z -= 2;
            Vector3 _SettingsOn = _Normal;
            Vector3 _SettingsOn2 = _Normal;
            _SettingsOn.y = _SettingsOn.y + 1.5f;
            _SettingsOn2.y = _SettingsOn2.y + 3f;

            Vector3 _NowMusic = MusicSettings.transform.position;
            Vector3 _NowSound = SoundSettings.transform.position;

            MusicSettings.GetComponent<AlphaSwitch>().Swich(m_SettingsState, 3);
            SoundSettings.GetComponent<AlphaSwitch>().Swich(m_SettingsState, 3);
            if (m_SettingsState)
            {
                MusicSettings.MoveEx(_NowMusic, _SettingsOn2, _NowMusic, _SettingsOn2, 3);
                SoundSettings.MoveEx(_NowSound, _SettingsOn, _NowSound, _SettingsOn, 3);
                
                m_SettingsState = !m_SettingsState;
            }
            else
            {
                MusicSettings.MoveEx(_NowMusic, _Normal, _NowMusic, _Normal, 3);
                SoundSettings.MoveEx(_NowSound, _Normal, _NowSound, _Normal, 3);

                m_SettingsState = !m_SettingsState;
            }
        }
      

        public TextMesh Tip;
        public TextMesh TipOnDeck;

        public AboutAchievement AchivControl;
        public FlowObject FlowText;
        public FlowObject FlowComboText;
        public Color ComboColor;
        public FlowObject TurnsLeftText;
        public Color TurnsColor;
        public BezierMove FlowObj;

        /// <summary>
        /// Prices of 0 or less show as "0$"; 70 shows as "+ 70$". UpdateTip then animates the text.
        /// </summary>
        public void ShowTip(int _Price)
        {
            Tip.text = (_Price <= 0 ? "0" : _Price.ToString("+ #")) +"$";
            m_ShowTip = true;
            m_TipProgress = 0;
        }

        private bool m_ShowTip;
        private float m_TipProgress;

        /// <summary>
        /// Alpha follows sin(4t), so the tip fades in and out and is hidden once the sine turns
        /// negative, about 0.785 seconds in, while it rises t units above the deck label.
        /// </summary>
        private void UpdateTip()
        {
            if (!m_ShowTip)
                return;
            m_TipProgress += Time.deltaTime;
            float _Progr = Mathf.Sin(m_TipProgress * 4);
            Vector3 _Pos = TipOnDeck.transform.position;
            _Pos.y = _Pos.y + m_TipProgress;
            var _Color = Tip.renderer.material.color;
            _Color.a = _Progr;
            Tip.renderer.material.color = _Color;
            Tip.transform.position = _Pos;
            if (_Progr < 0)
                m_ShowTip = false;
            
        }

       
        /// <summary>
        /// Each frame, tells every request whether it can be made right now.
        /// </summary>
        public void UpdateRequests()
        {
            foreach (Request _R in Requests)
            {
                _R.CanCollect(CanCreate(_R));
            }
        }

        #region CameraHandling

        /// <summary>
        /// Each frame, moves the camera by the whole offset times 3.5 times deltaTime, so the trip
        /// takes about 0.29 seconds. An axis has arrived when the destination flips to the other
        /// side of the camera; it then snaps to the exact value. An axis already at the destination
        /// snaps on the first frame, because the start side used &gt; and this test uses &gt;=.
        /// </summary>
        private void UpdateCamera()
        {
            if (!m_NeedUpdateCamera)
                return;
            Vector3 _Pos = MainCamera.transform.localPosition;
            _Pos.x = _Pos.x + m_StepPosition.x * Time.deltaTime * 3.5f;
            _Pos.y = _Pos.y + m_StepPosition.y * Time.deltaTime * 3.5f;
            int _SideX = m_CameraDest.transform.localPosition.x >= _Pos.x ? 1 : -1;
            int _SideY = m_CameraDest.transform.localPosition.y >= _Pos.y ? 1 : -1;
            bool _ArrivedX = false, _ArrivedY = false;
            if (_SideX != m_CameraSideX)
            {
                _Pos.x = m_CameraDest.transform.localPosition.x;
                _ArrivedX = true;
            }
            if (_SideY != m_CameraSideY)
            {
                _Pos.y = m_CameraDest.transform.localPosition.y;
                _ArrivedY = true;
            }
            m_NeedUpdateCamera = !_ArrivedX || !_ArrivedY;
            MainCamera.transform.localPosition = _Pos;
        }

        /// <summary>
        /// Records the full offset and the side of the destination on each axis, which UpdateCamera
        /// uses to detect when it has passed the target.
        /// </summary>
        private void MoveCameraTo(Camera _Dest)
        {
            m_StepPosition = _Dest.transform.localPosition - MainCamera.transform.localPosition;
            m_CameraDest = _Dest;
            m_CameraSideX = _Dest.transform.localPosition.x > MainCamera.transform.localPosition.x ? 1 : -1;
            m_CameraSideY = _Dest.transform.localPosition.y > MainCamera.transform.localPosition.y ? 1 : -1;
            m_NeedUpdateCamera = true;
        }
        #endregion
        private bool m_NeedUpdateCamera = false;
        private Camera m_CameraDest = null;
        private Vector3 m_StepPosition;
        private int m_CameraSideX;
        private int m_CameraSideY;

        /// <summary>
        /// Day state: m_EventVal is the event's money, m_Event its id (0 means no event), m_Day the
        /// day number, and m_DayStart is set once Play has saved for the day.
        /// </summary>
        private int m_EventVal;
        private int m_Event = 0;
        private int m_Day;
        private int m_MaxEvents;

        private bool m_DayStart;

        /// <summary>
        /// m_PriceCoeff is today's price factor and m_AddPriceCoeff its permanent part; m_DayScore
        /// is today's earnings; the other factors are set by upgrades and reset by NewGame.
        /// </summary>
        private float m_PriceCoeff = 1;
        private int m_DayScore;
        private int m_Combo;
        private float m_Harvest = 1;
        private float m_Fun;
        private int m_DaylySteps;
        private float m_Relationship = 1;
        private float m_DrincPower = 1;
        private float m_AddPriceCoeff;
        private float m_Charisma = 1;
        private float m_CoctailEff = 1;
        private Vector3 m_PrivPos;
        private List<FlowObject> m_FlowTexts = new List<FlowObject>();
        private List<FlowObject> m_FlowObjects = new List<FlowObject>();
        private List<BezierMove> m_SpecialBezie = new List<BezierMove>();

        public Camera MainMenuCamera;
        public Camera LobbyCamera;
        public Camera GameCamera;
        public Camera MainCamera;
        public Camera DockCamera;
        public Camera AchivementCamera;

        /// <summary>
        /// One texture per ice bucket state, indexed by m_IceBucketState from 0 to 5.
        /// </summary>
        public List<Texture2D> IceBucketStates;


        /// <summary>
        /// Drives a frame. In game it throws events from the guest bar, pays tips, sends guests
        /// away, warns about turns and ends the day; the update helpers at the end then run every
        /// frame in any state.
        /// </summary>
        public void Update()
        {

            if (m_Day == 1 && Game.State == GameState.GS_IN_GAME && !m_NeedUpdateCamera)
            {
                TutorialMenu.ShowTutorial("Tutorial11");
            }

            // With music steady, the track plays at 0.6 in game and at 0.3 elsewhere; the solo
            // follows only while its fade is idle and the guest bar is above 0.75.
            if (m_FadeSound == 0)
            {
                if (Game.State != GameState.GS_IN_GAME)
                {
                    m_CurrentMusic.volume = 0.3f;
                    if (!m_Solo.GetComponent<SoundFade>().Busy() && GuestTime.Size > 0.75f)
                        m_Solo.volume = 0.3f;
                }
                else
                {
                    m_CurrentMusic.volume = 0.6f;
                    if (!m_Solo.GetComponent<SoundFade>().Busy() && GuestTime.Size > 0.75f)
                        m_Solo.volume = 0.6f;
                }
            }

            // The dock state begins only once the camera has arrived at the dock.
            if (!m_NeedUpdateCamera && m_CameraDest == DockCamera)
            {
                Game.State = GameState.GS_IN_DOCK;
            }


            if (Game.State == GameState.GS_IN_GAME)
            {
                Dock.Conditions.TimePass += Time.deltaTime;
            }
            // Moves are blocked while the step bar is empty.
            m_Field.DisableAction(GameTime.Size <= 0);
            // A refilled step bar while the guest is marked gone, as after a new day, brings in a
            // new guest.
            if (GameTime.Size > 0 && !Guest.NewCome)
            {
                Guest.NewCome = true;
                ChangeGuest(false);
            }
            if (Game.State == GameState.GS_IN_LOBBY && !m_NeedUpdateCamera && Dock.ShowRepair && m_Day > 0)
            {
                NewMission.Swich(true, 2f);
            }

            
            if (Game.State == GameState.GS_IN_GAME)
            {
                // The else-if chain throws at most one event per frame: a bar at 0.9 with no good
                // events yet throws the first this frame through the 0.65 branch and the second on
                // the next frame. The bad event needs the bar at 0.17 or below.
                if (GuestTime.Size >= 0.65f && m_PositivCount < 1)
                {
                    m_PositivCount++;
                    ThrowGoodEvent(Guest.CurrGuest.GoodEvent, Guest.CurrGuest.GoodGem, Guest.CurrGuest.GoodVal);
                }
                else if (GuestTime.Size >= 0.85f && m_PositivCount < 2)
                {
                    m_PositivCount++;
                    ThrowGoodEvent(Guest.CurrGuest.GoodEvent, Guest.CurrGuest.GoodGem, Guest.CurrGuest.GoodVal);
                }
                else if (GuestTime.Size <= 0.17f && m_NegativeCount < 1)
                {
                    // The bad event is skipped once moves have run out and no cocktail can still
                    // be made.
                    if (GameTime.Size > 0 || CanCreateCoctails())
                    {
                        m_NegativeCount++;
                        ThrowBadEvent(Guest.CurrGuest.BadEvent, Guest.CurrGuest.BadGem, Guest.CurrGuest.BadVal);
                    }
                }

                // Tips grow with the bar above 0.25: a base tip of 100 at 0.75 with charisma 1
                // gives 100 * 0.5 * 1.4 = 70.
                int _Price  = (int)(Guest.GetTip() * Mathf.Max(0, GuestTime.Size - 0.25f) * 1.4f * m_Charisma);
                TipOnDeck.text =_Price.ToString() + "$";
                m_Solo.GetComponent<SoundFade>().Swich(GuestTime.Size > 0.75f, 1f);
                if (m_GuestCoctailsCount == 0 || GuestTime.Size <= 0f)
                {
                    // The guest leaves only after the last cocktail has landed, then pays the tip.
                    if (m_LastSendCoctail == null || !m_LastSendCoctail.Busy())
                    {
                        m_DayScore += _Price;
                        ShowTip(_Price);
                        // Bar bands: 0.875 and up earns 5 moves; 0.25 and below counts as angry
                        // and may throw the one bad event; 0.67 and up earns 2 moves; 0.25 to 0.67
                        // only counts a neutral guest.
                        if (GuestTime.Size >= 0.875)
                        {
                            GuestChangePositiv.Play();
                            GameTime.Size += 5f / StepsCount;
                            Dock.Conditions.GuestsPink++;
                        }
                        else if (GuestTime.Size <= 0.25)
                        {
                            Dock.Conditions.GuestsRed++;
                            GuestChangeNeg.Play();
                            if (m_NegativeCount < 1 && GameTime.Size > 0)
                            {
                                m_NegativeCount++;
                                ThrowBadEvent(Guest.CurrGuest.BadEvent, Guest.CurrGuest.BadGem, Guest.CurrGuest.BadVal);
                            }
                        }
                        else if (GuestTime.Size >= 0.67f)
                        {
                            GameTime.Size += 2f / StepsCount;
                            Dock.Conditions.GuestsGreen++;
                        }
                        else if (GuestTime.Size >= 0.25f)
                        {
                            Dock.Conditions.GuestsYelow++;
                        }
                        if (GuestTime.Size <= 0)
                        {
                            AchivControl.Statistic.SoSlow = true;
                            AchivControl.UnlockAchivement("So Slow");
                        }

                        if (m_GuestCoctailsCount == 0)
                        {
                            AchivControl.Statistic.GuestsServd++;
                            if (AchivControl.Statistic.GuestsServd > 500)
                            {
                                AchivControl.UnlockAchivement("Slogger");
                            }
                        }
                        GuestChange.Play();
                        UpdateScore();

                        ChangeGuest(false);
                    }
                }
                // The day ends once moves are gone and the field is idle, and no request can be
                // made, is changing, or has a cocktail still flying; until then the check runs
                // again each frame.
                if (GameTime.Size <= 0 && !m_Field.InMove()  && m_Field.DestroyListEmpty())
                {

                    Guest.NewCome = false;
                    bool _Busy = false;
                    foreach (Request _R in Requests)
                    {
                        if (CanCreate(_R) || _R.Changing() || (m_LastSendCoctail != null && m_LastSendCoctail.Busy()))
                            _Busy = true;
                    }
                    if (!_Busy)
                    {
                        ShowResult();
                        m_Field.ResetField(true, false);
                    }
                }
                TurnsLeft();
            }
            UpdateComics();
            UpdateLikes();
            UpdateRequests();
            UpdateClick();
            UpdateCamera();
            UpdateResultGui();
            UpdateMenu();
            UpdateMusic();
            UpdateTip();
            UpdateGlassHolders();
            UpdateBezieObjects();
            UpdatePeopleEvents();
            UpdateConditions();
            UpdateEvents();
        }

        /// <summary>
        /// True when at least one request can be made right now.
        /// </summary>
        private bool CanCreateCoctails()
        {
            foreach (Request _R in Requests)
            {
                if (CanCreate(_R))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Flying objects are visible only while they move, so idle pooled copies stay hidden.
        /// </summary>
        private void UpdateBezieObjects()
        {
            foreach (BezierMove _Move in m_SpecialBezie)
            {
                if (_Move.Busy())
                {
                    _Move.renderer.enabled = true;
                }
                else
                {
                    _Move.renderer.enabled = false;
                }
            }
            if (FlowObj.Busy())
            {
                FlowObj.renderer.enabled = true;
            }
            else
            {
                FlowObj.renderer.enabled = false;
            }
        }

        /// <summary>
        /// Last warning shown; CollectGems sets it negative so a warning can show again after moves
        /// are given back.
        /// </summary>
        private int m_TernsLeft;

        /// <summary>
        /// Remaining moves are truncated from the bar, and warnings show at 4, 2 and 0, each once,
        /// unless m_TernsLeft has changed since: with StepsCount 100, a bar of 0.045 gives 4.
        /// </summary>
        private void TurnsLeft()
        {
            if (TurnsLeftText.Busy())
                return;
            int _Left = (int)(GameTime.Size * StepsCount);
            switch (_Left)
            {
                case 4:
                    if (m_TernsLeft != 5)
                    {
                        m_TernsLeft = 5;
                        TurnsLeftText.GetComponent<EasyFontTextMesh>().Text = Localisation.Local("5 TURNS LEFT");
                        TurnsLeftText.FlowTo(transform.localPosition, TurnsColor);
                        TurnsLeftSound.Play();
                    }
                    break;
                case 2:
                    if (m_TernsLeft != 3)
                    {
                        m_TernsLeft = 3;
                        TurnsLeftText.GetComponent<EasyFontTextMesh>().Text = Localisation.Local("3 TURNS LEFT");
                        TurnsLeftText.FlowTo(transform.localPosition, TurnsColor);
                        TurnsLeftSound.Play();
                    }
                    break;
                case 0:
                    if (m_TernsLeft != 1)
                    {
                        m_TernsLeft = 1;
                        TurnsLeftText.GetComponent<EasyFontTextMesh>().Text = Localisation.Local("1 TURNS LEFT");
                        TurnsLeftText.FlowTo(transform.localPosition, TurnsColor);
                        TurnsLeftSound.Play();
                    }
                    break;
            }
        }

        /// <summary>
        /// Pushes today's price factor to every request.
        /// </summary>
        private void UpdateCoeff()
        {
            foreach (Request r in Requests)
            {
                r.SetPriceCoeff(m_PriceCoeff);
            }
        }

        /// <summary>
        /// Puts the result panel back at y 18, above view, and stops both menu slides.
        /// </summary>
        private void RestartMenu()
        {
            DayResult.position = new Vector3(DayResult.position.x, 18, DayResult.position.z);
            m_ShowMenu = 0;
            m_NeedShowResult = false;
        }

        /// <summary>
        /// Resets the field and day counters: full step bar, empty guest bar, empty colours,
        /// today's price factor from the permanent part, and new requests, each asking the field
        /// for its special gem if it has one.
        /// </summary>
        private void Restart()
        {
            m_Field.ClearNeeded();
            Lightning.UpdateText();
            Hummer.UpdateText();
            Bomb.UpdateText();
            Fog.transform.position = m_FogBase;
            m_FogLife = 0;

            m_Field.ResetField(false, false);
            GameTime.Size = 1;
            GuestTime.Size = 0;
            m_PriceCoeff = 1 + m_AddPriceCoeff;
            m_Green = 0;
            m_Red = 0;
            m_Yellow = 0;
            m_Pink = 0;
            UpdateScore();
            foreach (Request r in Requests)
            {
                r.NeedChange();
                if (r.SpecialID >= 0)
                {
                    m_Field.NeedCreate(r.NeedSpecial);
                    TutorialMenu.ShowTutorial("Tutorial14");
                }
                r.SetPriceCoeff(m_PriceCoeff);
            }
        }

        /// <summary>
        /// Returns true when a selected magic item was cast on the cell, which also deselects it.
        /// Otherwise, if moves are gone, it shows the no-turns message unless another warning is
        /// still showing.
        /// </summary>
        public bool CellSelect(Cell _Cell)
        {
            if (m_Magick != null && m_Magick.Cast(m_Field, _Cell, this))
            {
                Dock.Conditions.BonusUsed++;
                m_Magick.Deselect();
                m_Magick = null;
                return true;
            }
            if (GameTime.Size <= 0 && !TurnsLeftText.Busy())
            {
                TurnsLeftText.GetComponent<EasyFontTextMesh>().Text = Localisation.Local("NO TURNS LEFT");
                TurnsLeftText.FlowTo(transform.localPosition, TurnsColor);
            }
            return false;
        }

        /// <summary>
        /// Adds broken bottles to the dock statistics by gem name; other names are ignored.
        /// </summary>
        public void BottlBreack(string _GemType, int _Points)
        {
            switch (_GemType)
            {
                case "Vine":
                    Dock.Conditions.RedBottlesBroke += _Points;
                    break;
                case "Wiscy":
                    Dock.Conditions.YellowBottlesBroke += _Points;
                    break;
                case "Abcent":
                    Dock.Conditions.GreenBottlesBroke += _Points;
                    break;
                case "Licu":
                    Dock.Conditions.PinkBottlesBroke += _Points;
                    break;
            }
        }

        /// <summary>
        /// Credits points by gem name. "Drinc" raises the guest bar by points / 75 times drink
        /// power (3 points at power 1 gives 0.04), "Coin" adds a flat 50 whatever the points, and
        /// unknown names change nothing. UpdateScore then caps and redraws.
        /// </summary>
        public void AddGems(string _GemType, int _Points)
        {
            switch (_GemType)
            {
                case "Vine":
                    m_Red += _Points;
                    break;
                case "Wiscy":
                    m_Yellow += _Points;
                    break;
                case "Abcent":
                    m_Green += _Points;
                    break;
                case "Drinc":
                    GuestTime.Size += _Points / 75f * m_DrincPower;
                    break;
                case "Coin":
                    m_DayScore += 50;
                    break;
                case "Licu":
                    m_Pink += _Points;
                    break;
            }
            UpdateScore();
        }

        /// <summary>
        /// Reuses the first floating text that is not flowing, or clones FlowText, so overlapping
        /// texts each get their own object.
        /// </summary>
        public void FlowTextAt(Vector3 _Loc, string _Text, Color _Color)
        {
            FlowObject _Flow = null;
            foreach (FlowObject f in m_FlowTexts)
            {
                if (!f.NeedToFlow)
                {
                    _Flow = f;
                    break;
                }
            }
            if (_Flow == null)
            {
                _Flow = Instantiate(FlowText) as FlowObject;
                m_FlowTexts.Add(_Flow);
            }
            _Flow.GetComponent<TextMesh>().text = _Text;
            _Flow.FlowTo(_Loc.x, _Loc.y, _Loc.z, _Color);
        }

        public void FlowTextAt(DestroyedGems _Gems, int _Points, Color _Color)
        {
            FlowTextAt(_Gems, _Points.ToString(), _Color);
        }

        /// <summary>
        /// Places the text at the average position of the gems, prefixed with "+".
        /// </summary>
        public void FlowTextAt(DestroyedGems _Gems, string _Text, Color _Color)
        {
            Vector3 _Sum = Vector3.zero;
            float _Count = _Gems.m_Gems.Count;
            foreach (Gem g in _Gems.m_Gems)
            {
                _Sum += g.transform.position;
            }
            m_PrivPos = new Vector3(_Sum.x / _Count, _Sum.y / _Count, _Sum.z / _Count);
            FlowTextAt(m_PrivPos, "+" + _Text, _Color);
        }

        /// <summary>
        /// Flies the icon from this object, at depth 5, with curve controls 10 units below the
        /// start and 10 above the end, over 1.
        /// </summary>
        private void FlowObjectAt(Vector3 _To, Texture _Texture)
        {
            FlowObj.renderer.material.mainTexture = _Texture;
            Vector3 _From = transform.position;
            Vector3 _Dest = _To;
            _From.z = 5;
            _Dest.z = _From.z;
            Vector3 _FromControl = _From;
            Vector3 _ToControl = _Dest;
            _FromControl.y = _FromControl.y - 10;
            _ToControl.y = _ToControl.y + 10;
            FlowObj.MoveEx(_From, _To, _FromControl, _ToControl, 1f);
        }

        /// <summary>
        /// Handles a match. Locked covers fill the bucket, jokers are noted, and special gems go to
        /// requests. A match led by "Condition2" with 3 or more gems only completes the mission.
        /// Otherwise it lowers the bottle counter, refunds moves for long matches, and credits
        /// coins or colour points, adding a joker to long matches made without one.
        /// </summary>
        public void CollectGems(DestroyedGems _Gems)
        {
            bool _Joker = false;
            foreach (Gem g in _Gems.m_Gems)
            {
                if (g.Cell.CellCover.IsLocked())
                    IceBucketInc();
                if (g.GemName == "Joker")
                {
                    _Joker = true;
                    continue;
                }
                if (g.IsSpecial)
                    CollectSpecial(g);
            }
            int _Count = _Gems.m_Gems.Count;
            // The first gem decides, and the early return skips bottle counting and points for
            // this match.
            if (_Gems.m_Gems[0].GemName == "Condition2" && _Count >= 3)
            {
                ConditionComplite = true;
                return;
            }
            m_CollectBottles -= _Count;
            AchivControl.Statistic.BottlesCollect += _Count;
            if (AchivControl.Statistic.BottlesCollect >= 1000000)
            {
                AchivControl.UnlockAchivement("Berserk");
            }
            // A match of four gives back the last move's share once, since m_Step is then zeroed;
            // five or more gives two moves. Both rearm the turns warning.
            if (_Count == 4)
            {
                GameTime.Size += m_Step;
                m_Step = 0;
                m_TernsLeft = -1;
            }
            if (_Count > 4)
            {
                GameTime.Size += 2f / StepsCount;
                m_TernsLeft = -2;
            }
            Gem _Main = _Gems.m_Gems[0];
            // When the first gem is a joker, the last non-joker in the match decides the colour.
            if (_Main.GemName == "Joker")
            {
                foreach (Gem g in _Gems.m_Gems)
                {
                    if (g.GemName != "Joker")
                        _Main = g;
                }
            }
            // Coins pay 50 each: a match of 3 pays 150.
            if (_Main.GemName == "Coin")
            {
                int _Money = 50 * _Count;
                m_DayScore += _Money;
                UpdateScore();
                FlowTextAt(_Gems, _Money, _Main.GemColor);
                return;
            }
            BottlBreack(_Main.GemName, _Count);
            int _Points = 0;
            // Points per match size, without and with a joker: 3 gives 1 or 3, 4 gives 2 or 5, 5
            // gives 4 or 10, more gives 8 or 20; smaller matches give 0 and stop here.
            if (_Count == 3)
                _Points = _Joker ? 3 : 1;
            else if (_Count == 4)
                _Points = _Joker ? 5 : 2;
            else if (_Count == 5)
                _Points = _Joker ? 10 : 4;
            else if (_Count > 5)
                _Points = _Joker ? 20 : 8;
            if (_Points == 0)
                return;
            // Harvest scales and truncates: 2 points at 1.5 gives 3.
            _Points = (int)(_Points * m_Harvest);
            AddGems(_Main.GemName, _Points);
            FlowTextAt(_Gems, _Points, _Main.GemColor);
            // A random gem of a match larger than three without a joker is turned into a joker.
            if (_Gems.m_Gems.Count > 3 && !_Joker)
            {
                _Gems.m_Gems[UnityEngine.Random.Range(0, _Gems.m_Gems.Count)].Asset(Jocker);
                TutorialMenu.ShowTutorial("Tutorial13");
            }
            if (m_OneGamLeft)
            {
                _Gems.m_Gems[UnityEngine.Random.Range(0, _Gems.m_Gems.Count)].Asset(_Main);
            }
        }

        /// <summary>
        /// The first request that accepts the special gem takes it; the gem's special flag is
        /// cleared and a pooled copy with the gem's mesh and material flies to the request, 3 units
        /// nearer, over 0.9.
        /// </summary>
        public void CollectSpecial(Gem _Gem)
        {
            foreach (Request r in Requests)
            {
                if (r.CollectSpecial(_Gem))
                {
                    _Gem.IsSpecial = false;
                    BezierMove _Move = null;
                    foreach (BezierMove b in m_SpecialBezie)
                    {
                        if (!b.Busy())
                        {
                            _Move = b;
                            break;
                        }
                    }
                    if (_Move == null)
                    {
                        _Move = Instantiate(SpecialBezie) as BezierMove;
                        m_SpecialBezie.Add(_Move);
                    }
                    Vector3 _From = _Gem.transform.position;
                    Vector3 _To = r.RequestImage.position;
                    _From.z = _From.z + 3;
                    _To.z = _From.z;
                    Vector3 _FromControl = _From;
                    Vector3 _ToControl = _To;
                    _FromControl.y = _FromControl.y - 10;
                    _ToControl.y = _ToControl.y + 10;
                    _Move.renderer.material = _Gem.renderer.material;
                    _Move.GetComponent<MeshFilter>().sharedMesh = _Gem.GetComponent<MeshFilter>().sharedMesh;
                    _Move.MoveEx(_From, _To, _FromControl, _ToControl, 0.9f);
                    return;
                }
            }
        }

        /// <summary>
        /// Combos of 6 or more are announced with sound and text before the count returns to 0.
        /// </summary>
        public void BreakeCombo()
        {
            if (m_Combo >= 6)
            {
                ComboSound.Play();
                FlowComboText.GetComponent<EasyFontTextMesh>().Text = Localisation.Local("COMBO") + m_Combo.ToString();
                FlowComboText.FlowTo(transform.localPosition.x, transform.localPosition.y + 2, transform.localPosition.z + 5, ComboColor);
            }
            m_Combo = 0;
        }

        public int Combo()
        {
            return m_Combo;
        }

        public int Money()
        {
            return m_Score;
        }

        /// <summary>
        /// Saves only while the day has not been started with Play.
        /// </summary>
        public void TrySave()
        {
            if (m_DayStart)
                return;
            Save();
        }

        /// <summary>
        /// -1 slides the game menu down, 1 slides it up; UpdateMenu moves it and stops.
        /// </summary>
        public void ShowMenu()
        {
            m_ShowMenu = -1;
        }
        public void HideMenu()
        {
            m_ShowMenu = 1;
        }

        /// <summary>
        /// Moves the menu each frame in the chosen direction. Going down, it stops at y 0 and snaps
        /// there; going up, it stops once at or above 18 without snapping.
        /// </summary>
        public void UpdateMenu()
        {
            if (m_ShowMenu == 0)
                return;
            GameMenu.transform.position += new Vector3(0, Time.deltaTime * m_MenuSpeed * m_ShowMenu, 0);
            if (m_ShowMenu < 0)
                if (GameMenu.transform.position.y > 0)
                    return;
            if (m_ShowMenu > 0)
                if (GameMenu.transform.position.y < 18)
                    return;
            GameMenu.transform.position -= new Vector3(0, GameMenu.transform.position.y * (m_ShowMenu >= 0 ? 0 : 1), 0);
            m_ShowMenu = 0;
        }
        #endregion
    }
}
