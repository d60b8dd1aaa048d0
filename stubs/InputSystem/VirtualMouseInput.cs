// Stands in for the Input System's UI.VirtualMouseInput: a software mouse ("VirtualMouse") added while the component is enabled.
using UnityEngine.InputSystem;

namespace UnityEngine.InputSystem.UI
{
    /// <summary>
    /// Adds a Mouse device named "VirtualMouse" on enable and removes it on disable; the cursor
    /// transform follows the virtual mouse's position each frame.
    /// </summary>
    public class VirtualMouseInput : MonoBehaviour
    {
        [SerializeField] private RectTransform m_CursorTransform;

        private Mouse _virtualMouse;

        private void OnEnable()
        {
            if (_virtualMouse == null)
            {
                _virtualMouse = new Mouse();
                _virtualMouse.SetName("VirtualMouse");
            }
            if (!_virtualMouse.added)
            {
                InputSystem.AddDevice(_virtualMouse);
            }
            if (m_CursorTransform != null)
            {
                Vector3 start = m_CursorTransform.position;
                _virtualMouse.WarpCursorPosition(new Vector2(start.x, start.y));
            }
        }

        private void OnDisable()
        {
            if (_virtualMouse != null && _virtualMouse.added)
            {
                InputSystem.RemoveDevice(_virtualMouse);
            }
        }

        private void Update()
        {
            if (_virtualMouse != null && m_CursorTransform != null)
            {
                Vector2 position = _virtualMouse.position.ReadValue();
                m_CursorTransform.position = new Vector3(position.x, position.y, m_CursorTransform.position.z);
            }
        }
    }
}
