// Stand-in for PixelCrushers.UIPanel: a UI panel that opens and closes (shows and hides its GameObject) and reports its state.
using Stubs.Engine;
using UnityEngine;
using UnityEngine.Events;

namespace PixelCrushers
{
    /// <summary>
    /// Open() shows the panel's GameObject and raises onOpen; Close() raises onClose and hides it.
    /// There are no open/close animations here, so a panel goes straight to Open or Closed.
    /// </summary>
    public class UIPanel : MonoBehaviour
    {
        public enum PanelState
        {
            Uninitialized,
            Opening,
            Open,
            Closing,
            Closed
        }

        public enum StartState
        {
            GameObjectState,
            Open,
            Closed
        }

        /// <summary>When false, panels leave the EventSystem's selection alone.</summary>
        public static bool monitorSelection = true;

        static UIPanel()
        {
            EngineLoop.OnReset += () => monitorSelection = true;
        }

        [Tooltip("How the panel starts.")]
        public StartState startState = StartState.GameObjectState;

        public UnityEvent onOpen = new UnityEvent();
        public UnityEvent onClose = new UnityEvent();
        public UnityEvent onClosed = new UnityEvent();

        [SerializeField] private PanelState m_panelState = PanelState.Uninitialized;

        public virtual PanelState panelState
        {
            get { return m_panelState; }
            set { m_panelState = value; }
        }

        public bool isOpen
        {
            get { return m_panelState == PanelState.Opening || m_panelState == PanelState.Open; }
        }

        protected virtual void Start()
        {
            if (m_panelState != PanelState.Uninitialized) return;
            switch (startState)
            {
                case StartState.Open:
                    Open();
                    break;
                case StartState.Closed:
                    Close();
                    break;
                default:
                    m_panelState = gameObject.activeSelf ? PanelState.Open : PanelState.Closed;
                    break;
            }
        }

        public virtual void Open()
        {
            if (m_panelState == PanelState.Open) return;
            m_panelState = PanelState.Open;
            gameObject.SetActive(true);
            onOpen?.Invoke();
        }

        public virtual void Close()
        {
            if (m_panelState == PanelState.Closed) return;
            m_panelState = PanelState.Closed;
            onClose?.Invoke();
            gameObject.SetActive(false);
            onClosed?.Invoke();
        }
    }
}
