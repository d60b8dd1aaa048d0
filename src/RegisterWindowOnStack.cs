/*
 * At Start, pushes this object's UIWindow onto the nearest UIWindowStack on it or its parents,
 * hiding the windows already on that stack.
 */
using UnityEngine;

[RequireComponent(typeof(UIWindow))]
public class RegisterWindowOnStack : MonoBehaviour
{
    #region Fields

    private UIWindow _window;

    #endregion

    #region MonoBehaviour

    private void Awake()
    {
        _window = GetComponent<UIWindow>();
    }

    private void Start()
    {
        _window.GetComponentInParent<UIWindowStack>().AddToStack(_window, true);
    }
  	#endregion
}
