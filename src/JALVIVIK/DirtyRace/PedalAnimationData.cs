/*
 * Holds one pedal's transform, foot IK goal and press value, and derives a Pressed flag with
 * hysteresis.
 */
using JALVIVIK.AvatarExtensions.Driving.IKAnimation.GoalManagement;
using System;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    [Serializable]
    public class PedalAnimationData
    {
        private float pressValue;

        public float PressValue {
            get => pressValue;
            // Pressed turns on at PressTreshold and off only below PressValueMargin, and keeps its
            // state in between. With the defaults, 0.2 sets it, 0.05 keeps it and 0.01 clears it.
            set
            {
                if (value >= PressTreshold)
                {
                    Pressed = true;
                }
                else if (value < PressValueMargin)
                {
                    Pressed = false;
                }

                pressValue = value;
            }
        }
        public bool Pressed { get; private set; }

        public float PressValueMargin { get; set; } = 0.0125f;

        public float PressTreshold { get; set; } = .125f;

        public IKGoal IKGoal { get; set; }

        public Transform PedalTransform { get; set; }
    }
}
