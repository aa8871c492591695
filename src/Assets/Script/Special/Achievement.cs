/*
 * Shows one achievement, swapping its mesh for the IconLock mesh while locked and restoring the
 * original mesh when unlocked.
 */
using UnityEngine;

namespace Assets.Script.Special
{
    public class Achievement : MonoBehaviour
    {
        public string AchivName;
        public string Description;
        public Transform IconLock;
        private Mesh m_OrigMesh;
        private bool m_Lock = true;

        public string Name
        {
            get
            {
                // Locked achievements report "Lock" instead of their name, and AboutAchievement
                // passes that to localisation.
                return m_Lock ? "Lock" : AchivName; 
            }
        }

        public bool IsLock
        {
            get
            {
                return m_Lock;
            }
            // Changes only the flag; the mesh is updated by Start or Unlock.
            set
            {
                m_Lock = value;
            }
        }

        public void Start()
        {
            m_OrigMesh = GetComponent<MeshFilter>().sharedMesh;
            if (m_Lock)
            {
                GetComponent<MeshFilter>().sharedMesh = (IconLock.GetComponent<MeshFilter>()).sharedMesh;
            }
        }

        public void Unlock()
        {
            m_Lock = false;
            // Unlock can run before Start, for example when saved progress is loaded early. The
            // current mesh is then still the original one, and Start later sees m_Lock false and
            // leaves the mesh alone.
            if (m_OrigMesh == null)
            {
                m_OrigMesh = GetComponent<MeshFilter>().sharedMesh;
            }
            ((transform).GetComponent<MeshFilter>()).sharedMesh = m_OrigMesh;
        }
    }
}
