/*
 * Serializable pairing of a logic gate with a localized headline.
 */
using I2.Loc;
using System;
using UnityEngine;

[Serializable]
public class HeadlineInfo
{
    [SerializeReference, LogicGate]
    public EndingCutsceneData.LogicGate BaseLogicGate;

    public LocalizedString Headline = null;
}
