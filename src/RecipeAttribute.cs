/*
 * Empty marker PropertyAttribute with no members or behaviour of its own.
 */
using UnityEngine;

public class RecipeAttribute : PropertyAttribute
{

}
