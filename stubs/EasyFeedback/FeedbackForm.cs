// Stand-in for Easy Feedback Form's FeedbackForm: it shows and hides; nothing is uploaded (the real form posts to a web board).
using UnityEngine;

namespace AeLa.EasyFeedback
{
    public class FeedbackForm : MonoBehaviour
    {
        /// <summary>The form's panel; shown and hidden by Show/Hide/Toggle.</summary>
        public Transform Form;

        /// <summary>The save file to attach to the report (the project's addition).</summary>
        public string LastSaveFilePath;

        public bool IsOpen { get; private set; }

        public void Show()
        {
            IsOpen = true;
            if (Form != null) Form.gameObject.SetActive(true);
        }

        public void Hide()
        {
            IsOpen = false;
            if (Form != null) Form.gameObject.SetActive(false);
        }

        public void Toggle()
        {
            if (IsOpen) Hide();
            else Show();
        }
    }
}
