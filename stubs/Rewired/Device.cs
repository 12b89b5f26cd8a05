// Stand-in for the input devices Rewired reads: the host's typed input and a test's own calls press buttons and set axes, by action name.
using System.Collections.Generic;

namespace Rewired
{
    // The host hook: Press/SetAxis before a frame, NextFrame after it. Nothing else presses anything.
    public static class Device
    {
        private static readonly HashSet<string> pressed = new HashSet<string>();
        private static readonly HashSet<string> pressedBefore = new HashSet<string>();
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        private static readonly Dictionary<string, float> axesBefore = new Dictionary<string, float>();
        // Read in FixedUpdate (Rewired updating in the fixed loop too), a fixed step sees what was typed since the
        // step before, and the step before is its previous reading.
        private static Dictionary<string, float> sinceStep = new Dictionary<string, float>();
        private static Dictionary<string, float> step = new Dictionary<string, float>();
        private static Dictionary<string, float> stepBefore = new Dictionary<string, float>();
        private static int stepSeen = -1;

        public static void Press(string action)
        {
            ReInput.mapping.Declare(action, InputActionType.ButtonInput);
            pressed.Add(action);
            sinceStep[action] = 1f;
        }

        public static void SetAxis(string action, float value)
        {
            ReInput.mapping.Declare(action, InputActionType.Axis);
            axes[action] = value;
            sinceStep[action] = value;
        }

        public static void NextFrame()
        {
            pressedBefore.Clear();
            pressedBefore.UnionWith(pressed);
            pressed.Clear();
            axesBefore.Clear();
            foreach (var pair in axes)
            {
                axesBefore[pair.Key] = pair.Value;
            }
            axes.Clear();
        }

        // An axis set this frame reads its value; a pressed button reads 1 as an axis.
        internal static float Value(string action, bool previousFrame)
        {
            if (UnityEngine.Time.fixedStep)
            {
                if (stepSeen != UnityEngine.Time.fixedSteps)
                {
                    stepSeen = UnityEngine.Time.fixedSteps;
                    (stepBefore, step, sinceStep) = (step, sinceStep, stepBefore);
                    sinceStep.Clear();
                }
                return action != null && (previousFrame ? stepBefore : step).TryGetValue(action, out float stepValue) ? stepValue : 0f;
            }
            var axisValues = previousFrame ? axesBefore : axes;
            if (action != null && axisValues.TryGetValue(action, out float value))
            {
                return value;
            }
            return action != null && (previousFrame ? pressedBefore : pressed).Contains(action) ? 1f : 0f;
        }

        internal static bool IsActive(string action, bool previousFrame)
        {
            return Value(action, previousFrame) != 0f;
        }
    }
}
