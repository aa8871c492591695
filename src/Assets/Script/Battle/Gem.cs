/*
 * Represents one board piece as a Unity component. Asset copies its type data from a prototype gem
 * and prepares a private copy of the destroy particle effect. Setting NeedToDestroy lets a caller
 * start a timed countdown with SetLatency, which hides the gem and plays the effect or lets the
 * cell cover play its own; Update then counts down and sets AfterLatency. MoveTo sets a target
 * that Update steps toward in GS_IN_GAME, and a dropping gem ends with a short out-and-back
 * bounce. IsMove combines all of these, and == matches gems by name or ReactWith rather than by
 * identity.
 */
using Elemental_Warlords.Battle;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Script.Battle
{
    public class Gem : MonoBehaviour
    {
        public UnityEngine.Color GemColor;
      
        /// <summary>
        /// Moveable also requires IsStatic to be false, so a static gem stays put even with this
        /// set.
        /// </summary>
        public bool IsMooveable = true;
        public bool IsRangeDestroy;
        public bool IsStatic;
        public bool IsTransparent;
        public bool IsDownActiv;
        public bool IsSpecial;
        public bool IsEmpty;
        public bool IsActive = true;

        

        public string SpecialName = "NoName";

        /// <summary>
        /// Unlock hits left; IsLocked is true while this is above zero.
        /// </summary>
        public int LockCount;

        /// <summary>
        /// Prototype that Unlock turns this gem into, instead of decrementing LockCount; the
        /// prototype's own LockCount then applies.
        /// </summary>
        public Gem NextLockLVL;
        public Gem Filler;

        public string GemName = "NoName";

        /// <summary>
        /// Other gem types this one matches under ==. Asset assigns the prototype's list reference,
        /// so gems set up from one prototype share one list.
        /// </summary>
        public List<Gem> ReactWith = new List<Gem>();

        public bool IsBad;

        /// <summary>
        /// Prototype effect; the first Asset call instantiates a private copy of it into
        /// m_DestroyFX.
        /// </summary>
        public ParticleSystem DestroyFX;
        private ParticleSystem m_DestroyFX;

        public bool EnableToBlow = true;

        private Cell m_Cell;

        private  bool  m_NeedToDestroy;
        private  bool  m_NeedToMove;

        private  bool  m_Cheked;
        private  int   m_i;
        private  int   m_j;

        /// <summary>
        /// Materials taken from a prototype's effect by AssetFXMaterials and put onto this gem's
        /// own effect copy by AssetMaterialToFX.
        /// </summary>
        private List<Material> m_FXMaterials = new  List<Material>();

        /// <summary>
        /// Seconds left in the destroy countdown; Update lowers it by the frame time.
        /// </summary>
        private float m_Latency;

        /// <summary>
        /// Set when the gem is marked for destroy and cleared by SetLatency, so each marking starts
        /// at most one countdown.
        /// </summary>
        private bool m_CanSetLatency;
        /// <summary>
        /// Set when the countdown runs out; Asset and ResetState clear it.
        /// </summary>
        private bool m_AfterLatency;

        private Elemental_Warlords.Battle.Battle m_Field;

        /// <summary>
        /// Endpoints of a bounce. UpdateFalsePosition swaps them at the first endpoint so the gem
        /// returns to where it started.
        /// </summary>
        private Vector2 m_FalseMove = new Vector2();
        private Vector2 m_CurrentPos = new Vector2();

        /// <summary>
        /// True for the whole bounce.
        /// </summary>
        private bool m_InFalseMove;
        /// <summary>
        /// True only for the outward leg of the bounce.
        /// </summary>
        private bool m_StartFalseMove;

        /// <summary>
        /// Set by callers on a falling gem; on arrival it triggers the fall sound and a bounce,
        /// then clears.
        /// </summary>
        private bool m_Droping;

        /// <summary>
        /// Updated each in-game frame; while its IsOut is false, IsMove reports the gem as moving.
        /// </summary>
        private Assets.Script.Tools.TimeOut m_TimeOut = new Assets.Script.Tools.TimeOut();

        public Elemental_Warlords.Battle.Battle Field
        {
            get { return m_Field; }
            set { m_Field = value; }
        }

        public Vector2 Move_To
        {
            get { return m_MoveTo; }
            set { m_MoveTo = value; }
        }

        public Vector2 Move_Vec
        {
            get { return m_MoveVec; }
            set { m_MoveVec = value; }
        }


        /// <summary>
        /// Setting either index renames the GameObject to "[i, j]" plus GemName; e.g. i 2, j 5 and
        /// GemName "X" give "[2, 5]X".
        /// </summary>
        public int i
        {
            get { return m_i; }
            set
            {
                m_i = value;
                name = "[" + m_i + ", " + m_j + "]" + GemName;
            }
        }


        public int j
        {
            get { return m_j; }
            set
            {
                m_j = value;
                name = "[" + m_i + ", " + m_j + "]" + GemName;
            }
        }

        public Cell Cell
        {
            get { return m_Cell; }
            set { m_Cell = value; }
        }

        public bool Cheked
        {
            get { return m_Cheked; }
            set { m_Cheked = value; }
        }

        /// <summary>
        /// Setting it to true clears Cheked and allows one SetLatency call. Setting it to false
        /// clears Cheked, blocks SetLatency and zeroes the countdown, but leaves m_AfterLatency as
        /// it is.
        /// </summary>
        public bool NeedToDestroy
        {
            get { return m_NeedToDestroy; }
            set
            {
                m_NeedToDestroy = value;
                m_Cheked = false;
                if (m_NeedToDestroy)
                {
                    m_CanSetLatency = true;
                }else
                {
                    m_CanSetLatency = false;
                    m_Latency = 0.0f;
                }
            }
        }

        /// <summary>
        /// MoveTo sets each moving axis of m_MoveVec to plus or minus this value, in units per
        /// second.
        /// </summary>
        private float m_Speed = 9.8f;

        public bool CanSetLatency()
        {
            return m_CanSetLatency;
        }

        /// <summary>
        /// Starts the destroy countdown and needs m_Cell to be set. If the cell cover is not
        /// locked, the gem is hidden at once and plays its own effect; otherwise the gem stays
        /// visible and the cover plays its effect.
        /// </summary>
        public void SetLatency(float Time)
        {
            m_Latency = Time;
            m_CanSetLatency = false;

            if (m_Cell.CellCover.IsLocked() == false)
            {
                this.renderer.enabled = false;
                PlayFX();
            }else
            {
                m_Cell.CellCover.DestroyFX();
            }
        }

        /// <summary>
        /// Reapplies the stored materials, places the effect at the gem and runs it from time zero,
        /// together with its children.
        /// </summary>
        public void PlayFX()
        {
            AssetMaterialToFX();

            m_DestroyFX.transform.position = this.transform.position + new Vector3(0, 0, 0);
            m_DestroyFX.Simulate(0);
            m_DestroyFX.Play(true);
        }
        
        /// <summary>
        /// True while the countdown runs and also after it ends, until Asset or ResetState clears
        /// m_AfterLatency.
        /// </summary>
        public bool InLatency()
        {
            return (m_Latency > 0.0) || m_AfterLatency;
        }

        public bool AfterLatency()
        {
            return m_AfterLatency;
        }

        private Vector2 m_MoveTo = new Vector2(0.0f, 0.0f);
        private Vector2 m_MoveVec = new Vector2(0.0f, 0.0f);

        /// <summary>
        /// True while a MoveTo is in progress, a bounce runs, the timeout is not out, or the
        /// countdown is running or has ended. FalseMoveTo refuses to start while this is true.
        /// </summary>
        public bool IsMove { get { return ( m_NeedToMove  || m_InFalseMove || !m_TimeOut.IsOut()  || InLatency()); }
            private set { m_NeedToMove = value; }
    }

        

        /// <summary>
        /// Stores the materials of the given effect's root and of each of its children, so
        /// AssetMaterialToFX can apply them later.
        /// </summary>
        public void AssetFXMaterials(ParticleSystem _Root)
        {
            // Only the first call, or a larger effect, makes the slots anew; slot 0 is the root
            // material and slot n+1 is child n.
            if (m_FXMaterials.Count < _Root.transform.childCount + 1)
            {
                m_FXMaterials.Clear();
                m_FXMaterials.Add(_Root.renderer.material);
                for (int j = 0; j < _Root.transform.childCount; j++)
                {
                    m_FXMaterials.Add(_Root.transform.GetChild(j).renderer.material);
                }
            }
            else
            {
                m_FXMaterials[0] = _Root.renderer.material;
                for (int j = 0; j < _Root.transform.childCount; j++)
                {
                    m_FXMaterials[j + 1] = _Root.transform.GetChild(j).renderer.material;
                }
            }
        }

        /// <summary>
        /// m_FXMaterials must hold at least one more entry than m_DestroyFX has children, or the
        /// indexing throws. Each child also gets a start lifetime of 0.75 seconds.
        /// </summary>
        public void AssetMaterialToFX()
        {
            m_DestroyFX.renderer.material = m_FXMaterials[0];
            for (int j = 0; j < m_DestroyFX.transform.childCount; j++)
            {
                m_DestroyFX.transform.GetChild(j).renderer.material = m_FXMaterials[j + 1];
                m_DestroyFX.transform.GetChild(j).GetComponent<ParticleSystem>().startLifetime = 0.75f;
            }
        }

        /// <summary>
        /// Turns this gem into a copy of the prototype _RV. It creates its own effect instance
        /// once, copies the type flags, lock data, links and colour, clears the destroy state,
        /// shows the renderer, and takes the prototype's mesh and effect materials.
        /// </summary>
        public  void  Asset(Gem _RV)
        {
            if (m_DestroyFX == null)
            {
                m_DestroyFX = (ParticleSystem)(ParticleSystem.Instantiate(DestroyFX));
            }
           
            GemName             =  _RV.GemName;
            IsActive            =  _RV.IsActive;
            IsRangeDestroy      =  _RV.IsRangeDestroy;
            IsStatic            =  _RV.IsStatic;
            IsTransparent       =  _RV.IsTransparent;
            IsDownActiv         =  _RV.IsDownActiv;
            IsSpecial           =  _RV.IsSpecial;
            IsEmpty             =  _RV.IsEmpty;
            SpecialName         =  _RV.SpecialName;
            LockCount           =  _RV.LockCount;
            NextLockLVL         =  _RV.NextLockLVL;
            ReactWith           =  _RV.ReactWith;
            Filler              =  _RV.Filler;
            GemColor            =  _RV.GemColor;
            IsMooveable         =  _RV.IsMooveable;
            IsBad               =  _RV.IsBad;
            EnableToBlow        =  _RV.EnableToBlow;

            // Going through the property also clears Cheked and the countdown.
            NeedToDestroy       =  false;
            this.renderer.enabled = true;
            m_AfterLatency      =  false;
            
            this.GetComponent<MeshFilter>().mesh   =  _RV.GetComponent<MeshFilter>().mesh;
       
            AssetFXMaterials(_RV.DestroyFX);
            // This self-assignment only runs the i setter, so the object name picks up the new
            // GemName.
            i               =   i;
        }

        public  bool  IsLocked()
        {
            return LockCount > 0;
        }

        /// <summary>
        /// With a next lock level, the gem becomes that prototype, and the return value tests that
        /// prototype's LockCount; otherwise the count drops by one. It returns true once LockCount
        /// is zero, including when the gem was not locked. E.g. LockCount 2 with no NextLockLVL:
        /// the first call gives 1 and false, the second gives 0 and true.
        /// </summary>
        public  bool Unlock()
        {
            if(LockCount > 0)
            {
                if (NextLockLVL != null)
                {
                    Asset(NextLockLVL);
                }
                else
                {
                    --LockCount;
                }
            }
            return LockCount == 0;
        }

        public  bool IsMultiReact()
        {
            return ReactWith.Count > 0;
        }
       
        private  List<string> m_DestroyTypes = new List<string>();
        /// <summary>
        /// Returns the list itself, so callers see later DestroyAS additions; the setter does
        /// nothing.
        /// </summary>
        public List<string> DestroyTypes
        {
            get { return m_DestroyTypes; }
            private set { }
        }

        public  void DestroyAS(string _Type)
        {
            m_DestroyTypes.Add(_Type);
        }

        public   bool Moveable()
        {
            return IsMooveable && !IsStatic;
        }

        public void MoveTo(Vector3 _To)
        {
            MoveTo( _To.x, _To.y);
        }

        /// <summary>
        /// Sets a new target and cancels any bounce. Each axis gets a velocity of +m_Speed or
        /// -m_Speed only if the target differs by more than 0.0001 on that axis; otherwise it gets
        /// 0, and UpdatePosition counts it as arrived. E.g. from (0, 0) to (1.1, 0) the velocity is
        /// (9.8, 0).
        /// </summary>
        public void MoveTo(float _X, float _Y)
        {
            m_InFalseMove = false;
            m_MoveTo.Set(_X, _Y);
            m_MoveVec.Set(0, 0);
           
            if (m_MoveTo.x != this.transform.position.x ||
                m_MoveTo.y != this.transform.position.y)
            {
                m_NeedToMove = true;
                if (m_MoveTo.x > this.transform.position.x + 0.0001f)
                {
                    m_MoveVec.x = m_Speed;
                }
                else if (m_MoveTo.x < this.transform.position.x - 0.0001f )
                {
                    m_MoveVec.x = -m_Speed;
                }

                if (m_MoveTo.y > this.transform.position.y + 0.0001f)
                {
                    m_MoveVec.y = m_Speed;
                }
                else if (m_MoveTo.y < this.transform.position.y - 0.0001f)
                {
                    m_MoveVec.y = -m_Speed;
                }
            }
            else
            {
                m_NeedToMove = false;
            }
        }

         
        /// <summary>
        /// The destroy countdown runs in every game state, but the timeout and movement advance
        /// only in GS_IN_GAME. When the countdown runs out, the gem is hidden unless the cell cover
        /// type is "Ice", and AfterLatency becomes true.
        /// </summary>
        public void Update()
        {
            if (m_Latency > 0.0f)
            {
                m_Latency -= UnityEngine.Time.deltaTime;
                if (m_Latency <= 0.0f)
                {
                    if (m_Cell.CellCover.Type != "Ice")
                    {
                        this.renderer.enabled = false;
                    }
                    m_AfterLatency = true;
                }
            }

            if (Assets.Script.Battle.Game.State != GameState.GS_IN_GAME)
                return;

            m_TimeOut.Update();
            // A bounce takes priority over a regular move.
            if (m_InFalseMove)
            {
                UpdateFalsePosition();          
            }
            else if (m_NeedToMove)
            {
                UpdatePosition();
            }

        }

        /// <summary>
        /// Steps each axis by velocity times frame time and snaps it to the target when the step
        /// would overshoot; an axis with zero velocity counts as done. When both axes are done the
        /// move ends. A dropping gem then plays the fall sound and bounces by one hundredth of its
        /// final y velocity.
        /// </summary>
        private void UpdatePosition()
        {
            bool bX = false;
            bool bY = false;

            if (m_MoveVec.x > 0)
            {
                if (this.transform.position.x + m_MoveVec.x * UnityEngine.Time.deltaTime > m_MoveTo.x)
                {

                    this.transform.position = new Vector3(m_MoveTo.x, this.transform.position.y, 0);
                    bX = true;
                }
                else
                {
                    this.transform.position = new Vector3(this.transform.position.x + m_MoveVec.x * UnityEngine.Time.deltaTime, this.transform.position.y, 0);
                }
            }
            else if (m_MoveVec.x < 0)
            {
                if (this.transform.position.x + m_MoveVec.x * UnityEngine.Time.deltaTime < m_MoveTo.x)
                {
                    this.transform.position = new Vector3(m_MoveTo.x, this.transform.position.y, 0);
                    bX = true;
                }
                else
                {
                    this.transform.position = new Vector3(this.transform.position.x + m_MoveVec.x * UnityEngine.Time.deltaTime, this.transform.position.y, 0);
                }
            }
            else
            {
                bX = true;
            }

            if (m_MoveVec.y > 0)
            {
                if (this.transform.position.y + m_MoveVec.y * UnityEngine.Time.deltaTime > m_MoveTo.y)
                {
                    this.transform.position = new Vector3(this.transform.position.x, m_MoveTo.y, 0);
                    bY = true;
                }
                else
                {
                    this.transform.position = new Vector3(this.transform.position.x, this.transform.position.y + m_MoveVec.y * UnityEngine.Time.deltaTime, 0);
                }
            }
            else if (m_MoveVec.y < 0)
            {
                if (this.transform.position.y + m_MoveVec.y * UnityEngine.Time.deltaTime < m_MoveTo.y)
                {
                    this.transform.position = new Vector3(this.transform.position.x, m_MoveTo.y, 0);
                    bY = true;
                }
                else
                {
                    this.transform.position = new Vector3(this.transform.position.x, this.transform.position.y + m_MoveVec.y * UnityEngine.Time.deltaTime, 0);
                }
            }
            else
            {
                bY = true;
            }


            if (bX)
            {
                if (bY)
                {
                    m_NeedToMove = false;
                    if (m_Droping)
                    {
                        Field.PlayGemFall();
                        // m_NeedToMove is already false here, but IsMove can still be true from
                        // the timeout or the countdown; in that case FalseMoveTo does nothing.
                        this.FalseMoveTo(new Vector3(this.transform.position.x, this.transform.position.y + m_MoveVec.y / 100, this.transform.position.z));
                        m_Droping = false;
                    }
                }
            }

            // Velocity grows 2% per call, so the motion speeds up with each frame: 9.8 becomes
            // 9.996 after one frame and about 10.196 after two.
            const float _Diff = 1.02f;
            m_MoveVec = new Vector2(m_MoveVec.x * _Diff, m_MoveVec.y * _Diff);
        }

        /// <summary>
        /// Two nulls are equal and one null is not. An inactive gem equals nothing, not even its
        /// own type. Otherwise gems match if their names are the same or either side lists the
        /// other's name in ReactWith. So A reacting with B and with C equals both, while B and C
        /// need not equal each other.
        /// </summary>
        private static bool OpEqual(Gem _LV, Gem _RV)
        {
            // Casts to object so these null checks don't call the overloaded == and recurse.
            if ((object)_LV == null)
            {
                if ((object)_RV == null)
                    return true;

                return false;
            }
            else if ((object)_RV == null)
            {
                return false;
            }

            if (_LV.IsActive == false || _RV.IsActive == false)
            {
                return false;
            }

            if (_LV.GemName == _RV.GemName)
                return true;

            foreach (Gem item in _LV.ReactWith)
            {
                if (item.GemName == _RV.GemName)
                {
                    return true;
                }
            }

            foreach (Gem item in _RV.ReactWith)
            {
                if (item.GemName == _LV.GemName)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Follows the same rules as ==, except that the reference check comes first, so an
        /// inactive gem still equals itself here.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != GetType())
                return false;
            return OpEqual(this, (Gem)obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        

        /// <summary>
        /// Clears the countdown and both latency flags; NeedToDestroy and the renderer are left
        /// untouched.
        /// </summary>
        public void ResetState()
        {
            m_Latency = 0.0f;
            m_AfterLatency = false;
            m_CanSetLatency = false;
        }

        public bool Droping
        {
            get { return m_Droping; }
            set { m_Droping = value; }
        }
        
        /// <summary>
        /// Starts a bounce out to _To and back to the current position. It is ignored while IsMove
        /// is true, so it never interrupts a move, a countdown or a running bounce.
        /// </summary>
        public void FalseMoveTo(Vector3 _To)
        {
            if (IsMove)
            {
                return;
            }

            m_FalseMove.x = _To.x;
            m_FalseMove.y = _To.y;

            m_CurrentPos.x = transform.position.x;
            m_CurrentPos.y = transform.position.y; 

            m_InFalseMove = true;
            m_StartFalseMove = true;
        }

        /// <summary>
        /// Each leg moves at six times its offset per second, so it takes about 1/6 s whatever its
        /// length. E.g. an offset of -0.1 in y moves at -0.6 per second. Reaching the first
        /// endpoint swaps the endpoints for the return leg; reaching the second ends the bounce.
        /// </summary>
        private void UpdateFalsePosition()
        {
            Vector2 _V = new Vector2(m_FalseMove.x - m_CurrentPos.x,
                m_FalseMove.y - m_CurrentPos.y);

            if (_V.x > 0)
            {
                if (this.transform.position.x + _V.x * UnityEngine.Time.deltaTime * 6.0f > m_FalseMove.x)
                {
                    
                    this.transform.position = new Vector3(m_FalseMove.x, this.transform.position.y, 0);
                    if (m_StartFalseMove)
                    {
                        m_StartFalseMove = false;
                        Vector2 _Temp = m_FalseMove;
                        m_FalseMove = m_CurrentPos;
                        m_CurrentPos = _Temp;
                    }else
                    {
                        m_InFalseMove = false;
                    }
                }
                else
                {
                    this.transform.position = new Vector3(this.transform.position.x + _V.x * UnityEngine.Time.deltaTime * 6.0f, this.transform.position.y, 0);
                }
            }
            else  if (_V.x < 0)
            {
                if (this.transform.position.x + _V.x * UnityEngine.Time.deltaTime * 6.0f < m_FalseMove.x)
                {
                    this.transform.position = new Vector3(m_FalseMove.x, this.transform.position.y, 0);
                    if (m_StartFalseMove)
                    {
                        m_StartFalseMove = false;
                        Vector2 _Temp = m_FalseMove;
                        m_FalseMove = m_CurrentPos;
                        m_CurrentPos = _Temp;
                    }else
                    {
                        m_InFalseMove = false;
                    }
                }
                else
                {
                    this.transform.position = new Vector3(this.transform.position.x + _V.x * UnityEngine.Time.deltaTime * 6.0f, this.transform.position.y, 0);
                }
            }
            
            if (_V.y > 0)
            {
                if (this.transform.position.y + _V.y * UnityEngine.Time.deltaTime * 6.0f > m_FalseMove.y)
                {
                    this.transform.position = new Vector3(this.transform.position.x, m_FalseMove.y, 0);
                    if (m_StartFalseMove)
                    {
                        m_StartFalseMove = false;
                        Vector2 _Temp = m_FalseMove;
                        m_FalseMove = m_CurrentPos;
                        m_CurrentPos = _Temp;
                    }else
                    {
                        m_InFalseMove = false;
                    }
                }
                else
                {
                    this.transform.position = new Vector3(this.transform.position.x, this.transform.position.y + _V.y * UnityEngine.Time.deltaTime * 6.0f, 0);
                }
            }

            else if (_V.y < 0)
            {
                if (this.transform.position.y + _V.y * UnityEngine.Time.deltaTime * 6.0f < m_FalseMove.y)
                {
                    this.transform.position = new Vector3(this.transform.position.x, m_FalseMove.y, 0);
                    if (m_StartFalseMove)
                    {
                        m_StartFalseMove = false;
                        Vector2 _Temp = m_FalseMove;
                        m_FalseMove = m_CurrentPos;
                        m_CurrentPos = _Temp;
                    }else
                    {
                        m_InFalseMove = false;
                    }
                }
                else
                {
                    this.transform.position = new Vector3(this.transform.position.x, this.transform.position.y + _V.y * UnityEngine.Time.deltaTime * 6.0f, 0);
                }
            }
        }

        /// <summary>
        /// This overload hides UnityEngine.Object's ==, so a gem compared with null uses only the
        /// plain reference check in OpEqual, and == means "matching type" rather than the same
        /// object.
        /// </summary>
        public static bool operator ==(Gem _LV, Gem _RV)
        {
            return OpEqual(_LV, _RV);
        }

        public static bool operator !=(Gem _LV, Gem _RV)
        {
            return !OpEqual( _LV, _RV);
        }
    }
}
