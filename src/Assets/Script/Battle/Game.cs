/*
 * Holds one game state shared by all code, starting in the main menu.
 */
namespace Assets.Script.Battle
{
    public class Game
    {
      public static  GameState State = GameState.GS_IN_MAIN_MENU;
    }
}
