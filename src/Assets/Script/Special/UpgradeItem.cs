/*
 * A shop entry for an upgrade or consumable. It shows level and next-level values, the price and a
 * fading Yes/No confirm cover, and greys itself out when it can't be bought. On confirmation it
 * charges the DataHandler and applies its effect. SetHandler must come before Load or any
 * purchase, because pricing, saving and effects all go through m_Handler. Click drives the flow: a
 * first tap calls Select, whose cover Update fades in, then a "Yes" tap buys and a "No" tap fades
 * the cover out. The numeric value of Type picks the purchase rule: below 100 it is a one-off buy,
 * and from 100 up it is a levelled upgrade tracked by the Lvls markers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Assets.Script.Battle;
using Assets.Script.Tools;

namespace Assets.Script.Special
{
    public class UpgradeItem : ListItem
    {
        /// <summary>
        /// Current price. Each purchase raises it by PriceOverhead and then grows the overhead by
        /// half, so 1000 with overhead 100 becomes 1100, then 1250, then 1475.
        /// </summary>
        public int                  Price = 1000;
        public float                PriceOverhead = 100;
        public float                Value = 1;
        public UpgradeType          Type;
        /// <summary>
        /// When set, displayed values are multiplied by 100 and shown with a percent sign.
        /// </summary>
        public bool                 InPurcent = true;
        //---------Описание--------------
        public EasyFontTextMesh     LvlVal;
        public EasyFontTextMesh     NextLvlVal;
        public EasyFontTextMesh     PriceLable;

        public Transform            BuyBG;
        public Transform            YesBtn;
        public Transform            NoBtn;
        public Transform            BackGround;
        public Transform            Icon;
        //----------- Уровни-------------
        public List<Transform>      Lvls;
        public Texture2D            Lvl_Enable;
        public Texture2D            Lvl_Un_Enable;
        public Shader               GrayShader;
        public Shader               ColorShader;
        //------------------------------

        private DataHandler         m_Handler;
        private bool                m_Lock = false;
        private bool                m_Bought = false;
        private bool                m_EnableToBuy = true;
        /// <summary>
        /// The item whose confirm cover was opened last, shared by every item so that opening one
        /// starts closing the previous one.
        /// </summary>
        private static UpgradeItem  s_PrivItem = null;
        /// <summary>
        /// Copy of the inspector price taken in Start and restored by Reset.
        /// </summary>
        public int                  m_OrigPrice = 1000;
        public float                m_OrigPriceOverhead = 100f;
        //m_Select: 1 - восхождение, -1 - спуск
        private int                 m_Select = 0;
        /// <summary>
        /// Number of levels bought, from 0 up to Lvls.Count.
        /// </summary>
        private int                 m_CuurentLvl = 0;
        public void Start()
        {
            m_OrigPrice = Price;
            m_OrigPriceOverhead = PriceOverhead;
        }
        public void Reset()
        {
            Price = m_OrigPrice;
            PriceOverhead = m_OrigPriceOverhead;
            // m_Bought is cleared before Unlock because Unlock does nothing while the item counts
            // as bought.
            m_Bought = false;
            Unlock();
            m_CuurentLvl = 0;
            foreach (Transform item in Lvls)
            {
                item.renderer.material.mainTexture = Lvl_Un_Enable;
            }
        }
        /// <summary>
        /// Rebuilds state from a save; SetHandler must already have run, since SetBought and the
        /// affordability check both use m_Handler.
        /// </summary>
        public void Load(UpgradeSave _Save)
        {
            if (_Save.Bought)
            {
                SetBought();
            }
            Price = _Save.Cost;
            PriceOverhead = _Save.CostOverhead;
            m_CuurentLvl = 0;
            foreach (Transform item in Lvls)
            {
                item.renderer.material.mainTexture = Lvl_Un_Enable;
            }
            // Each saved level lights its marker and applies the effect once more, so handler
            // stats are rebuilt by replaying the purchases; Lvls needs at least _Save.Lvl entries.
            for (int i = 0; i < _Save.Lvl; i++)
            {
                Transform item = Lvls[i];
                item.renderer.material.mainTexture = Lvl_Enable;
                m_CuurentLvl++;
                ApplyEffect();
            }
            if (_Save.Locked)
            {
                // A locked item gets its effect applied one extra time before it is locked.
                ApplyEffect();
                Lock();
            }
            UpdatePrice();
            EnableToBy(m_Handler.Money());
        }
        public void Lock()
        {
            // Uses the same green tint as a bought item.
            m_Lock = true;
            Color l_GreenColor = new Color(0.6f, 1f, 0.6f, 1f);
            this.BackGround.renderer.material.color = l_GreenColor;
            this.Icon.renderer.material.color = l_GreenColor;
        }
        public void Unlock()
        {
            if (m_Bought)
                return; 
            m_Lock = false;
            this.BackGround.renderer.material.color = Color.white;
            this.Icon.renderer.material.color = Color.white;
        }
        public void Update()
        {
            UpdateBuyCover();
        }
        public void SetHandler(DataHandler _Handler)
        {
            m_Handler = _Handler;
            UpdatePrice();
        }
        /// <summary>
        /// Index of the last '@' in the localized level text; -1 means the template has not been
        /// read yet.
        /// </summary>
        int AtLocationLVL = -1;
        int AtLocationNextLVL = -1;
        private void UpdatePrice()
        {
            // On the first call the labels are localized and the '@' position is recorded; later
            // calls reuse it, so the translated template must contain '@'.
            if (AtLocationLVL < 0)
            {
                if (LvlVal != null)
                {
                    LvlVal.GetComponent<AutoLocal>().Localize();
                }
                if (NextLvlVal != null)
                {
                    NextLvlVal.GetComponent<AutoLocal>().Localize();
                }
                if (LvlVal != null)
                {
                    AtLocationLVL = LvlVal.Text.LastIndexOf('@');
                }
                if (NextLvlVal != null)
                {
                    AtLocationNextLVL = NextLvlVal.Text.LastIndexOf('@');
                }
            }

            //виртуальный уровень (upgrade, purchase)
            int l_VirtualLvl = 1;
            // Levelled upgrades show the level they are about to reach: with 2 of 5 levels bought
            // the shown level is 3, and at the maximum it stays at 5.
            if ((int)Type > 100)
            {
                if (m_CuurentLvl < Lvls.Count)
                    l_VirtualLvl = m_CuurentLvl + 1;
                else
                    l_VirtualLvl = m_CuurentLvl;
            }

            // An item without level markers never shows MAX.
            if (m_CuurentLvl < Lvls.Count || Lvls.Count == 0)
                PriceLable.Text = Price.ToString() + "$";
            else
                PriceLable.Text = "MAX";
            

            if (LvlVal != null)
            {
                // Cutting at '@' drops the marker and the previous number, keeping the label text
                // in front of it.
                LvlVal.Text = LvlVal.Text.Remove(AtLocationLVL);
            }
            if (NextLvlVal != null)
            {
                NextLvlVal.Text = NextLvlVal.Text.Remove(AtLocationNextLVL);
            }

            if (LvlVal != null)
            {
                // Example: Value 0.1 at shown level 3 gives "30%", and the next-level field shows
                // "40%".
                if (InPurcent)
                    LvlVal.Text += ((int)(Value * l_VirtualLvl * 100)).ToString() + "%";
                else
                    LvlVal.Text += ((int)(Value * l_VirtualLvl)).ToString();
            }
            if (NextLvlVal != null)
            {
                // Shown only while m_CuurentLvl is below Lvls.Count - 1; with 5 markers and 4
                // bought, the shown level is already the last one, so the field is hidden.
                if(m_CuurentLvl < Lvls.Count - 1)
                {
                    NextLvlVal.gameObject.SetActive(true);
                    if(InPurcent)
                        NextLvlVal.Text += ((int)(Value * (l_VirtualLvl + 1) * 100)).ToString() + "%";
                    else
                        NextLvlVal.Text += ((int)(Value * (l_VirtualLvl + 1))).ToString();
                }
                else
                {
                    // The trailing space keeps the text longer than the cut index, so the next
                    // Remove stays within the string.
                    NextLvlVal.Text += " ";
                    NextLvlVal.gameObject.SetActive(false);
                }
            }
        }
        /// <summary>
        /// Opens this item's confirm cover and starts closing whichever item had it open before.
        /// </summary>
        public void Select()
        {
            if (s_PrivItem != null && s_PrivItem != this)
                s_PrivItem.Deselect();
            m_Select = 1;
            s_PrivItem = this;
        }
        public void Deselect()
        {
            m_Select = -1;
        }
        public void UpdateBuyCover()
        {
            // Alpha moves 4 units per second, so a full open or close takes a quarter second;
            // m_Select returns to 0 at either end so the fade stops.
            if (m_Select != 0)
            {
                // Clamping drops any overshoot from the previous frame before stepping.
                float l_Alpha = Mathf.Clamp(BuyBG.renderer.material.color.a, 0, 1);
                l_Alpha += m_Select * Time.deltaTime * 4;
                if(l_Alpha > 0)
                {
                    BuyBG.gameObject.SetActive(true);
                    YesBtn.gameObject.SetActive(true);
                    NoBtn.gameObject.SetActive(true);
                    BuyBG.renderer.material.color = new Color(1f, 1f, 1f, l_Alpha);
                    YesBtn.renderer.material.color = new Color(1f, 1f, 1f, l_Alpha);
                    NoBtn.renderer.material.color = new Color(1f, 1f, 1f, l_Alpha);
                    if (l_Alpha >= 1)
                        m_Select = 0;
                }
                else
                {
                    // At zero alpha the cover and both buttons are deactivated, not just left
                    // transparent.
                    m_Select = 0;
                    BuyBG.gameObject.SetActive(false);
                    YesBtn.gameObject.SetActive(false);
                    NoBtn.gameObject.SetActive(false);
                }
            }
        }
        /// <summary>
        /// Refreshes the labels, picks the colour or grey shader, and stores whether the item may
        /// be bought. Buying needs enough money, a free level or a one-off type, and an item that
        /// is neither locked nor bought. The return value tests only the money.
        /// </summary>
        public bool EnableToBy(int _Money)
        {
            UpdatePrice();

            BackGround.renderer.material.shader = GrayShader;
   
            if (_Money >= Price && (m_CuurentLvl < Lvls.Count || (int)Type < 100) && !m_Lock && !m_Bought)
            {
                BackGround.renderer.material.shader = ColorShader;
                Icon.renderer.material.shader = ColorShader;
                m_EnableToBuy = true;
            }
            else
            {
                BackGround.renderer.material.shader = GrayShader;
                Icon.renderer.material.shader = GrayShader;
                m_EnableToBuy = false;
            }

            return _Money >= Price;
        }
        /// <summary>
        /// The tag of the tapped transform picks the action: "Yes" buys when buying is allowed,
        /// "No" closes the cover, and any other tap on a buyable item opens it.
        /// </summary>
        public override void Click(Transform _Select)
        {
            if (m_EnableToBuy && _Select.tag == "Yes")
            {
                // Types below 100 are one-off purchases; the consumable types also add to the
                // dock's stock.
                if ((int)Type < 100)
                {
                    //Купили
                    if (Type == UpgradeType.UT_BUY_HUMMER)
                    {
                        m_Handler.Dock.Conditions.HummerCount++;
                    }
                    if (Type == UpgradeType.UT_BUY_BOMB)
                    {
                        m_Handler.Dock.Conditions.BombCount++;
                    }
                    if (Type == UpgradeType.UT_BUY_LIGHTNING)
                    {
                        m_Handler.Dock.Conditions.LightningCount++;
                    }
                    m_Handler.BuyUpdate(Price);
                    ApplyEffect();
                    Price += (int)PriceOverhead;
                    PriceOverhead *= 1.5f;
                    UpdatePrice();

                    //После покупки делаем заблокированным
                    if((int)Type < 30)
                    {
                        // EnableToBy(0) greys the item out and Lock then blocks later purchases;
                        // types 30 to 49 instead become permanently bought, and types 50 to 99
                        // stay on sale at the higher price.
                        EnableToBy(0);
                        Lock();
                    }
                    else if((int)Type >= 30 && (int)Type < 50)
                    {
                        SetBought();
                    }

                    m_Handler.TrySave();
            
                }
                else
                {
                    // Levelled upgrades buy one level per confirmed tap until every marker is lit.
                    if (m_CuurentLvl < Lvls.Count)
                    {
                        m_Handler.BuyUpdate(Price);
                        m_Handler.AchivControl.Statistic.UpgradesBought++;
                        // More than 89 level purchases in total, that is the 90th, unlocks the
                        // achievement.
                        if (m_Handler.AchivControl.Statistic.UpgradesBought > 89)
                            m_Handler.AchivControl.UnlockAchivement("Master Of Upgrades");
                        ApplyEffect();
                        Price += (int)PriceOverhead;
                        PriceOverhead *= 1.5f;
                        Lvls[m_CuurentLvl].renderer.material.mainTexture = Lvl_Enable;
                        m_CuurentLvl++;
                        UpdatePrice();
                        EnableToBy(m_Handler.Money());
                        // At the last level the item is greyed and disabled even if the player
                        // could still pay.
                        if (m_CuurentLvl >= Lvls.Count)
                        {
                            BackGround.renderer.material.shader = GrayShader;
                            Icon.renderer.material.shader = GrayShader;
                            m_EnableToBuy = false;
                        }
                    }
                }
                Deselect();
            }
            else if (_Select.tag == "No")
            {
                Deselect();
            }
            else if (m_EnableToBuy)
            {
                Select();
            }
        }
        /// <summary>
        /// Marks the item permanently bought, tints it green and reports its type to the handler;
        /// Unlock has no effect afterwards.
        /// </summary>
        private void SetBought()
        {
            m_Bought = true;
            Color l_GreenColor = new Color(0.6f, 1f, 0.6f, 1f);
            this.BackGround.renderer.material.color = l_GreenColor;
            this.Icon.renderer.material.color = l_GreenColor;
            m_Handler.Bought(Type);
        }
        /// <summary>
        /// Applies one purchase or one level of the effect chosen by Type, mostly by passing Value
        /// to a DataHandler method. Counts and step values are truncated to int. A type with no
        /// case throws ArgumentOutOfRangeException.
        /// </summary>
        public void ApplyEffect()
        {
            switch (Type)
            {
                case UpgradeType.UT_NON:
                    break;
                case UpgradeType.UT_DAYLY_INC_HARVEST:
                    m_Handler.IncHarvest(Value);
                    break;
                case UpgradeType.UT_INC_SECURITY:
                    m_Handler.IncSecurity(Value);
                    break;
                case UpgradeType.UT_INC_RELATIONSHIPS:
                    m_Handler.IncRelationship(Value);
                    break;
                case UpgradeType.UT_INC_DRINC:
                    m_Handler.IncDrincPower(Value);
                    break;
                case UpgradeType.UT_DAYLY_INC_STEPS:
                    m_Handler.IncStepsDayly((int)Value);
                    break;
                case UpgradeType.UT_DAYLY_INC_FUN:
                    m_Handler.IncFun(Value);
                    break;
                case UpgradeType.UT_DAYLY_AD:
                    m_Handler.Advertisement(Value);
                    break;
                case UpgradeType.UT_DAYLY_MAFIA:
                    // The mafia upgrade resets the event and clears its conditions instead of
                    // using Value.
                    m_Handler.UpdateEvent(0);
                    m_Handler.SetEventConditions(EventConditions.EC_NONE);
                    break;
                case UpgradeType.UT_DEC_ICE:
                    m_Handler.DecIce((int)Value);
                    break;
                case UpgradeType.UT_INC_STEPS:
                    m_Handler.StepsCount += (int)Value;
                    break;
                case UpgradeType.UT_INC_VOLUME:
                    m_Handler.MaxCount += (int)Value;
                    break;
                case UpgradeType.UT_INC_CHARISMA:
                    m_Handler.IncCharisma(Value);
                    break;
                case UpgradeType.UT_INC_COCTAIL_COST:
                    m_Handler.IncCoctailCost(Value);
                    break;
                case UpgradeType.UT_INC_COCTAIL_EFFECT:
                    m_Handler.IncCoctailEffect(Value);
                    break;
                case UpgradeType.UT_BUY_HUMMER:
                    // Consumables add to the static cast counts of the spell classes and refresh
                    // their displayed text.
                    Hummer.CastCount += (int)Value;
                    Hummer.UpdateText();
                    break;
                case UpgradeType.UT_BUY_BOMB:
                    Bomb.CastCount += (int)Value;
                    Bomb.UpdateText();
                    break;
                case UpgradeType.UT_BUY_LIGHTNING:
                    Lightning.CastCount += (int)Value;
                    Lightning.UpdateText();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        public bool Bought()
        {
            return m_Bought;
        }
        public int CurrentLvl()
        {
            return m_CuurentLvl;
        }
        public int Cost()
        {
            return Price;
        }
        public float CostOverhead()
        {
            return PriceOverhead;
        }
        public bool IsLocked()
        {
            return m_Lock;
        }
    }
}
