/*
 * Animates the achievement banner that AboutAchievement fills in. Start hides it 3 units above its
 * place, and Popup slides it down with BezierMoveLocal. Update then walks the stages, holding the
 * banner before sliding it back up. Callers check InProgress to avoid starting a second banner.
 */
using UnityEngine;
using Assets.Script.Tools;

namespace Assets.Script.Special
{
    /// <summary>
    /// Slides a banner down, holds it, then slides it back up. m_Stage is 0 idle, 1 moving in, 2
    /// holding, 3 moving out.
    /// </summary>
    public class AchivmentPopup : MonoBehaviour {

        public Transform Icon;
        public EasyFontTextMesh AchivementName;
        public Transform Camera;
        private BezierMoveLocal m_Move;
        private int m_Stage = 0;
        private TimeOut m_Timer = new TimeOut();

	    public void Start ()
        {
            Vector3 pos = transform.localPosition;
            // Parks the banner 3 units up. Popup moves it down by the same 3 units and stage 2
            // moves it back up, so it ends where it started.
            pos.y += 3;
            transform.localPosition = pos;
            m_Move = GetComponent<BezierMoveLocal>();
	    }

        public void Update()
        {
            // The timer is advanced every frame, but only stage 2 reads it.
            m_Timer.Update();
            switch (m_Stage)
            {
                case 1:
                    if (!m_Move.Busy())
                    {
                        m_Stage++;
                        m_Timer.Set(2.5f);
                    }
                    break;
                case 2:
                    if (m_Timer.IsOut())
                    {
                        Vector3 start = transform.localPosition;
                        Vector3 end = start;
                        end.y += 3;
                        m_Move.MoveEx(start, end, 1);
                        m_Stage++;
                    }
                    break;
                case 3:
                    if (!m_Move.Busy())
                    {
                        m_Stage = 0;
                    }
                    break;
           }
        }

        public bool InProgress()
        {
            return m_Stage != 0;
        }

        public void Popup()
        {
            // A call while a banner is running is dropped, not queued; AboutAchievement keeps its
            // own queue for that.
            if (InProgress())
                return;

            Vector3 start = transform.localPosition;
            Vector3 end = start;
            end.y -= 3;
            m_Stage = 1;
            m_Move.MoveEx(start, end, 1);
        }
    }
}
