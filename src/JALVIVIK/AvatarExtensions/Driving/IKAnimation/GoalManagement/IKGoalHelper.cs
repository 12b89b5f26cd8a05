using UnityEngine;

namespace JALVIVIK.AvatarExtensions.Driving.IKAnimation.GoalManagement
{
    // Finds the IK goal named in a car model: the goal is the transform "<name>_Target" and its orientation
    // goal "<name>Orientation_Target" anywhere below the given transform. A goal without its own orientation
    // transform is oriented by the goal itself; a goal that is not there comes back with a null Goal.
    public static class IKGoalHelper
    {
        /// <summary>
        /// A null parent gives an IKGoal with both transforms null, the same as IKGoal.Nothing.
        /// </summary>
        public static IKGoal Find(Transform parent, string name)
        {
            IKGoal ikGoal = new IKGoal();
            if (parent == null)
            {
                return ikGoal;
            }

            ikGoal.Goal = FindDown(parent, name + "_Target");
            Transform orientationGoal = FindDown(parent, name + "Orientation_Target");
            ikGoal.OrientationGoal = orientationGoal != null ? orientationGoal : ikGoal.Goal;
            return ikGoal;
        }

        /// <summary>
        /// Direct children are checked before going deeper, then each child's subtree in turn. The
        /// first match wins, so a later duplicate name is never found.
        /// </summary>
        private static Transform FindDown(Transform parent, string name)
        {
            for (int i = 0; i < parent.childCount; i++)
            {
                Transform child = parent.GetChild(i);
                if (child.name == name)
                {
                    return child;
                }
            }
            for (int i = 0; i < parent.childCount; i++)
            {
                Transform found = FindDown(parent.GetChild(i), name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
