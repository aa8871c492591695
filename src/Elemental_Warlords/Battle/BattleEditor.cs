/*
 * A Battle variant that turns off random locks and covers and makes Update do nothing, while Init
 * keeps the base setup.
 */
namespace Elemental_Warlords.Battle
{
    class BattleEditor : Battle
    {
        public BattleEditor() { }

        public override bool RandomeLock() { return false; }
        public override bool RandomeCover() { return false; }

        public override void Init(Field _Field)
        {
            base.Init(_Field);
        }

        public override void Update() { }
    }
}
