/*
 * Tracks a lockable Unity object: Unlock either copies level, type, successor and material from
 * the NextLvl template or decrements LockLvl, and returns true once the level reaches zero.
 */
using UnityEngine;
using System;

namespace Assets.Script.Battle
{
    public class Base : MonoBehaviour
    {
        public Int32 LockLvl;
        public String Type;
        public Base NextLvl;

        public Base()
        { }

        public void Asset(Base _RV)
        {
            this.LockLvl = _RV.LockLvl;
            this.Type = _RV.Type;
            this.NextLvl = _RV.NextLvl;
            this.renderer.material = _RV.renderer.material;
        }

        public Boolean IsLocked()
        {
            return this.LockLvl > 0;
        }

        public Boolean Unlock()
        {
            if (this.LockLvl > 0)
            {
                if (this.NextLvl != null)
                {
                    // The new LockLvl comes from the template, so a chain of templates sets the
                    // remaining level rather than counting down by one.
                    this.Asset(this.NextLvl);
                }
                else
                {
                    this.LockLvl--;
                }
            }

            return this.LockLvl == 0;
        }
    }
}
