/*
 * Names the game's screen and play modes with explicit values from one to eight.
 */
namespace Assets.Script.Battle {
    public enum GameState
    {
        GS_IN_MAIN_MENU = 1,
        GS_IN_LOBBY = 2,
        GS_IN_GAME = 3,
        GS_IN_GAME_MENU = 4,
        GS_SHOW_RESULT = 5,
        GS_IN_DOCK = 6,
        GS_IN_ACHIVE = 7,
        GS_TUTORIAL = 8
    }
}
