// Stands in for the Input System's LowLevel namespace (only the input clock: nothing from it is called).
namespace UnityEngine.InputSystem.LowLevel
{
    public static class InputState
    {
        /// <summary>The input clock: the engine's realtime in seconds.</summary>
        public static double currentTime
        {
            get { return Time.realtimeSinceStartup; }
        }
    }
}
