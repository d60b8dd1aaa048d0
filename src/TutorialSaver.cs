/*
 * Connects tutorial progress to the Pixel Crushers save system. RecordData serializes the data
 * produced by TutorialSequenceSharedParameters, and ApplyData deserializes saved data and hands it
 * back to that component.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(TutorialSequenceSharedParameters))]
public class TutorialSaver : PixelCrushers.Saver
{
    [Serializable]
    public class TutorialSequenceData
    {
        public int SequenceIndex;
        public int SectionIndex;
        public bool Completed;
        public bool InProgress;
    }

    [Serializable]
    public class TutorialSequencesSave
    {
        public List<TutorialSequenceData> SequenceData = new List<TutorialSequenceData>();
    }

    public override void ApplyData(string tutorialData)
    {
        // Null, empty or undeserializable data leaves the current tutorial state as it is.
        if (string.IsNullOrEmpty(tutorialData))
        {
            return;
        }

        TutorialSequencesSave saveData = PixelCrushers.SaveSystem.Deserialize<TutorialSequencesSave>(tutorialData);
        if (saveData == null)
        {
            return;
        }

        GetComponent<TutorialSequenceSharedParameters>().ApplyData(saveData);
    }

    public override string RecordData()
    {
        return PixelCrushers.SaveSystem.Serialize(GetComponent<TutorialSequenceSharedParameters>().RecordData());
    }
}
