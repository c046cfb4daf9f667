/*
 * Enumerates the app's screen and match states, from main menu dialogs through waiting for games,
 * invitations and rematches, to duel and practice play.
 */
namespace OneLineDrawingDuel.Model
{
    public enum GAMESTATE
    {
        NONE,
        MAIN_MENU,
        MAIN_MENU_USERS_LIST,
        MAIN_MENU_HIGHSCORE,
        MAIN_MENU_PROFILE_EDIT,
        MAIN_MENU_ASK_SWITCH_USER,
        GAME_WAITING_NEW_GAME,
        GAME_WAITING_REMATCH,
        GAME_WAITING_INVITATION,
        GAME_WAITING_INVITED_ACCEPTED,
        GAME_WAITING_INVITED_ASK_GAME,
        GAME_WAITING_INVITED_ASK_GAME_GAMEPLAY,
        GAME,
        GAME_PRACTICE,
        GAME_PRACTICE_COUNTDOWN,
        GAME_PRACTICE_FINISHED,
        GAME_ASK_REMATCH
    }
}
