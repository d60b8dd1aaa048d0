using UnityEngine;

/// <summary>
/// A button that starts a given loadsequence
/// </summary>
[RequireComponent(typeof(UIButton))]
public class StartLoadSequenceButton : MonoBehaviour
{
    [SerializeField]
    private LoadSequencer _loadSequenceToStart;

    private void Start()
    {
        // Each press starts a fresh run, even while an earlier run is still going.
        GetComponent<UIButton>().OnPressed += StartLoadSequence;
    }

    private void StartLoadSequence(UIButton button)
    {
        _loadSequenceToStart.Load();
    }
}
