/*
 * Drives the guest shown at the bar. It picks the next guest from a SpecialRandom over a growing
 * set of guest indices. The swap is animated by sliding the model out to x 5, changing its mesh
 * and material, and sliding back. ActivLvl controls which indices are in the pool, NeedChange
 * starts a change, and Update runs the slide until Busy turns false. GetTip and GetPriceCoeff
 * return the new guest's data as soon as NeedChange picks it, before its model appears.
 */
using System;
using System.Collections.Generic;
using Assets.Script.Tools;
using UnityEngine;

namespace Assets.Script.Special
{
    public class CurrentGuest : MonoBehaviour
    {
        public List<Guest> Guests;
        private Guest m_CurrentGuest;
        private int m_ActivLvl = 0;
        private bool m_NeedChange;
        /// <summary>
        /// Resting x of the guest, captured on the first NeedChange; negative infinity means not
        /// yet captured.
        /// </summary>
        private float m_PlaceX = Single.NegativeInfinity;
        /// <summary>
        /// +1 slides out to the right, -1 slides back in.
        /// </summary>
        private int m_Sign = 1;
        private bool m_NewCome = true;
        private SpecialRandom m_Random = new SpecialRandom();

        public Guest CurrGuest
        {
            get
            {
                return m_CurrentGuest;
            }
            set
            {
                m_CurrentGuest = value;
            }
        }

        public void Start()
        {
            // Shows Guests[0] until the first NeedChange; Guests must not be empty.
            m_CurrentGuest = Guests[0];
            ChangeGuest();
        }

        public int ActivLvl
        {
            get
            {
                return m_ActivLvl;
            }
            set
            {
                // Caps at Guests.Count, so the largest index added is Count - 1.
                if (value >= Guests.Count)
                {
                    value = Guests.Count;
                }
                if (value == 0)
                {
                    m_Random.Clear();
                    m_ActivLvl = 0;
                }
                else
                {
                    // The pool only grows: a nonzero value at or below the current level changes
                    // nothing. Raising from 0 to 7 adds indices 0 to 6 and calls IncGarbage for 5
                    // and 6.
                    while( m_ActivLvl < value)
                    {
                        m_Random.Add(m_ActivLvl);
                        if (m_ActivLvl >= 5)
                        {
                            m_Random.IncGarbage();
                        }
                        m_ActivLvl++;
                    }
                }

            }
        }

        public void NeedChange( bool _Fast )
        {
            if (m_PlaceX == Single.NegativeInfinity)
            {
                m_PlaceX = transform.localPosition.x;
            }

            m_NeedChange = true;

            // The guest data changes here. The model is swapped in ChangeGuest, which on the slow
            // path waits until the old model reaches x 5.
            m_CurrentGuest = Guests[m_Random.GetRandom()];
            // The fast path snaps to the resting place and swaps the model at once, skipping the
            // animation.
            if (_Fast)
            {
                m_NeedChange = false;
                transform.localPosition = new Vector3(m_PlaceX, transform.localPosition.y, transform.localPosition.z);
                ChangeGuest();
            }
        }

        private void ChangeGuest()
        {
            renderer.material = (m_CurrentGuest.renderer).material;
            (GetComponent<MeshFilter>()).sharedMesh = (m_CurrentGuest.GetComponent<MeshFilter>()).sharedMesh;
        }

        public bool NewCome
        {
            get
            {
                return m_NewCome;
            }
            set
            {
                m_NewCome = value;
            }
        }

        public void Update()
        {
            if (!m_NeedChange)
                return;

            float speed = Time.deltaTime * 10;
            transform.localPosition = new Vector3(transform.localPosition.x + m_Sign * speed, transform.localPosition.y, transform.localPosition.z);
            var pos = transform.localPosition;
            // At the far end the model is swapped. With NewCome set it turns back toward m_PlaceX;
            // otherwise it stops at x 5, away from its resting place.
            if (pos.x > 5)
            {
                transform.localPosition = new Vector3(5, transform.localPosition.y, transform.localPosition.z);
                ChangeGuest();
                if (m_NewCome)
                {
                    m_Sign = -1;
                }
                else
                {
                    m_Sign = 1;
                    m_NeedChange = false;
                }
            }
            pos = transform.localPosition;
            // Returning past the resting x clamps to it and ends the change, so Busy becomes
            // false.
            if (pos.x < m_PlaceX)
            {
                transform.localPosition = new Vector3(m_PlaceX, transform.localPosition.y, transform.localPosition.z);
                m_NeedChange = false;
                m_Sign = 1;
            }
        }

        public int GetTip()
        {
            // Unlike GetPriceCoeff, this does not check for a null guest.
            return m_CurrentGuest.MaxTip;
        }

        public float GetPriceCoeff()
        {
            return (m_CurrentGuest != null) ? m_CurrentGuest.PriceCoefficient : 0;
        }

        public bool Busy()
        {
            return m_NeedChange;
        }

        public void ClearHistory()
        {
            m_Random.ClearHistory();
        }
    }
}
