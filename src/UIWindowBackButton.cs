/*
 * Goes back one window on button press. It acts only when the main canvas stack has a top window
 * whose alpha group is missing or fully opaque.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem;

[RequireComponent(typeof(UIButton))]
public class UIWindowBackButton : MonoBehaviour
{
    private UIButton _uiButton;

    private void Awake()
    {
        _uiButton = GetComponent<UIButton>();
        _uiButton.OnPressed += BackWindow;
    }

    private void BackWindow(UIButton button)
    {
        UIWindowStack mainWindowStack = UICanvas.GetCanvasWindowStack(ECanvasType.Main);
        if(mainWindowStack != null && mainWindowStack.TopWindow != null)
        {
            if(mainWindowStack.TopWindow.AlphaGroup == null)
            {
                UIWindow.Back();
            }
            else if(mainWindowStack.TopWindow.AlphaGroup.Alpha >= 1f)
            {
                UIWindow.Back();
            }
        }
    }
}
