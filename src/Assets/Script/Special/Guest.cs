/*
 * Holds the settings of one guest type: bad and good events with their gems and values, price
 * coefficient, tip, cocktail count and four attitude values.
 */
using UnityEngine;
using Assets.Script.Battle;

namespace Assets.Script.Special
{
    public class Guest : MonoBehaviour
    {
        public BadEvents BadEvent;
        public Gem BadGem;
        public int BadVal = 10;
        public GoodEvents GoodEvent;
        public Gem GoodGem;
        public int GoodVal = 10;
        public float PriceCoefficient = 0.1f;
        public int MaxTip = 100;
        public int NeedCoctails = 3;
        public int AttitudeGreen = 1;
        public int AttitudeYelow = -1;
        public int AttitudePink = 1;
        public int AttitudeRed = -1;
        /// <summary>
        /// Indices 0 to 3 hold green, yellow, pink and red.
        /// </summary>
        private int[] m_Attitude = new int[4];

        public int[] Attitude
        {
            // Each read copies the four public fields back into the array. Edits to the returned
            // array, or to an array passed to the setter, are overwritten on the next read, and an
            // assigned array needs at least four elements.
            get
            {
                InitAttitude();
                return m_Attitude;
            }
            set
            {
                m_Attitude = value;
            }
        }

        private void InitAttitude()
        {
            m_Attitude[0] = AttitudeGreen;
            m_Attitude[1] = AttitudeYelow;
            m_Attitude[2] = AttitudePink;
            m_Attitude[3] = AttitudeRed;
        }

        private void Start()
        {
            InitAttitude();
        }
    }
}
