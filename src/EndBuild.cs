/*
 * Holds inspector references to a dialogue helper, an end-game load sequencer and a thank-you
 * window, and has no behaviour.
 */
using UnityEngine;

public class EndBuild : MonoBehaviour
{
    [SerializeField] private DialogueEntryHelper _dialogueEntryHelper = null;
    [SerializeField] private LoadSequencer _endGame = null;
    [SerializeField] private GameObject _thankYouWindow = null;
}
