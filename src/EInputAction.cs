/*
 * Numbers each input action by group, the hundreds digit naming the group in EInputActionMap
 * order: Global 1xx, Camera 2xx, MiniGame 3xx, Dialogue 4xx, HomePhase 5xx, Menu 6xx, Tutorial
 * 7xx. So MenuSubmit = 601, and 601 / 100 = 6 = EInputActionMap.Menu. Each InspectorName path
 * contains a slash, which Unity's inspector dropdown shows as one submenu per group.
 */
using UnityEngine;

public enum EInputAction
{
    /// <summary>
    /// Invalid is 0, the default of an unset enum field, so an unassigned action reads as Invalid
    /// rather than as a real action.
    /// </summary>
    Invalid,
    [InspectorName("Global/Any")]
    GlobalAny = 100,
    [InspectorName("Global/Pause")]
    GlobalPause,

    [InspectorName("Camera/DisableCameraMovement")]
    CameraDisableCameraMovement = 200,
    [InspectorName("Camera/ButtonLeftRight")]
    CameraButtonLeftRight,
    [InspectorName("Camera/Click")]
    CameraClick,
    [InspectorName("Camera/Point")]
    CameraPoint,

    [InspectorName("MiniGame/Movement")]
    MiniGameMovement = 300,

    [InspectorName("Dialogue/SpecificProfileButton")]
    DialogueSpecificProfileButton = 400,
    [InspectorName("Dialogue/PresentClueButton")]
    DialoguePresentClueButton,
    [InspectorName("Dialogue/ToggleLog")]
    DialogueToggleLog,
    [InspectorName("Dialogue/SubmitCase")]
    DialogueSubmitCase,
    [InspectorName("Dialogue/LeaveConversation")]
    DialogueLeaveConversation,
    [InspectorName("Dialogue/DrinkMixingButton")]
    DialogueDrinkMixingButton,
    [InspectorName("Dialogue/NotebookButton")]
    DialogueNotebookButton,
    [InspectorName("Dialogue/QuickSave")]
    DialogueQuickSave,
    [InspectorName("Dialogue/MoveCursor")]
    DialogueMoveCursor,
    [InspectorName("Dialogue/InteractCursor")]
    DialogueInteractCursor,
    [InspectorName("Dialogue/AutoplayToggle")]
    DialogueAutoplayToggle,
    [InspectorName("Dialogue/HelpButton")]
    DialogueHelpButton,
    [InspectorName("Dialogue/GoMainMenu")]
    DialogueGoMainMenu,

    [InspectorName("HomePhase/Interact")]
    HomePhaseInteract = 500,
    [InspectorName("HomePhase/Move")]
    HomePhaseMove,
    [InspectorName("HomePhase/PinShortcut")]
    HomePhasePinShortcut,
    [InspectorName("HomePhase/CancelConnection")]
    HomePhaseCancelConnection,
    [InspectorName("HomePhase/Pointer")]
    HomePhasePointer,
    [InspectorName("HomePhase/Hold")]
    HomePhaseHold,
    [InspectorName("HomePhase/ShowTooltip")]
    HomePhaseShowTooltip,
    [InspectorName("HomePhase/ListMode")]
    HomePhaseListMode,
    [InspectorName("HomePhase/CursorMode")]
    HomePhaseCursorMode,
    [InspectorName("HomePhase/QuickExit")]
    HomePhaseQuickExit,
    [InspectorName("HomePhase/OpenFilter")]
    HomePhaseOpenFilter,
    [InspectorName("HomePhase/CloseFilter")]
    HomePhaseCloseFilter,
    [InspectorName("HomePhase/GridClues")]
    HomePhaseGridClues,
    [InspectorName("HomePhase/ClearClues")]
    HomePhaseClearClues,

    [InspectorName("Menu/Move")]
    MenuMove = 600,
    [InspectorName("Menu/Submit")]
    MenuSubmit,
    [InspectorName("Menu/Cancel")]
    MenuCancel,
    [InspectorName("Menu/Point")]
    MenuPoint,
    [InspectorName("Menu/Click")]
    MenuClick,
    [InspectorName("Menu/Scrollwheel")]
    MenuScrollWheel,
    [InspectorName("Menu/Cycle")]
    MenuCycle,
    [InspectorName("Menu/LeftPage")]
    MenuLeftPage,
    [InspectorName("Menu/RightPage")]
    MenuRightPage,
    [InspectorName("Menu/ReturnToCase")]
    MenuReturnToCase,
    [InspectorName("Menu/ShowClue")]
    MenuShowClue,
    [InspectorName("Menu/DeleteSave")]
    MenuDeleteSave,
    [InspectorName("Menu/EditSaveName")]
    MenuEditSaveName,
    [InspectorName("Menu/TutorialContinue")]
    MenuTutorialContinue,
    [InspectorName("Menu/TutorialBack")]
    MenuTutorialBack,

    [InspectorName("Tutorial/Cancel")]
    TutorialMove = 700,
    [InspectorName("Tutorial/TutorialContinue")]
    TutorialContinue,
    [InspectorName("Tutorial/TutorialBack")]
    TutorialBack
}
