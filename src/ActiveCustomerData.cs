/*
 * Holds a serializable snapshot of the customer being served, kept current by handlers that copy
 * mood, alcohol level, current action and the entered dialogue node into its fields. LinkEvents
 * and UnlinkEvents must get the same Customer so the handlers are removed from the events they
 * were added to.
 */
using System;

[Serializable]
public class ActiveCustomerData
{
    /// <summary>
    /// int.MinValue marks an ID or action not yet set until a handler or the save data fills it.
    /// </summary>
    public int CustomerID = int.MinValue;
    public bool BadMood = false;
    public int CurrentAlcoholLevel = 0;
    public int CurrentNodeID = int.MinValue;
    public int DrinkID = int.MinValue;
    public int CurrentAction = int.MinValue;
    public bool IsEvent = false;
    public bool RuinedDrink = false;
    public ESeat SeatNumber = ESeat.DefaultSeat;
    public bool InDrinkMixingMenu;
    public string ConversantIconGUID = String.Empty;


    public void LinkEvents(Customer customer)
    {
        customer.OnMoodChanged += MoodChanged;
        customer.OnCurrentAlcoholChanged += AlcoholChanged;
        customer.OnCurrentActionsChanged += ActionsChanged;
        // This is a static event, so it keeps a reference to this object until UnlinkEvents
        // removes it.
        DialogueEntryHelper.OnEntryEntered += EntryChanged;
    }
    
    public void UnlinkEvents(Customer customer)
    {
        customer.OnMoodChanged -= MoodChanged;
        customer.OnCurrentAlcoholChanged -= AlcoholChanged;
        customer.OnCurrentActionsChanged -= ActionsChanged;
        DialogueEntryHelper.OnEntryEntered -= EntryChanged;
    }

    private void MoodChanged(Customer customer, bool isBadMood)
    {
        BadMood = isBadMood;
    }
    
    private void AlcoholChanged(Customer customer, int newVal)
    {
        CurrentAlcoholLevel = newVal;
    }
    
    private void ActionsChanged(Customer customer, int newVal)
    {
        CurrentAction = newVal;
    }

    private void EntryChanged(int nodeID)
    {
        CurrentNodeID = nodeID;
    }
}
