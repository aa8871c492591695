/*
 * Lets a fade component report whether its animation is still running.
 */
namespace Assets.Script.Tools
{
    interface IBusy
    {
        bool Busy();
    }
}
