/*
 * Sets up a SupporterAnimator on the same GameObject once at Start: it chooses stand or sit from
 * state, then leaves the animation free for random or fixes one animation type.
 */
using JALVIVIK.Avatar.Animation;
using UnityEngine;

namespace JALVIVIK.Avatar
{
	public class SupporterAI : MonoBehaviour
	{
		public enum State
		{
			sit,
			stand
		}

		public enum AnimType
		{
			random,
			phone,
			wawing,
			dancing,
			drinking,
			waiting,
			startRace,
			repair
		}

		public State state = State.stand;

		public AnimType animType;

		private void Start()
		{
			SupporterAnimator component = base.gameObject.GetComponent<SupporterAnimator>();
			if (state == State.stand)
			{
				component.StandOn = true;
			}
			else
			{
				component.StandOn = false;
			}
			if (animType == AnimType.random)
			{
				component.Stop = false;
			}
			else
			{
				// Passes the enum's position, for example phone as 1 and repair as 7, so
				// reordering the enum changes which animation plays.
				component.Type = (int)animType;
			}
		}
	}
}
