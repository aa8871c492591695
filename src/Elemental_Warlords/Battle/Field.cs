/*
 * Unity component that holds the board's inspector settings (size, gem, cover and base prototypes,
 * sounds and arrow) and drives a Battle object. Start registers the sounds with AudioControl,
 * hides the arrow by scaling it to zero, then creates the Battle and passes itself to Init. Update
 * forwards to Battle.Update only after Start has run and only while Game.State is GS_IN_GAME.
 */
using Assets.Script.Battle;
using System.Collections.Generic;
using UnityEngine;

namespace Elemental_Warlords.Battle
{
    public class Field : MonoBehaviour
    {

        public int m_Rows = 9;
        public int m_Collums = 9;

        public float m_Size = 1.1f;
        public float m_ArrowTimeOut = 10;

        public bool m_AI_Enable = false;
        public List<Gem> m_Gems = new List<Gem>();
        public List<Cover> m_Covers = new List<Cover>();
        public List<Base> m_Bases = new List<Base>();

        public UnityEngine.Transform m_Select;
        public Assets.Script.Battle.DataHandler Handler;

        private  Battle m_Battle;
        /// <summary>
        /// Set at the end of Start; it guards Update until m_Battle exists.
        /// </summary>
        private bool m_Strart;

        public UnityEngine.Transform Arrow;

        public AudioSource    ChangeSound;
        public List<AudioSource>   BreakeSounds;
        public AudioSource    StackSound;
        public AudioSource    WrongSound;

        public Transform  StaticBanch;
        public AudioSource    GemFall;

        void Start() 
        {
            InitSounds();
            Arrow.localScale = new Vector3(0, 0, 0);
            m_Battle = new Battle(); 
            m_Battle.Init(this);
            // Set last so a failure earlier in Start leaves Update doing nothing.
            m_Strart = true;
        }

        private void InitSounds()
        {
            Assets.Script.Tools.AudioControl.AddSound(ChangeSound);
            Assets.Script.Tools.AudioControl.AddSound(StackSound);
            Assets.Script.Tools.AudioControl.AddSound(WrongSound);
            foreach(AudioSource snd in BreakeSounds)
            {
                Assets.Script.Tools.AudioControl.AddSound(snd);
            }
        }

        void Update()
        {
            if (!m_Strart)
                return;

            // The board pauses in every state other than GS_IN_GAME.
            if (Assets.Script.Battle.Game.State != GameState.GS_IN_GAME)
                return;

            m_Battle.Update();
        }
    }
}
