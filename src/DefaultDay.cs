/*
 * One default day: the customers seated in the bar with their day settings, and the event
 * customers with their event info, each keyed by customer asset reference. CalendarManager
 * converts both into DayData lists and drops any entry whose asset isn't in the customer database.
 */
using DG.Tweening;
using UnityEngine;

[System.Serializable]
public class DefaultDay
{
    [Header("Customers in the bar")]
    public CustomerAssetReferenceToMoodSeatDictionary CustomerAssetRefs =
        new CustomerAssetReferenceToMoodSeatDictionary();

    [Header("Customer events that play in succesion")]
    public CustomerAssetReferenceToEventFlags CustomerEventAssetRefs =
        new CustomerAssetReferenceToEventFlags();
}
