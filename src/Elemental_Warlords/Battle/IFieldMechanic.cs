/*
 * Contract for a mechanic that Init binds to a Field and that Update then advances.
 */
using Assets.Script.Battle;

namespace Elemental_Warlords.Battle
{
    internal interface IFieldMechanic
    {
        void Init(Field _Field);
        void Update();
    }

}
