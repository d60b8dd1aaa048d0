/*
 * Exposes the current dialogue customer to Dialogue System Lua scripts, so conversations can read
 * and change affection, mood, intoxication and expressions, and can meet or query other customers.
 * OnEnable registers each public method under its own name and OnDisable unregisters the same set,
 * so the functions exist only while this component is enabled. Most methods act on
 * _dialogueStarter.CurrentCustomer and so expect a customer to be in conversation. Lua numbers
 * arrive as double and are narrowed to int or to an enum before use. Customers named by GUID are
 * resolved to an integer id through _customerLoader first.
 */
using DG.Tweening;

using PixelCrushers.CustomEnum;
using PixelCrushers.DialogueSystem;

using System;
using UnityEngine;

public class CustomerLuaMethods : MonoBehaviour
{
    [SerializeField] private DialogueStarter _dialogueStarter;
    [SerializeField] private DialogueTalkingSeater _dialogueTalkingSeater;
    [SerializeField] private DialogueActionSaver _dialogueActionSaver;
    [SerializeField] private CustomerLoader _customerLoader;
    [SerializeField] private CustomerSeater _customerSeater; 

    /// <summary>
    /// The lambda passed to GetMethodInfo is only read to find which method to bind, and nameof
    /// makes the Lua function name match the C# method name, so renaming a method also renames it
    /// for every Lua script that calls it.
    /// </summary>
    private void OnEnable()
    {
        Lua.RegisterFunction(nameof(GetCurrentCustomerAffection), this, SymbolExtensions.GetMethodInfo(() => GetCurrentCustomerAffection()));
        Lua.RegisterFunction(nameof(GetCurrentCustomerAffectionTier), this, SymbolExtensions.GetMethodInfo(() => GetCurrentCustomerAffectionTier()));
        Lua.RegisterFunction(nameof(HasBadMood), this, SymbolExtensions.GetMethodInfo(() => HasBadMood()));
        Lua.RegisterFunction(nameof(IsCurrentCustomerTipsy), this, SymbolExtensions.GetMethodInfo(() => IsCurrentCustomerTipsy()));
        Lua.RegisterFunction(nameof(IsCurrentCustomerDrunk), this, SymbolExtensions.GetMethodInfo(() => IsCurrentCustomerDrunk()));
        Lua.RegisterFunction(nameof(IsCustomerInBar), this, SymbolExtensions.GetMethodInfo(() => IsCustomerInBar(string.Empty)));
        
        Lua.RegisterFunction(nameof(AddCurrentCustomerAffection), this, SymbolExtensions.GetMethodInfo(() => AddCurrentCustomerAffection(0)));
        Lua.RegisterFunction(nameof(AddCurrentCustomerAffectionRepeatable), this, SymbolExtensions.GetMethodInfo(() => AddCurrentCustomerAffectionRepeatable(0)));
        Lua.RegisterFunction(nameof(SetBadMood), this, SymbolExtensions.GetMethodInfo(() => SetBadMood(false)));
        
        Lua.RegisterFunction(nameof(SetExpression), this, SymbolExtensions.GetMethodInfo(() => SetExpression(0)));
        Lua.RegisterFunction(nameof(SetExpressionSeat), this, SymbolExtensions.GetMethodInfo(() => SetExpressionSeat(0, 0)));
        Lua.RegisterFunction(nameof(SetExpressionFadeOut), this, SymbolExtensions.GetMethodInfo(() => SetExpressionFadeOut(0)));
        Lua.RegisterFunction(nameof(SetExpressionSeatFadeOut), this, SymbolExtensions.GetMethodInfo(() => SetExpressionSeatFadeOut(0, 0)));
        Lua.RegisterFunction(nameof(SetExpressionFadeIn), this, SymbolExtensions.GetMethodInfo(() => SetExpressionFadeIn(0)));
        Lua.RegisterFunction(nameof(SetExpressionSeatFadeIn), this, SymbolExtensions.GetMethodInfo(() => SetExpressionSeatFadeIn(0, 0)));

        Lua.RegisterFunction(nameof(MeetCustomer), this, SymbolExtensions.GetMethodInfo(() => MeetCustomer(string.Empty)));
        Lua.RegisterFunction(nameof(SetServeCancelID), this, SymbolExtensions.GetMethodInfo(() => SetServeCancelID(0)));


        Lua.RegisterFunction(nameof(UnlockCustomerFavouriteDrink), this, SymbolExtensions.GetMethodInfo(() => UnlockCustomerFavouriteDrink(string.Empty, 0)));
        Lua.RegisterFunction(nameof(AddCurrentCustomerIntoxication), this, SymbolExtensions.GetMethodInfo(() => AddCurrentCustomerIntoxication(0)));
        Lua.RegisterFunction(nameof(SetCurrentCustomerIntoxication), this, SymbolExtensions.GetMethodInfo(() => SetCurrentCustomerIntoxication(0)));
        Lua.RegisterFunction(nameof(SetDisplayedNameIndex), this, SymbolExtensions.GetMethodInfo(() => SetDisplayedNameIndex(0)));
        Lua.RegisterFunction(nameof(SetLeaveAfterConversation), this, SymbolExtensions.GetMethodInfo(() => SetLeaveAfterConversation()));
    }

    /// <summary>
    /// Unregisters by name every function registered in OnEnable, so a disabled or destroyed
    /// instance is not left bound to Lua; a new function has to be added to both lists.
    /// </summary>
    private void OnDisable()
    {
        Lua.UnregisterFunction(nameof(GetCurrentCustomerAffection));
        Lua.UnregisterFunction(nameof(AddCurrentCustomerAffectionRepeatable));
        Lua.UnregisterFunction(nameof(GetCurrentCustomerAffectionTier));
        Lua.UnregisterFunction(nameof(HasBadMood));
        Lua.UnregisterFunction(nameof(IsCurrentCustomerTipsy));
        Lua.UnregisterFunction(nameof(IsCurrentCustomerDrunk));
        Lua.UnregisterFunction(nameof(IsCustomerInBar));
        Lua.UnregisterFunction(nameof(AddCurrentCustomerAffection));
        Lua.UnregisterFunction(nameof(SetBadMood));
        Lua.UnregisterFunction(nameof(SetExpression));
        Lua.UnregisterFunction(nameof(SetExpressionSeat));
        Lua.UnregisterFunction(nameof(SetExpressionFadeOut));
        Lua.UnregisterFunction(nameof(SetExpressionSeatFadeOut));
        Lua.UnregisterFunction(nameof(SetExpressionFadeIn));
        Lua.UnregisterFunction(nameof(SetExpressionSeatFadeIn));
        Lua.UnregisterFunction(nameof(MeetCustomer));
        Lua.UnregisterFunction(nameof(SetServeCancelID));
        Lua.UnregisterFunction(nameof(UnlockCustomerFavouriteDrink));
        Lua.UnregisterFunction(nameof(AddCurrentCustomerIntoxication));
        Lua.UnregisterFunction(nameof(SetCurrentCustomerIntoxication));
        Lua.UnregisterFunction(nameof(SetDisplayedNameIndex));
        Lua.UnregisterFunction(nameof(SetLeaveAfterConversation));
    }

    public double GetCurrentCustomerAffection()
    {
        return _dialogueStarter.CurrentCustomer.CurrentAffection;
    }

    public double GetCurrentCustomerAffectionTier()
    {
        return _dialogueStarter.CurrentCustomer.CurrentAffectionTier;
    }
    
    public bool HasBadMood()
    {
        return _dialogueStarter.CurrentCustomer.BadMood;
    }   
    
    public bool IsCurrentCustomerTipsy()
    {
        return _dialogueStarter.CurrentCustomer.IsTipsy;
    }
    
    public bool IsCurrentCustomerDrunk()
    {
        return _dialogueStarter.CurrentCustomer.IsDrunk;
    }
    
    /// <summary>
    /// Resolves the GUID to an id, then asks the seater whether that id holds a seat.
    /// </summary>
    public bool IsCustomerInBar(string customerGUID)
    {
        int customerId = GetCustomerIdFromGUID(customerGUID);
        
        return _customerSeater.IsCustomerSeated(customerId);
    }
    
    /// <summary>
    /// Grants affection only the first time a given dialogue node runs. It reads the node from the
    /// subtitle the conversation controller is showing, so it needs an active conversation.
    /// </summary>
    public void AddCurrentCustomerAffection(double affectionToAdd)
    {
        DialogueEntry dialogueEntry = DialogueManager.conversationController.currentState.subtitle.dialogueEntry;
        string conversationTitle = DialogueManager.conversationModel.conversationTitle;
        int dialogueEntryId = dialogueEntry.id;

        // Visits are keyed by conversation title plus entry id, so equal entry ids in different
        // conversations are tracked apart.
        if (!_dialogueActionSaver.HasVisitedNode(conversationTitle, dialogueEntryId, true))
        {

            // The node is marked visited before affection is added, so later runs of this node
            // fail the check above and add nothing.
            _dialogueActionSaver.AddVisitedNode(conversationTitle, dialogueEntryId, true);

            // The cast truncates toward zero: 2.9 adds 2 and -1.5 adds -1.
            _dialogueStarter.CurrentCustomer.CurrentAffection += (int)affectionToAdd;
        }
    }
    
    /// <summary>
    /// Unlike AddCurrentCustomerAffection, this keeps no visit record, so it adds again each time
    /// the node runs, with the same truncation.
    /// </summary>
    public void AddCurrentCustomerAffectionRepeatable(double affectionToAdd)
    {
        _dialogueStarter.CurrentCustomer.CurrentAffection += (int)affectionToAdd;
    }
    
    public void SetBadMood(bool badMood) 
    {
        _dialogueStarter.CurrentCustomer.BadMood = badMood;
    } 

    /// <summary>
    /// Without a seat argument the expression goes to MainSeat; the double is cast to int and then
    /// to EExpression, so 3.0 selects the enum member whose value is 3.
    /// </summary>
    public void SetExpression(double expression)
    {
        _dialogueTalkingSeater.SetSeatExpression(ETalkingSeatPosition.MainSeat, (EExpression)(int)expression);
    }  
    
    /// <summary>
    /// Lua passes the seat as a number, which is cast to an ETalkingSeatPosition value in the same
    /// way as the expression.
    /// </summary>
    public void SetExpressionSeat(double expression, double talkingSeat)
    {
        ETalkingSeatPosition seatPosition = (ETalkingSeatPosition)(int)talkingSeat;
        _dialogueTalkingSeater.SetSeatExpression(seatPosition, (EExpression)(int)expression);
    }  
    
    public void SetExpressionFadeOut(double expression)
    {
        _dialogueTalkingSeater.SetSeatExpressionFadeOut(ETalkingSeatPosition.MainSeat, (EExpression)(int)expression);
    }  
    
    public void SetExpressionSeatFadeOut(double expression, double talkingSeat)
    {
        ETalkingSeatPosition seatPosition = (ETalkingSeatPosition)(int)talkingSeat;
        _dialogueTalkingSeater.SetSeatExpressionFadeOut(seatPosition, (EExpression)(int)expression);
    }  
    
    public void SetExpressionFadeIn(double expression)
    {
        _dialogueTalkingSeater.SetSeatExpressionFadeIn(ETalkingSeatPosition.MainSeat, (EExpression)(int)expression);
    } 
    
    public void SetExpressionSeatFadeIn(double expression, double talkingSeat)
    {
        ETalkingSeatPosition seatPosition = (ETalkingSeatPosition)(int)talkingSeat;
        _dialogueTalkingSeater.SetSeatExpressionFadeIn(seatPosition, (EExpression)(int)expression);
    } 

    /// <summary>
    /// Convert.ToInt32 rounds to the nearest whole number with ties going to even, so 2.5 adds 2,
    /// 3.5 adds 4 and 2.6 adds 3, unlike the truncating cast used for affection.
    /// </summary>
    public void AddCurrentCustomerIntoxication(double intoxicationToAdd)
    {
        _dialogueStarter.CurrentCustomer.CurrentAlcoholLevel += Convert.ToInt32(intoxicationToAdd);
    }  
    
    /// <summary>
    /// Overwrites the alcohol level instead of adding to it, rounding the same way as
    /// AddCurrentCustomerIntoxication.
    /// </summary>
    public void SetCurrentCustomerIntoxication(double intoxicationToSet)
    {
        _dialogueStarter.CurrentCustomer.CurrentAlcoholLevel = Convert.ToInt32(intoxicationToSet);
    }

    /// <summary>
    /// Clears CanBeSpokenTo on the current customer; it changes nothing else here.
    /// </summary>
    public void SetLeaveAfterConversation()
    {
        _dialogueStarter.CurrentCustomer.CanBeSpokenTo = false;
    }

    public void SetDisplayedNameIndex(double nameIndex)
    {
        _dialogueStarter.CurrentCustomer.SetDisplayedNameIndex(Convert.ToInt32(nameIndex));            
    }
    
    /// <summary>
    /// Resolves the GUID to an id and hands it to the loader, which loads and meets that customer.
    /// </summary>
    public void MeetCustomer(string customerGUID)
    {
        int customerId = GetCustomerIdFromGUID(customerGUID);
        _customerLoader.LoadAndMeetCustomer(customerId);
    }    

    /// <summary>
    /// The node id is rounded to int and stored on the dialogue starter.
    /// </summary>
    public void SetServeCancelID(double nodeId)
    {
        _dialogueStarter.SetServeCancelID(Convert.ToInt32(nodeId));
    }
    #region Customers
    /// <summary>
    /// Adds a drink to the named customer's found drinks. An id the loader does not hold returns at
    /// once, and a null entry is skipped.
    /// </summary>
    public void UnlockCustomerFavouriteDrink(string customerGUID, double drinkId)
    {
        int customerId = GetCustomerIdFromGUID(customerGUID);
        
        if (!_customerLoader.Customers.ContainsKey(customerId))
            return;

        Customer customer = _customerLoader.Customers[customerId];
        // The Contains check keeps this method from adding the same drink id twice.
        if (customer != null && !customer.SaveData.FoundDrinkIds.Contains(Convert.ToInt32(drinkId)))
        {
            customer.SaveData.FoundDrinkIds.Add(Convert.ToInt32(drinkId));
        }
    }

    private int GetCustomerIdFromGUID(string customerGUID)
    {
        return _customerLoader.GetCustomerIdFromGUID(customerGUID);
    }

    #endregion 

}
