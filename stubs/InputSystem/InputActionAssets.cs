// Stands in for the Input System's InputActionMap, InputActionAsset and InputActionReference.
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

        /// <summary>Raised after each started/performed/canceled of any of its actions.</summary>
        public event Action<InputAction.CallbackContext> actionTriggered;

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

        /// <summary>Re-points the actions at this map (after the serializer copied it).</summary>
        internal void Relink()
        {
            foreach (InputAction action in m_Actions)
            {
                action._actionMap = this;
            }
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
            // A loose action with no map or asset is accepted here and held directly, whereas
            // Unity's Set throws InvalidOperationException for an action that is not part of an
            // InputActionAsset.
            _action = action;
            m_Asset = action?.actionMap?.asset;
            m_ActionId = action?.id.ToString();
            name = action == null ? "" : action.ToString();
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

        public static implicit operator InputAction(InputActionReference reference)
        {
            return ReferenceEquals(reference, null) ? null : reference.action;
        }

        public override string ToString()
        {
            return action != null ? action.ToString() : base.ToString();
        }
    }
}
