/*
 * Exposes Application.Quit as a public method that quits the running application.
 */
using UnityEngine;

public class QuitGameButton : MonoBehaviour
{
    public void QuitGame()
    {
        Application.Quit();
    }
}
