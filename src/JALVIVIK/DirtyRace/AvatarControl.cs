/*
 * Turns the player's input on each call into the avatar's forward speed and turning. SetProfile
 * chooses which actions are read, and ProcessInput reads them, takes walk or run speed from the
 * animator matching the avatar's type, and writes Speed and Direction.
 */
using UnityEngine;
using Rewired;
using JALVIVIK.Avatar;
using JALVIVIK.Avatar.Animation;

namespace JALVIVIK.DirtyRace
{
    // Walks the player's avatar: forward/back and turning from the walk bindings, or, while the player has
    // bound no walk actions (profile "steering"), from the car's accelerate, brake and steering actions.
    public class AvatarControl : IControl
    {
        private string walkForwardAction = "WalkForward";
        private string walkBackAction = "WalkBack";
        private string turnLeftAction = "TurnLeft";
        private string turnRightAction = "TurnRight";
        private string runAction = "Run";

        private string steerAction = "Steering";
        private string accAction = "Accelerate";
        private string brakeAction = "Brake";

        LocoAvatar avatar;
        Rewired.Player input;

        bool walkProfile;

        public AvatarControl(Rewired.Player playerInput, LocoAvatar playerAvatar)
        {
            input = playerInput;
            avatar = playerAvatar;
        }

        public void SetProfile(string name)
        {
            // Any name other than "walk", null included, makes ProcessInput read the car actions.
            walkProfile = name == "walk";
        }

        public void ProcessInput()
        {
            // Returning early leaves Speed and Direction at whatever they were last set to.
            if (input == null || avatar == null || !avatar.isActiveAndEnabled)
            {
                return;
            }

            float move;
            float turn;
            if (walkProfile)
            {
                move = input.GetAxis(walkForwardAction) - input.GetAxis(walkBackAction);
                turn = input.GetAxis(turnRightAction) - input.GetAxis(turnLeftAction);
            }
            else
            {
                // Abs makes each pedal count whatever its sign; for example, accelerate -0.8 and
                // brake 0.3 give move 0.5.
                move = Mathf.Abs(input.GetAxis(accAction)) - Mathf.Abs(input.GetAxis(brakeAction));
                turn = input.GetAxis(steerAction);
            }

            IAnimator animator = avatar.animType == CPAvatar.AnimType.MALE ? (IAnimator)avatar.avatarMale : avatar.avatarFemale;
            if (animator == null)
            {
                return;
            }

            // With move 0.5 and a runSpeed of 4 while Run is held, Speed becomes 2.
            float speed = input.GetButton(runAction) ? animator.runSpeed : animator.walkSpeed;
            avatar.Speed = Mathf.Clamp(move, -1f, 1f) * speed;
            avatar.Direction = Mathf.Clamp(turn, -1f, 1f);
        }
    }
}
