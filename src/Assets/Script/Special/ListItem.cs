/*
 * Base for entries of a ListBox: Offset is the vertical gap ListBox leaves below the item, and
 * Click receives the child transform that was hit.
 */
using UnityEngine;

namespace Assets.Script.Special
{
    public class ListItem : MonoBehaviour
    {
        public float Offset = 2.5f;

        public virtual void Start()
        {
        }

        public virtual void Click(Transform _Select)
        {
        }

        public virtual void Update()
        {
        }
    }
}
