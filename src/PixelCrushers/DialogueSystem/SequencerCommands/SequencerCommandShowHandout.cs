using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    /// <summary>
    /// Sequencer command that takes a handout name, has the scene's HandoutLoader show that handout,
    /// and finishes at once.
    /// </summary>
    public class SequencerCommandShowHandout : SequencerCommand
    {
        public void Start()
        {
            // Throws if the scene holds no HandoutLoader.
            var handoutLoader = Object.FindObjectOfType<HandoutLoader>();

            handoutLoader.ShowHandout(GetParameter(0));
            Stop();
        }
    }
}
