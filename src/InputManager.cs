/*
 * Gives scene-wide static access for enabling or disabling input actions by map and action enum,
 * backed by a serialized dictionary from maps to per-action references. The first instance to
 * Awake becomes the static _instance that every static method uses. A later instance only logs an
 * error, and OnDestroy resets the static reference. Toggling a whole map raises
 * OnInputActionMapEnabled, while single-action and enable-all changes do not.
 */
using Peldedex.Logs;
using UnityEngine;
using UnityEngine.InputSystem;

public class InputManager : MonoBehaviour
{
    [SerializeField] private InputActionMapToInputActionDictionary _actionMaps;
    public InputActionMapToInputActionDictionary ActionMaps => _actionMaps;

    public InputActionMapEnabledEvent OnInputActionMapEnabled;
    
    private static InputManager _instance;
    
    private void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
            return;
        }

        this.PostError("Make sure there is only one InputManager per scene");
    }

    private void OnDestroy()
    {
        _instance = null;
    }

    /// <summary>
    /// These static calls dereference _instance directly and need a live instance. The subscribe
    /// methods below check for null and do nothing without one.
    /// </summary>
    public static void EnableAll(bool enable)
    {
        _instance.InternalEnableAll(enable);
    }

    public static void EnableActionMap(bool enable, EInputActionMap actionMap)
    {
        _instance.InternalEnableActionMap(enable, actionMap);
    }
    
    public static void EnableInputAction(bool enable, EInputActionMap actionMap, EInputAction inputAction)
    {
        _instance.InternalEnableInputAction(enable, actionMap, inputAction);
    }

    public static InputActionReference GetActionReference(EInputActionMap actionMap, EInputAction inputAction)
    {
        return _instance.InternalGetActionReference(actionMap, inputAction);
    }

    public static void SubscribeToEnableActionMap(InputActionMapEnabledEvent listener)
    {
        if (_instance != null)
        {
            _instance.OnInputActionMapEnabled += listener;
        }
    }

    public static void UnsubscribeFromEnableActionMap(InputActionMapEnabledEvent listener)
    {
        if (_instance != null)
        {
            _instance.OnInputActionMapEnabled -= listener;
        }
    }

    private InputActionReference InternalGetActionReference(EInputActionMap actionMap, EInputAction inputAction)
    {
        if(HasActionReference(actionMap, inputAction))
        {
            return _actionMaps[actionMap][inputAction];
        }
        
        // A missing map or action logs an error and yields null, so callers must handle null.
        this.PostError("No input action defined for {0} with action {1}", actionMap, inputAction);
        return null;
    }

    private void InternalEnableActionMap(bool enable, EInputActionMap actionMap)
    {
        // An unknown map is ignored silently and raises no event.
        if (!_actionMaps.ContainsKey(actionMap))
        {
            return;
        }
            
        foreach (var inputActionPair in _actionMaps[actionMap])
        {
            if (enable)
            {
                inputActionPair.Value.action.Enable();
            }
            else
            {
                inputActionPair.Value.action.Disable();
            }
        }
        
        // Raised after every action in the map has been toggled.
        OnInputActionMapEnabled?.Invoke(actionMap, enable);
    }

    private void InternalEnableInputAction(bool enable, EInputActionMap actionMap, EInputAction inputAction)
    {
        if(!HasActionReference(actionMap, inputAction))
        {
            return;
        }
        
        if (enable)
        {
            _actionMaps[actionMap][inputAction].action.Enable();
        }
        else
        {
            _actionMaps[actionMap][inputAction].action.Disable();
        }
    }

    private void InternalEnableAll(bool enable)
    {
        // Walks every map and action but raises no event.
        foreach (var actionMap in _actionMaps)
        {
            foreach (var inputActionPair in actionMap.Value)
            {
                if (enable)
                {
                    inputActionPair.Value.action.Enable();
                }
                else
                {
                    inputActionPair.Value.action.Disable();
                }
            }
        }
    }

    private bool HasActionReference(EInputActionMap actionMap, EInputAction inputAction)
    {
        if(_actionMaps.ContainsKey(actionMap) && _actionMaps[actionMap].ContainsKey(inputAction))
        {
            return true;
        }
        
        return false;
    }

    public delegate void InputActionMapEnabledEvent(EInputActionMap map, bool enabled);
}
