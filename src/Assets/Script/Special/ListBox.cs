/*
 * A vertically scrolling list of ListItem objects driven by the mouse. Start stacks the items
 * downward by their Offset. A press raycasts for an item, a drag moves the stack, and a release
 * without a drag clicks the item. After release, a speed sampled during the drag carries the list
 * on and then pulls it back inside its range. m_Moved is the scroll position, and the valid range
 * runs from 0 to -m_Size.
 */
using System.Collections.Generic;
using Assets.Script.Tools;
using UnityEngine;

namespace Assets.Script.Special
{
    public class ListBox : MonoBehaviour
    {
        /// <summary>
        /// Visible height of the list; it shortens the scrollable range.
        /// </summary>
        public float Hight = 7.5f;
        public List<ListItem> Items;
        public AudioSource MenuClick;
        private float m_Size;
        private Transform m_Select;
        private ListItem m_SelectItem;
        private Vector3 m_MousePrivPos;
        private Vector3 m_MousePos;
        private Vector3 m_DeltaMouse;
        private bool m_MouseMoved;
        private bool m_MouseDown;
        private Vector3 m_PrivPosForInertia;
        /// <summary>
        /// Scroll position, equal to the y of the first item; values below 0 or above -m_Size are
        /// overscroll.
        /// </summary>
        private float m_Moved;
        /// <summary>
        /// Vertical pixels moved in the last 0.04 sample window; while coasting, a 75th of it is
        /// added to m_Moved each frame.
        /// </summary>
        private float m_Inertia;
        private TimeOut m_TimeOut = new TimeOut();

        private void Start()
        {
            float y = 0f;
            for (int i = 0; i < Items.Count; i++)
            {
                ListItem item = Items[i];
                item.transform.parent = transform;
                item.transform.localPosition = new Vector3(0f, y, 0f);
                y -= item.Offset;
            }
            // m_Size is Hight minus the total offsets: five items of 2.5 give -12.5 + 7.5 = -5, so
            // the list scrolls from 0 to 5.
            m_Size = y;
            m_Size += Hight;
        }

        private void MouseUp()
        {
            m_SelectItem = null;
            m_Select = null;
        }

        private void MouseDown()
        {
            m_PrivPosForInertia = m_MousePos;
            m_TimeOut.Set(0.04f);
            m_Inertia = 0f;
            RaycastHit hit = new RaycastHit();
            Ray ray = Camera.main.ScreenPointToRay(m_MousePos);
            for (int i = 0; i < Items.Count; i++)
            {
                // The "Coolider" children are active only for this one raycast, so they take no
                // hits at other times; every item must have a child with that name.
                Items[i].transform.FindChild("Coolider").gameObject.SetActive(true);
            }
            if (Physics.Raycast(ray, out hit))
            {
                if (hit.transform != null)
                {
                    m_Select = hit.transform;
                    if (hit.transform.parent != null) 
                    {
                        // The item is the ListItem on the hit object's parent, so only direct
                        // children of an item select it; m_Select keeps the exact child for Click.
                        m_SelectItem = hit.transform.parent.GetComponent<ListItem>();
                    }
                }
            }
            for (int i = 0; i < Items.Count; i++)
            {
                Items[i].transform.FindChild("Coolider").gameObject.SetActive(false);
            }
        }

        private void MouseMove()
        {
            if (m_SelectItem == null)
            {
                return;
            }
            // Beyond either end a drag moves a third as far (divided by 270 instead of 90), which
            // gives resistance in overscroll.
            if (m_Moved < 0 || m_Moved > -m_Size)
            {
                m_Moved += m_DeltaMouse.y / 270;
            }
            else
            {
                m_Moved += m_DeltaMouse.y / 90;
            }
            float y = m_Moved;
            for (int i = 0; i < Items.Count; i++)
            {
                ListItem item = Items[i];
                item.transform.parent = transform;
                item.transform.localPosition = new Vector3(0f, y, 0f);
                y -= item.Offset;
            }
        }

        private void Click()
        {
            if (m_SelectItem == null)
            {
                return;
            }
            MenuClick.Play();
            m_SelectItem.Click(m_Select);
        }

        private void UpdateMouse()
        {
            if (Input.GetMouseButtonDown(0))
            {
                m_MousePos = Input.mousePosition;
                m_MousePrivPos = m_MousePos;
                MouseDown();
                // A press that misses every item starts no drag, so the frames that follow fall
                // through to UpdateInertia.
                if (m_SelectItem != null)
                {
                    m_MouseDown = true;
                    m_MouseMoved = false;
                }
            }
            else if (Input.GetMouseButtonUp(0))
            {
                if (m_SelectItem != null)
                {
                    m_MousePos = Input.mousePosition;
                    m_DeltaMouse = m_MousePos - m_MousePrivPos; 
                    // m_MousePrivPos only moves after a drag starts. The release is a click only
                    // if the pointer never got more than 2 pixels from the press point on any
                    // axis.
                    if (!m_MouseMoved)
                    {
                        Click();
                    }
                    MouseUp();
                    m_MouseDown = false;
                }
            }
            else if (m_MouseDown)
            {
                m_MousePos = Input.mousePosition;
                m_DeltaMouse = m_MousePos - m_MousePrivPos;
                Vector3 absDelta = new Vector3(Mathf.Abs(m_DeltaMouse.x), Mathf.Abs(m_DeltaMouse.y), Mathf.Abs(m_DeltaMouse.z));
                if (absDelta.x > 2.0f || absDelta.y > 2.0f || absDelta.z > 2.0f)
                {
                    m_MouseMoved = true;
                }
                // Each time the 0.04 window runs out the drag speed is re-sampled, and the last
                // sample is what the list coasts on after release.
                if (!m_TimeOut.Update())
                {                   
                    m_Inertia = (m_MousePos - m_PrivPosForInertia).y;
                    m_PrivPosForInertia = m_MousePos;
                    m_TimeOut.Set(0.04f);
                }
                if (m_MouseMoved)
                {
                    MouseMove();
                    m_MousePrivPos = m_MousePos;
                }
            }
            else
            {
                UpdateInertia();
            }
        }

        private void UpdateInertia()
        {           
            // Values within plus or minus 1 count as stopped.
            if (m_Inertia > 1f || m_Inertia < -1)
            {
                // Moving further into overscroll halves the speed each frame, stopping the list
                // quickly.
                if (m_Moved < 0 && m_Inertia < 0)
                {
                    m_Inertia *= 0.5f;
                }
                else if ((m_Moved > -m_Size) && m_Inertia > 0)
                {
                    m_Inertia *= 0.5f;
                }
                else
                {
                    m_Inertia *= 0.94f;
                    // Snaps to the end instead of crossing it, so coasting from inside the range
                    // never overshoots.
                    if (m_Moved < 0 && (m_Moved + (m_Inertia / 75)) > 0)
                    {
                        m_Moved = 0;
                        m_Inertia = 0;
                    }
                    if (m_Moved > -m_Size && (m_Moved + (m_Inertia / 75)) < -m_Size)
                    {
                        m_Moved = -m_Size;
                        m_Inertia = 0;
                    }
                }
                m_Moved += m_Inertia / 75;
                float y = m_Moved;
                for (int i = 0; i < Items.Count; i++)
                {
                    ListItem item = Items[i];
                    item.transform.parent = transform;
                    item.transform.localPosition = new Vector3(0f, y, 0f);
                    y -= item.Offset;
                }
            }
            else if (m_Moved < 0)
            {
                // A stopped list below 0 gets a speed toward 0 in proportion to the distance. At
                // m_Moved -1 that is 7.5, which the next frame damps to 7.05 and moves by 0.094.
                // It moves only while this speed exceeds 1, so it settles within 1/7.5 of the
                // bound.
                m_Inertia = -m_Moved * 7.5f;
            }
            else if (m_Moved > -m_Size)
            {
                // Past the far end the pull is toward -m_Size in the same way.
                m_Inertia = (-m_Size - m_Moved) * 7.5f;
            }
        }

        private void Update()
        {
            UpdateMouse();
        }
    }
}
