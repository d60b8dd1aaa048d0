/*
 * A tooltip with no behavior beyond the shared TooltipBase.
 */
using PixelCrushers.DialogueSystem;
using Peldedex.Logs;
using TMPro;
using UnityEngine;

public class BasicTooltip : TooltipBase
{

}
