// Stands in for the Input System's InputActionMap, InputActionAsset, InputActionReference and the setup extensions (AddActionMap, AddAction).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    /// <summary>A named group of actions, enabled and disabled together.</summary>
    [Serializable]
    public sealed class InputActionMap : IEnumerable<InputAction>, IDisposable
    {
        [SerializeField] private string m_Name;
        [SerializeField] private string m_Id;
        [SerializeField] internal List<InputAction> m_Actions = new List<InputAction>();

        [NonSerialized] internal InputActionAsset _asset;

        public InputActionMap() : this(null)
        {
        }

        public InputActionMap(string name)
        {
            m_Name = name ?? "";
            m_Id = Guid.NewGuid().ToString();
        }

        public string name
        {
            get { return m_Name; }
        }

        public Guid id
        {
            get { return new Guid(m_Id); }
        }

        public InputActionAsset asset
        {
            get { return _asset; }
        }

        public IReadOnlyList<InputAction> actions
        {
            get
            {
                Relink();
                return m_Actions.AsReadOnly();
            }
        }

        /// <summary>True while any of its actions is enabled.</summary>
        public bool enabled
        {
            get
            {
                foreach (InputAction action in m_Actions)
                {
                    if (action.enabled)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>Raised after each started/performed/canceled of any of its actions.</summary>
        public event Action<InputAction.CallbackContext> actionTriggered;

        /// <summary>The action with this name or id; throws KeyNotFoundException if there is none.</summary>
        public InputAction this[string actionNameOrId]
        {
            get
            {
                InputAction action = FindAction(actionNameOrId);
                if (action == null)
                {
                    throw new KeyNotFoundException("Cannot find action '" + actionNameOrId + "' in map '" + m_Name + "'");
                }
                return action;
            }
        }

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            Relink();
            foreach (InputAction action in m_Actions)
            {
                if (Matches(action.name, action.id, actionNameOrId))
                {
                    return action;
                }
            }
            if (throwIfNotFound)
            {
                throw new ArgumentException("No action '" + actionNameOrId + "' in map '" + m_Name + "'", nameof(actionNameOrId));
            }
            return null;
        }

        public void Enable()
        {
            Relink();
            if (AllEnabled())
            {
                return;
            }
            foreach (InputAction action in m_Actions)
            {
                action.EnableInternal();
            }
            InputSystem.NotifyActionChange(this, InputActionChange.ActionMapEnabled);
        }

        /// <summary>Disables every action (actions in progress are canceled).</summary>
        public void Disable()
        {
            if (!enabled)
            {
                return;
            }
            foreach (InputAction action in m_Actions.ToArray())
            {
                action.DisableInternal();
            }
            InputSystem.NotifyActionChange(this, InputActionChange.ActionMapDisabled);
        }

        public void Dispose()
        {
            foreach (InputAction action in m_Actions)
            {
                action.Dispose();
            }
        }

        public IEnumerator<InputAction> GetEnumerator()
        {
            return actions.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override string ToString()
        {
            return _asset != null ? _asset.name + ":" + m_Name : m_Name;
        }

        internal void RaiseActionTriggered(InputAction.CallbackContext context)
        {
            InputAction.Invoke(actionTriggered, context);
        }

        internal InputAction AddActionInternal(InputAction action)
        {
            m_Actions.Add(action);
            action._actionMap = this;
            return action;
        }

        /// <summary>Re-points the actions at this map (after the serializer copied it).</summary>
        internal void Relink()
        {
            foreach (InputAction action in m_Actions)
            {
                action._actionMap = this;
            }
        }

        private bool AllEnabled()
        {
            if (m_Actions.Count == 0)
            {
                return false;
            }
            foreach (InputAction action in m_Actions)
            {
                if (!action.enabled)
                {
                    return false;
                }
            }
            return true;
        }

        internal static bool Matches(string name, Guid id, string nameOrId)
        {
            if (string.IsNullOrEmpty(nameOrId))
            {
                return false;
            }
            if (string.Equals(name, nameOrId, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            string trimmed = nameOrId.Trim('{', '}');
            return Guid.TryParse(trimmed, out Guid parsed) && parsed == id;
        }
    }

    /// <summary>An asset holding action maps.</summary>
    public class InputActionAsset : ScriptableObject, IEnumerable<InputAction>
    {
        [SerializeField] internal List<InputActionMap> m_ActionMaps = new List<InputActionMap>();

        public IReadOnlyList<InputActionMap> actionMaps
        {
            get
            {
                Relink();
                return m_ActionMaps.AsReadOnly();
            }
        }

        public bool enabled
        {
            get
            {
                foreach (InputActionMap map in m_ActionMaps)
                {
                    if (map.enabled)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>The action "map/action", or the first action of that name (or id) in any map; throws KeyNotFoundException if there is none.</summary>
        public InputAction this[string actionNameOrId]
        {
            get
            {
                InputAction action = FindAction(actionNameOrId);
                if (action == null)
                {
                    throw new KeyNotFoundException("Cannot find action '" + actionNameOrId + "' in '" + name + "'");
                }
                return action;
            }
        }

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            Relink();
            foreach (InputActionMap map in m_ActionMaps)
            {
                if (InputActionMap.Matches(map.name, map.id, nameOrId))
                {
                    return map;
                }
            }
            if (throwIfNotFound)
            {
                throw new ArgumentException("No action map '" + nameOrId + "' in '" + name + "'", nameof(nameOrId));
            }
            return null;
        }

        /// <summary>Finds "map/action", or an action name or id in any map.</summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            Relink();
            InputAction found = null;
            if (!string.IsNullOrEmpty(actionNameOrId))
            {
                int slash = actionNameOrId.IndexOf('/');
                if (slash > 0)
                {
                    InputActionMap map = FindActionMap(actionNameOrId.Substring(0, slash));
                    found = map?.FindAction(actionNameOrId.Substring(slash + 1));
                }
                else
                {
                    foreach (InputActionMap map in m_ActionMaps)
                    {
                        found = map.FindAction(actionNameOrId);
                        if (found != null)
                        {
                            break;
                        }
                    }
                }
            }
            if (found == null && throwIfNotFound)
            {
                throw new ArgumentException("No action '" + actionNameOrId + "' in '" + name + "'", nameof(actionNameOrId));
            }
            return found;
        }

        public void Enable()
        {
            foreach (InputActionMap map in actionMaps)
            {
                map.Enable();
            }
        }

        public void Disable()
        {
            foreach (InputActionMap map in actionMaps)
            {
                map.Disable();
            }
        }

        public IEnumerator<InputAction> GetEnumerator()
        {
            foreach (InputActionMap map in actionMaps)
            {
                foreach (InputAction action in map.actions)
                {
                    yield return action;
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal void Relink()
        {
            foreach (InputActionMap map in m_ActionMaps)
            {
                map._asset = this;
                map.Relink();
            }
        }
    }

    /// <summary>An asset pointing at one action (of an InputActionAsset, or a loose action given to Create/Set).</summary>
    public class InputActionReference : ScriptableObject
    {
        [SerializeField] private InputActionAsset m_Asset;
        [SerializeField] private string m_ActionId;

        [NonSerialized] private InputAction _action;

        public InputActionAsset asset
        {
            get { return m_Asset; }
        }

        public InputAction action
        {
            get
            {
                if (_action == null && m_Asset != null && !string.IsNullOrEmpty(m_ActionId))
                {
                    _action = m_Asset.FindAction(m_ActionId);
                }
                return _action;
            }
        }

        /// <summary>Points at the action (which may belong to an asset or stand alone).</summary>
        public void Set(InputAction action)
        {
            _action = action;
            m_Asset = action?.actionMap?.asset;
            m_ActionId = action?.id.ToString();
            name = action == null ? "" : action.ToString();
        }

        public void Set(InputActionAsset asset, string mapName, string actionName)
        {
            if (asset == null)
            {
                throw new ArgumentNullException(nameof(asset));
            }
            InputActionMap map = asset.FindActionMap(mapName, true);
            Set(map.FindAction(actionName, true));
        }

        public static InputActionReference Create(InputAction action)
        {
            if (action == null)
            {
                return null;
            }
            var reference = CreateInstance<InputActionReference>();
            reference.Set(action);
            return reference;
        }

        public InputAction ToInputAction()
        {
            return action;
        }

        public static implicit operator InputAction(InputActionReference reference)
        {
            return ReferenceEquals(reference, null) ? null : reference.action;
        }

        public override string ToString()
        {
            return action != null ? action.ToString() : base.ToString();
        }
    }

    /// <summary>Building action maps and actions in code, as the Input System's extension methods do.</summary>
    public static class InputActionSetupExtensions
    {
        public static InputActionMap AddActionMap(this InputActionAsset asset, string name)
        {
            if (asset == null)
            {
                throw new ArgumentNullException(nameof(asset));
            }
            if (asset.FindActionMap(name) != null)
            {
                throw new InvalidOperationException("An action map called '" + name + "' already exists in '" + asset.name + "'");
            }
            var map = new InputActionMap(name);
            asset.AddActionMap(map);
            return map;
        }

        public static void AddActionMap(this InputActionAsset asset, InputActionMap map)
        {
            if (asset == null)
            {
                throw new ArgumentNullException(nameof(asset));
            }
            if (map == null)
            {
                throw new ArgumentNullException(nameof(map));
            }
            asset.m_ActionMaps.Add(map);
            map._asset = asset;
        }

        public static InputAction AddAction(this InputActionMap map, string name, InputActionType type = default, string binding = null,
            string interactions = null, string processors = null, string groups = null, string expectedControlType = null)
        {
            if (map == null)
            {
                throw new ArgumentNullException(nameof(map));
            }
            if (map.FindAction(name) != null)
            {
                throw new InvalidOperationException("An action called '" + name + "' already exists in map '" + map.name + "'");
            }
            var action = new InputAction(name, type, binding, interactions, processors, expectedControlType);
            return map.AddActionInternal(action);
        }
    }
}
