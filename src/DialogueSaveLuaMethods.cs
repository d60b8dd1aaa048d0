/*
 * While the component is enabled, exposes an AutoSave function to Dialogue System Lua that
 * forwards to CustomSaveSystem.AutoSave, which respects the auto-save setting.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class DialogueSaveLuaMethods : MonoBehaviour
{
    void OnEnable()
    {
        Lua.RegisterFunction(nameof(AutoSave), this, SymbolExtensions.GetMethodInfo(() => AutoSave()));
    }

    void OnDisable()
    {
        Lua.UnregisterFunction(nameof(AutoSave));
    }

    public void AutoSave()
    {
        CustomSaveSystem.AutoSave();
    }
}
