/*
 * Shows the object only while the current game mode matches the configured one. It subscribes in
 * Awake and applies the current mode in Start.
 */
using UnityEngine;

public class GamemodeEnabler : MonoBehaviour
{
    [SerializeField] private EScenetype _gamemode = EScenetype.MainMenu;

    private void Awake()
    {
        GamemodeChanger.Instance.OnChangedGamemode += ChangeGamemodeDisable;
    }

    private void OnDestroy()
    {
        GamemodeChanger.Instance.OnChangedGamemode -= ChangeGamemodeDisable;
    }

    private void Start()
    {
        // The old-mode argument is ignored by the handler, so MainMenu here is only a filler
        // value.
        ChangeGamemodeDisable(EScenetype.MainMenu, GamemodeChanger.Instance.CurrentGamemode);
    }

    /// <summary>
    /// Stays subscribed while inactive, so a later matching mode can turn the object back on.
    /// </summary>
    private void ChangeGamemodeDisable(EScenetype oldGamemode, EScenetype newGamemode)
    {
        if (_gamemode == newGamemode)
        {
            gameObject.SetActive(true);
            return;
        }
        gameObject.SetActive(false);
    }
}
