/*
 * Both buttons hide the end-of-game panel through LevelController; exiting also logs a message.
 */
using UnityEngine;

public class EndOfGamePanel : MonoBehaviour
{
    public void ContinueGame()
    {
        LevelController.Instance.SetEndOfGamePanelActive(false);
    }

    public void ExitToMainMenu()
    {
        Debug.Log("Выход в главное меню...");

        LevelController.Instance.SetEndOfGamePanelActive(false);
    }
}
