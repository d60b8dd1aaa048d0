// Stand-in for PixelCrushers.CursorControl: shows, hides and locks the cursor through UnityEngine.Cursor.
using UnityEngine;

namespace PixelCrushers
{
    public static class CursorControl
    {
        public static void ShowCursor(bool value)
        {
            Cursor.visible = value;
        }

        /// <summary>Sets the cursor's lock mode as given (the project's addition).</summary>
        public static void SetLockModeCursor(CursorLockMode mode)
        {
            Cursor.lockState = mode;
        }
    }
}
