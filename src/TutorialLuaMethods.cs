/*
 * Exposes StartTutorial and StartTutorialAtIndex to Dialogue System Lua while this component is
 * enabled. A call does not start the tutorial at once. It finds the typewriter effect in the
 * standard dialogue UI through that UI's StringAccessibleObjectBridge. The sequence starts only
 * when that typewriter next reports that it has finished.
 */
using PixelCrushers.DialogueSystem;
using Peldedex.Logs;
using System.Linq.Expressions;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(TutorialSequenceSharedParameters))]
public class TutorialLuaMethods : MonoBehaviour
{
    [HideInInspector][SerializeField] private TutorialSequenceSharedParameters _tutorialSharedParameters = null;

    [SerializeField] private string _bridgedTypewriterObjectName = null;

    private void OnEnable()
    {
        // The lambdas only identify the methods to register; their zero arguments are never
        // passed.
        Lua.RegisterFunction("StartTutorial", this, SymbolExtensions.GetMethodInfo(() => StartTutorial(0)));
        Lua.RegisterFunction("StartTutorialAtIndex", this, SymbolExtensions.GetMethodInfo(() => StartTutorialAtIndex(0, 0)));
    }

    private void OnDisable()
    {
        Lua.UnregisterFunction("StartTutorial");
        Lua.UnregisterFunction("StartTutorialAtIndex");
    }

    public void StartTutorial(double tutorialSegment)
    {
        StartTutorialAtIndex(tutorialSegment, 0);
    }

    /// <summary>
    /// Lua numbers arrive as doubles, and Convert.ToInt32 rounds to the nearest integer. A Lua call
    /// StartTutorialAtIndex(3, 1) starts segment 3 at section index 1, while an index of 1.5 would
    /// become 2.
    /// </summary>
    public void StartTutorialAtIndex(double tutorialSegment, double index)
    {
        if (DialogueManager.standardDialogueUI == null
            || !DialogueManager.standardDialogueUI.TryGetComponent(out StringAccessibleObjectBridge bridge))
        {
            this.PostWarning("Could not find a standard dialogue UI with a StringAccessibleObjectBridge!");
            return;
        }

        GameObject bridgedObject = bridge.GetObjectByIdentifier(_bridgedTypewriterObjectName);
        if (bridgedObject == null || !bridgedObject.TryGetComponent(out PixelCrushers.DialogueSystem.TextMeshProTypewriterEffect typewriter))
        {
            this.PostWarning("No typewriter with name {0} found in StringAccessibleObjectBridge!", _bridgedTypewriterObjectName);
            return;
        }

        UnityAction onTypewriterEnd = null;
        // Declared before it is assigned so the handler can remove itself; each call therefore
        // fires at most once.
        onTypewriterEnd = () => 
        { 
            int parsedIndex = System.Convert.ToInt32(index);
            _tutorialSharedParameters.StartTutorialSequenceAtIndex((PixelCrushers.CustomEnum.ETutorialSegment)System.Convert.ToInt32(tutorialSegment), parsedIndex);
            typewriter.onEnd.RemoveListener(onTypewriterEnd);
        };
        typewriter.onEnd.AddListener(onTypewriterEnd);
    }
}
