/*
 * Ending cutscene asset whose play condition is a tree of logic gates built in the inspector
 * through SerializeReference. FlagGate reads a Dialogue System Lua variable, and AndGate and
 * OrGate combine child gates, with each gate's InvertResult flipping its result. ShouldPlay
 * evaluates the root gate and returns false with a warning when none is set, and GetAsString
 * renders the tree as a readable expression.
 */
using System.Collections.Generic;
using System.Text;
using PixelCrushers.DialogueSystem;
using Peldedex.Logs;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Video;

[CreateAssetMenu(menuName = "ScriptableObject/Cutscenes/Ending Cutscene Data")]
public class EndingCutsceneData : ScriptableObject
{
    [System.Serializable]
    public class LogicGate
    {
        /// <summary>
        /// Flips a derived gate's outcome; the base gate ignores it and returns true.
        /// </summary>
        public bool InvertResult;
        public virtual bool IsTrue()
        {
            return true;
        }

        public virtual string GetAsString()
        {
            return string.Empty;
        }
    }

    [SerializeField]
    private AssetReferenceT<VideoClip> _cutscene = default;

    [System.Serializable]
    public class FlagGate : LogicGate
    {
        [DialogueFlag]
        public string FlagToCheckAgainst = "";
        public override bool IsTrue()
        {
            // A missing Lua variable reads as false; e.g. flag true with InvertResult true gives
            // true != true, which is false.
            return DialogueLua.GetVariable(FlagToCheckAgainst, false) != InvertResult;
        }

        public override string GetAsString()
        {
            // An empty flag name renders only the invert setting, e.g. "True" when inverted.
            if (string.IsNullOrEmpty(FlagToCheckAgainst))
            {
                return InvertResult.ToString();
            }

            return InvertResult ? $"!{FlagToCheckAgainst}" : FlagToCheckAgainst;
        }
    }

    [System.Serializable]
    public class AndGate : LogicGate
    {
        [SerializeReference]
        public List<LogicGate> CollectedEntries;

        public override bool IsTrue()
        {
            // Returns InvertResult at the first false child; if none is false, including an empty
            // list, it returns !InvertResult.
            foreach (var entry in CollectedEntries)
            {
                if (!entry.IsTrue())
                {
                    return InvertResult;
                }
            }

            return !InvertResult;
        }

        public override string GetAsString()
        {
            if (CollectedEntries == null || CollectedEntries.Count == 0)
            {
                return (!InvertResult).ToString();
            }

            // Produces e.g. "!(a && !b)" for an inverted gate over flag a and an inverted flag b.
            StringBuilder sb = new StringBuilder();
            if (InvertResult)
            {
                sb.Append("!");
            }
            sb.Append("(");

            for (var index = 0; index < CollectedEntries.Count; index++)
            {
                var entry = CollectedEntries[index];
                if (index > 0)
                {
                    sb.Append(" && ");
                }
                sb.Append(entry.GetAsString());
            }

            sb.Append(")");

            return sb.ToString();
        }
    }

    [System.Serializable]
    public class OrGate : LogicGate
    {
        [SerializeReference]
        public List<LogicGate> CollectedEntries;

        public override bool IsTrue()
        {
            // Returns !InvertResult at the first true child; an empty list gives InvertResult, so
            // an empty OrGate is false unless inverted.
            foreach (var entry in CollectedEntries)
            {
                if (entry.IsTrue())
                {
                    return !InvertResult;
                }
            }

            return InvertResult;
        }

        public override string GetAsString()
        {
            if (CollectedEntries == null || CollectedEntries.Count == 0)
            {
                return (!InvertResult).ToString();
            }

            StringBuilder sb = new StringBuilder();
            if (InvertResult)
            {
                sb.Append("!");
            }
            sb.Append("(");

            for (var index = 0; index < CollectedEntries.Count; index++)
            {
                var entry = CollectedEntries[index];
                if (index > 0)
                {
                    sb.Append(" || ");
                }
                sb.Append(entry.GetAsString());
            }

            sb.Append(")");

            return sb.ToString();
        }
    }

    /// <summary>
    /// Root of the condition tree; SerializeReference lets Unity store the concrete gate subclass
    /// held in a LogicGate field.
    /// </summary>
    [SerializeReference]
    public LogicGate BaseLogicGate;

    public bool ShouldPlay()
    {
        if (BaseLogicGate == null)
        {
            Log.PostWarning("No base logic gate for ending cutscene {0}!", name);
            return false;
        }

        return BaseLogicGate.IsTrue();
    }

    public AssetReferenceT<VideoClip> GetCutscene()
    {
        return _cutscene;
    }
}
