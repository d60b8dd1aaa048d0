/*
 * Extension method that lays out LineRenderer points evenly around a circle in the XY plane at a
 * fixed depth.
 */
using UnityEngine;

public static class LineRendererUtility
{
    /// <summary>
    /// Utilises a LineRenderer to draw a circle.
    /// </summary>
    public static void DrawCircle(this LineRenderer lineRenderer, int steps, float radius, int overshot = 0, float zOffset = 0f)
    {
        // Each point past steps wraps around again. For example, steps 4 with overshot 1 gives 5
        // points, and the last one repeats the first at angle 2π.
        lineRenderer.positionCount = steps + overshot;

        for (int currentStep = 0; currentStep < steps + overshot; currentStep++)
        {
            float circumferenceProgress = (float)currentStep / steps;

            float currentRadian = circumferenceProgress * 2 * Mathf.PI;

            // Negating the cosine starts the circle at (-radius, 0). With steps 4, the second
            // point is at angle π/2, which is (0, radius), so points run clockwise.
            float xScaled = -Mathf.Cos(currentRadian);
            float yScaled = Mathf.Sin(currentRadian);

            float x = xScaled * radius;
            float y = yScaled * radius;

            Vector3 currentPosition = new Vector3(x, y, zOffset);

            lineRenderer.SetPosition(currentStep, currentPosition);
        }
    }
}
