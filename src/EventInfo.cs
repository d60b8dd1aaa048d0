/*
 * Serializable event settings: the dialogue flags it enables and whether seated customers are
 * shown before or after it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class DialogueFlags
{
    [DialogueFlag]
    public string DialogueFlag;
    public bool ShouldBeTrue = true;
}

[Serializable]
public class EventInfo
{
    [Tooltip("Shows the cus")]
    public bool ShowSeatedCustomersBefore = false;
    public bool ShowSeatedCustomersAfter = false;
    public bool IsEndOfDayEvent = false;

    private bool _hasShownCustomers = false;
    public List<DialogueFlags> EnabledDialogueFlags = new List<DialogueFlags>();

    /// <summary>
    /// Returns true at most once per instance: the first call with ShowSeatedCustomersBefore set
    /// records the showing, and every later call returns false.
    /// </summary>
    public bool ShowBefore()
    {
        if (_hasShownCustomers)
        {
            return false;
        }

        if (ShowSeatedCustomersBefore)
        {
            _hasShownCustomers = true;
        }
        
        return ShowSeatedCustomersBefore;
    }
    
}
