/*
 * Named wrapper that forwards busy checks, instant show or hide, and timed fades to an optional
 * AlphaSwitch. With no VisualPart assigned it reports not busy and switching does nothing.
 */
using UnityEngine;
using System.Xml.Serialization;
using Assets.Script.Tools;

namespace Assets.Script.Special
{
    public class UFOItem : MonoBehaviour
    {
        public string Name;
        public AlphaSwitch VisualPart;
        
        public bool Busy()
        {
            return VisualPart != null && VisualPart.Busy();
        }
        public void InstantSwitch(bool _Val)
        {
            if (VisualPart != null)
                VisualPart.InstantSwitch(_Val);
        }
        public void Swich(bool _Val, float _Speed)
        {
            if (VisualPart != null)
                VisualPart.Swich(_Val, _Speed);
        }
    }
}
