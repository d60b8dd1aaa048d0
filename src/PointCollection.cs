/*
 * Serializable list of points copied from a LineRenderer's positions when it is constructed.
 * DrinkRecipe keeps a list of these as shake points.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PointCollection
{
    public List<Vector3> Points = null;

    public PointCollection(LineRenderer line)
    {
        Vector3[] points = new Vector3[line.positionCount];
        line.GetPositions(points);

        Points = new List<Vector3>();

        Points.AddRange(points);
    }
}
