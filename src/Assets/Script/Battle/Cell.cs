/*
 * Groups a gem, a base and an optional cover into one board cell, scales all three together and
 * removes their locks one layer at a time.
 */
namespace Assets.Script.Battle
{
    public class Cell
    {
        public Gem CellGem;
        public Base CellBase;
        public Cover CellCover;

        public Cell()
        {

        }
        public void SetSize(float _Size)
        {
            // The size is reduced by 0.05 and then multiplied by 0.1, so a size of 1 gives a scale
            // of 0.095 on each axis.
            _Size -= 0.05f;
            CellGem.transform.localScale = new UnityEngine.Vector3(0.1f * _Size, 0.1f * _Size, 0.1f * _Size);
            CellBase.transform.localScale = new UnityEngine.Vector3(0.1f * _Size, 0.1f * _Size, 0.1f * _Size);
            if (CellCover != null)
                CellCover.transform.localScale = new UnityEngine.Vector3(0.1f * _Size, 0.1f * _Size, 0.1f * _Size);
        }
        public bool IsLocked()
        {
            // A cell may have no cover, as in SetSize.
            return (CellCover != null && CellCover.IsLocked()) || CellGem.IsLocked();
        }
        public void Unlock()
        {
            // Each call removes one layer only: the cover is unlocked first, and the gem is
            // reached only once the cover is absent or no longer locked.
            if (CellCover != null && CellCover.IsLocked())
            {
                CellCover.Unlock();
            }
            else if (CellGem.IsLocked())
            {
                CellGem.Unlock();
            }
        }
    }
}
