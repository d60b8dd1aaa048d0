// Stands in for the Input System's LowLevel namespace (nothing from it is called; InputState keeps the namespace that src/'s using names).
namespace UnityEngine.InputSystem.LowLevel
{
    public static class InputState
    {
    }
}
