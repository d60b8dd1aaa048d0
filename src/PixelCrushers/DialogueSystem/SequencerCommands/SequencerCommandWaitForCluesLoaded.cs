/*
 * Sequencer command that keeps running until the scene's ClueLoader raises OnLoadComplete, or
 * stops at once when none exists; OnDestroy unsubscribes so a destroyed command is not called
 * back.
 */
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    public class SequencerCommandWaitForCluesLoaded : SequencerCommand
    {
        private ClueLoader _clueLoader;
        
        public void Start()
        {
            _clueLoader = Object.FindObjectOfType<ClueLoader>();

            if (_clueLoader != null)
            {
                _clueLoader.OnLoadComplete += Stop;
            }
            else
            {
                Stop();
            }
        }

        public void OnDestroy()
        {
            if (_clueLoader != null)
            {
                _clueLoader.OnLoadComplete -= Stop;
            }
        }
        
    }
}
