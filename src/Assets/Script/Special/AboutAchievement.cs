/*
 * Keeps the scene's achievements keyed by name, unlocks them with a popup banner, shows details of
 * a clicked achievement, and stores a Statistic record as XML in PlayerPrefs. Init builds the
 * dictionary from Items once. UnlockAchivement shows the popup, or while the popup is busy it
 * queues the name for Update to retry one per frame. LoadStatistic() reads the saved XML and
 * unlocks, without a popup, each achievement whose stored counters pass their thresholds.
 * SaveStatistic writes the current record back after every unlock request.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;
using Assets.Script.Tools;
            
namespace Assets.Script.Special
{
    public class AboutAchievement : MonoBehaviour
    {
        /// <summary>
        /// Keyed by AchivName; a duplicate AchivName in Items makes Dictionary.Add throw during
        /// Init.
        /// </summary>
        public Dictionary<string, Achievement> AchivmentsList;
        public AchivmentPopup Popup;
        public Transform Icon;
        public EasyFontTextMesh AchievementName;
        public EasyFontTextMesh AchievementDescription;
        public List<Achievement> Items;
        /// <summary>
        /// Names that could not be shown because a popup was already running; Update takes one per
        /// frame.
        /// </summary>
        private Queue<string> m_NeedToActivate = new Queue<string>();
        private Statistic m_Statistic = new Statistic();

        public Statistic Statistic
        {
            get
            {
                // LoadStatistic assigns this field from an as cast, so it can become null; this
                // getter then replaces it with an empty record.
                if (m_Statistic == null)
                {
                    m_Statistic = new Statistic();
                }
                return m_Statistic;
            }
        }

        public void Start()
        {
            Init();
        }

        private void Init()
        {
            AchievementName.Text = string.Empty;
            AchievementDescription.Text = string.Empty;
            // Runs at most once per object. LoadStatistic may call Init before Start, and a second
            // build would re-add the same keys and throw.
            if (AchivmentsList != null)
                return;

            AchivmentsList = new Dictionary<string, Achievement>();
            foreach (var it in Items)
            {
                Localisation.Local(it.AchivName);
                AchivmentsList.Add(it.AchivName, it);
            }
        }

        private void Update()
        {
            if (m_NeedToActivate.Count > 0)
            {
                UnlockAchivement(m_NeedToActivate.Dequeue());
            }
            if (Input.GetMouseButtonDown(0))
            {
                RaycastHit hit = new RaycastHit();
                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                if (Physics.Raycast(ray, out hit))
                {
                    // Only objects tagged "Acivement" are inspected. A locked one shows its lock
                    // mesh, because Achievement.Start swaps it. It also shows the localised text
                    // for "Lock", since Achievement.Name returns that while locked; the
                    // description is shown either way.
                    if (hit.transform != null && hit.transform.tag == "Acivement")
                    {
                        Achievement achiv = hit.transform.GetComponent<Achievement>();
                        ((Icon).GetComponent<MeshFilter>()).sharedMesh = (achiv.GetComponent<MeshFilter>()).sharedMesh;
                        AchievementName.Text = Localisation.Local(achiv.Name);
                        AchievementDescription.Text = Localisation.Local(achiv.Description);
                    }
                }
            }
        }

        public void UnlockAchivement(string _Name)
        {
            // The indexer throws KeyNotFoundException for a name not in Items.
            Achievement achiv = AchivmentsList[_Name];
            // Already unlocked achievements are neither shown again nor queued. If the popup is
            // busy the name goes back in the queue, so Update retries it each frame until the
            // banner returns to idle.
            if (!Popup.InProgress() && achiv.IsLock)
            {
                achiv.Unlock();
                (Popup.Icon.GetComponent<MeshFilter>()).sharedMesh = (achiv.GetComponent<MeshFilter>()).sharedMesh;
                Popup.AchivementName.Text = Localisation.Local(achiv.Name);
                Popup.Popup();
            }
            else if (achiv.IsLock)
            {
                m_NeedToActivate.Enqueue(_Name);
            }
            // Saves on every call, including when nothing was unlocked.
            SaveStatistic();
        }

        /// <summary>
        /// Unlocks without the popup; used when restoring saved progress.
        /// </summary>
        private void Unlock(string _Name, bool _Unlock)
        {
            if (!_Unlock)
                return;

            Achievement achiv = AchivmentsList[_Name];
            achiv.Unlock();
        }

        private void LoadStatistic(Statistic _Statistic)
        {
            // Init makes sure the dictionary exists even when loading runs before Start.
            Init();
            m_Statistic = _Statistic;
            Unlock("Berserk", m_Statistic.BottlesCollect >= 1000000);
            Unlock("Master Of Upgrades", m_Statistic.AllUpgrades);
            Unlock("Barman Of The Month", m_Statistic.CocktailsCollect >= 9000);
            Unlock("So Slow", m_Statistic.SoSlow);
            Unlock("First Fly", m_Statistic.FirstFly);
            Unlock("First Buy", m_Statistic.FirstBuy);
            // Thresholds differ in strictness: Shopaholic needs MoneySpend above 20000, so exactly
            // 20000 does not count, while Rich Man unlocks at a MoneyGet of 20000.
            Unlock("Shopaholic", m_Statistic.MoneySpend > 20000);
            Unlock("Ice Breaker", m_Statistic.IceCollected >= 1000);
            Unlock("Slogger", m_Statistic.GuestsServd >= 500);
            Unlock("Rich Man", m_Statistic.MoneyGet >= 20000);
            Unlock("Bye Bye", m_Statistic.EndGame);
            Unlock("Barker", m_Statistic.AllGuests);
        }

        public void SaveStatistic()
        {

            var Serializer = new XmlSerializer(typeof(Statistic));
            using (StringWriter Writer = new StringWriter())
            {
                Serializer.Serialize(Writer, m_Statistic);
                // Stored as one XML string under the key "Achievement", which LoadStatistic()
                // reads back.
                PlayerPrefs.SetString("Achievement", Writer.ToString());
            }
        }

        public void LoadStatistic()
        {
            // With no saved key nothing is unlocked and the current record is kept.
            if (PlayerPrefs.HasKey("Achievement"))
            {
                var Serializer = new XmlSerializer(typeof (Statistic));
                StringReader Reader = new StringReader(PlayerPrefs.GetString("Achievement"));
                LoadStatistic(Serializer.Deserialize(Reader) as Statistic);
            }
        }
    }
}
