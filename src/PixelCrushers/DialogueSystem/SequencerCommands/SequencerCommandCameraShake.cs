/*
 * Sequencer command that finds the first CameraController in the scene, starts a shake with
 * parameter 0 as time and parameter 1 as magnitude, and stops at once.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    public class SequencerCommandCameraShake : SequencerCommand
    {
        public void Start()
        {
            var cameraController = Object.FindObjectOfType<CameraController>();

            var time = GetParameterAsFloat(0);
            var magnitude = GetParameterAsFloat(1);
            
            cameraController.StartShake(time, magnitude);
            Stop();
        }
    }
}
