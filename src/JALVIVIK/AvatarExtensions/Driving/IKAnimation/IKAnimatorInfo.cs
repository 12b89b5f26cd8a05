/*
 * Holds serializable per-limb IK settings: speeds for moving toward a goal, and separate attach
 * and detach thresholds for both position and angle. From the chosen limb it derives the matching
 * end bone and IK hint, pairing a hand with its elbow and a foot with its knee. Those two derived
 * values are not serialized, so after Unity deserializes the object they keep their defaults until
 * Start or a LimbType change recomputes them.
 */
using System;
using System.Diagnostics;
using UnityEngine;

namespace JALVIVIK.AvatarExtensions.Driving.IKAnimation
{
	[Serializable]
	[DebuggerStepThrough]
	public class IKAnimatorInfo
	{
		[SerializeField]
		private AvatarIKGoal limbType;

		private HumanBodyBones ikBoneType;

		[Header("Interpolation")]
		[SerializeField]
		private float transitionSpeed;

		[SerializeField]
		private float angularTransitionSpeed;

		[Header("- Attach Distance")]
		[SerializeField]
		private float attachDistance;

		[SerializeField]
		private float deattachDistance;

		[Header("- Attach Angular Distance")]
		[SerializeField]
		private float angularAttachDistance;

		[SerializeField]
		private float angularDeattachDistance;

		private AvatarIKHint hintType;

		/// <summary>
		/// The setter recomputes the derived types only on an actual change, so assigning the same
		/// limb after deserialization does not refresh them, but Start does.
		/// </summary>
		public AvatarIKGoal LimbType
		{
			get
			{
				return limbType;
			}
			set
			{
				if (limbType != value)
				{
					limbType = value;
					SetIKTypes();
				}
			}
		}

		public AvatarIKHint HintType => hintType;

		public HumanBodyBones IKBoneType => ikBoneType;

		public float AttachDistance
		{
			get
			{
				return attachDistance;
			}
			set
			{
				attachDistance = value;
			}
		}

		public float DeattachDistance
		{
			get
			{
				return deattachDistance;
			}
			set
			{
				deattachDistance = value;
			}
		}

		public float AngularAttachDistance
		{
			get
			{
				return angularAttachDistance;
			}
			set
			{
				angularAttachDistance = value;
			}
		}

		public float AngularDeattachDistance
		{
			get
			{
				return angularDeattachDistance;
			}
			set
			{
				angularDeattachDistance = value;
			}
		}

		public float TransitionSpeed
		{
			get
			{
				return transitionSpeed;
			}
			set
			{
				transitionSpeed = value;
			}
		}

		public float AngularTransitionSpeed
		{
			get
			{
				return angularTransitionSpeed;
			}
			set
			{
				angularTransitionSpeed = value;
			}
		}

		/// <summary>
		/// The derived types are filled in right away, so an object built in code is usable without
		/// calling Start.
		/// </summary>
		public IKAnimatorInfo(AvatarIKGoal limbType, float transitionSpeed, float angularTransitionSpeed, float attachDistance, float deattachDistance, float angularAttachDistance, float angularDeattachDistance)
		{
			this.limbType = limbType;
			this.transitionSpeed = transitionSpeed;
			this.angularTransitionSpeed = angularTransitionSpeed;
			this.attachDistance = attachDistance;
			this.deattachDistance = deattachDistance;
			this.angularDeattachDistance = angularDeattachDistance;
			this.angularAttachDistance = angularAttachDistance;
			SetIKTypes();
		}

		public void Start()
		{
			SetIKTypes();
		}

		/// <summary>
		/// Each hand pairs with its elbow hint and each foot with its knee hint.
		/// </summary>
		private void SetIKTypes()
		{
			switch (LimbType)
			{
			case AvatarIKGoal.LeftHand:
				ikBoneType = HumanBodyBones.LeftHand;
				hintType = AvatarIKHint.LeftElbow;
				break;
			case AvatarIKGoal.RightHand:
				ikBoneType = HumanBodyBones.RightHand;
				hintType = AvatarIKHint.RightElbow;
				break;
			case AvatarIKGoal.RightFoot:
				ikBoneType = HumanBodyBones.RightFoot;
				hintType = AvatarIKHint.RightKnee;
				break;
			case AvatarIKGoal.LeftFoot:
				ikBoneType = HumanBodyBones.LeftFoot;
				hintType = AvatarIKHint.LeftKnee;
				break;
			}
		}
	}
}
