/*
 * Holds two input-driven toggles: one switches camera movement during conversations, and one hides
 * or shows the dialogue together with the main UI canvas. Awake destroys the object as soon as it
 * loads.
 */
namespace Currency
{
    using UnityEngine;
    using PixelCrushers.DialogueSystem;
    using UnityEngine.InputSystem;

    public class CameraCheats : MonoBehaviour
    {
        [SerializeField] InputActionReference _enableCameraDuringConvoInput;
        [SerializeField] InputActionReference _hideUIInput;

        [SerializeField] CameraController _cameraController;
        [SerializeField] DialogueVisibility _dialogueVisibility;
        [SerializeField] GameObject _mainUICanvas;

        bool _cameraEnabled = true;
        bool _uiEnabled;

        private void Awake()
        {
            Destroy(this.gameObject);
        }

        void OnDestroy()
        {
        }

        void EnableCameraDuringConvo(InputAction.CallbackContext context)
        {
            // Passes the current state and then flips it, so the first call sends true and the
            // second sends false.
            _cameraController.ToggleCameraMove(_cameraEnabled);
            _cameraEnabled = !_cameraEnabled;
        }

        void EnableUI(InputAction.CallbackContext context)
        {
            // _uiEnabled starts false, so the first call hides the dialogue and deactivates the
            // canvas. The second call releases that hide and reactivates the canvas. Each call
            // alternates from there.
            if (_uiEnabled)
            {
                _dialogueVisibility.ReleaseHideDialogue(this);
            }
            else
            {
                _dialogueVisibility.HideDialogue(this);
            }

            _mainUICanvas.SetActive(_uiEnabled);
            _uiEnabled = !_uiEnabled;
        }
    }
}
