/*
 * Holds addressable references to questionnaire assets, one list entry per case.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

[CreateAssetMenu(menuName = "ScriptableObject/Case/QuestionnaireDatabase")]
public class QuestionnaireDatabase : ScriptableObject
{
    public List<AssetReferenceT<QuestionnaireData>> QuestionnairePerCase = new List<AssetReferenceT<QuestionnaireData>>();
}
