/// <summary>
/// Struct for when a case is completed 
/// </summary>
public struct CaseCompletedEvent
{
    public int CaseNumber;
    public bool CorrectKiller;

    /// <summary>
    /// One static instance is reused by every Trigger. Being a struct, it reaches listeners as a
    /// copy.
    /// </summary>
    private static CaseCompletedEvent _caseCompleteEvent;
    
    public static void Trigger(int caseNumber, bool correctKiller)
    {
        _caseCompleteEvent.CaseNumber = caseNumber;
        _caseCompleteEvent.CorrectKiller = correctKiller;

        EventManager.TriggerEvent(_caseCompleteEvent);
    }
}
