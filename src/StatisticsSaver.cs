/*
 * Stores the tracker's Statistics through the PixelCrushers save system. RecordData serializes the
 * current object, and ApplyData deserializes a saved string back into it.
 */
using PixelCrushers;
using Peldedex.Logs;
using UnityEngine;

public class StatisticsSaver : Saver
{
    [SerializeField]
    private StatisticsTracker _tracker;

    public override void ApplyData(string trackerData)
    {
        // On missing data or a failed deserialize, a warning is logged and the tracker keeps
        // whatever Statistics it already holds.
        if (string.IsNullOrEmpty(trackerData))
        {
            this.PostWarning("Save data did not include tracker data");
            return;
        }

        Statistics stats = SaveSystem.Deserialize<Statistics>(trackerData);

        if (stats == null)
        {
            this.PostWarning("Unable to convert saved string to Statistics, save data might be corrupt or incompatible");
            return;
        }

        // Replaces the whole object, so references to the old Statistics taken elsewhere no longer
        // see updates.
        _tracker.TrackedStatistics = stats;
    }

    public override string RecordData()
    {
        return SaveSystem.Serialize(_tracker.TrackedStatistics);
    }
}
