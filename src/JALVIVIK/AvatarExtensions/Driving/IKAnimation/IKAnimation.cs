/*
 * Provides the building blocks for goal-driven limb IK. TransformInfo holds a pose and converts it
 * between world and local space, and IKGoal names a target transform plus an orientation
 * transform. IKAnimatorGoalManager feeds IKGoals to an IKAnimator one at a time and runs a
 * callback once the limb attaches to each. ArmIKAnimator extends IKAnimator for arms by writing
 * the hand's attach state and two shoulder-angle values into Animator parameters. The manager
 * learns that a goal was reached only through the animator's OnAttachStateChanged event, or at
 * once when the animator is already attached to that same goal.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using JALVIVIK.AvatarExtensions.Driving.IKAnimation.GoalManagement;
using UnityEngine;

namespace JALVIVIK.AvatarExtensions.Driving.IKAnimation
{
	[DebuggerStepThrough]
	public struct TransformInfo : IEquatable<TransformInfo>
	{
		public Vector3 Position { get; set; }

		public Quaternion Rotation { get; set; }

		public TransformInfo ToLocal(Transform transform)
		{
			return FromWorldToLocal(transform, Position, Rotation);
		}

		public TransformInfo ToWorld(Transform transform)
		{
			return FromLocalToWorld(transform, Position, Rotation);
		}

		/// <summary>
		/// Position goes through the transform's full inverse, scale included, while rotation only
		/// undoes the transform's world rotation.
		/// </summary>
		public static TransformInfo FromWorldToLocal(Transform transform, Vector3 worldPosition, Quaternion worldRotation)
		{
			TransformInfo result = default(TransformInfo);
			result.Position = transform.InverseTransformPoint(worldPosition);
			result.Rotation = Quaternion.Inverse(transform.rotation) * worldRotation;
			return result;
		}

		public static TransformInfo FromLocalToWorld(Transform transform, Vector3 localPosition, Quaternion localRotation)
		{
			TransformInfo result = default(TransformInfo);
			result.Position = transform.TransformPoint(localPosition);
			result.Rotation = transform.rotation * localRotation;
			return result;
		}

		public override bool Equals(object obj)
		{
			bool result = false;
			if (obj is TransformInfo transformInfo)
			{
				result = Equals(transformInfo);
			}
			return result;
		}

		/// <summary>
		/// Uses Unity's Vector3 and Quaternion == operators, which compare within a small tolerance
		/// rather than exactly.
		/// </summary>
		public bool Equals(TransformInfo other)
		{
			if (Position == other.Position && Rotation == other.Rotation)
			{
				return true;
			}
			return false;
		}

		public static bool operator ==(TransformInfo a, TransformInfo b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(TransformInfo a, TransformInfo b)
		{
			return !(a == b);
		}

		public override int GetHashCode()
		{
			return (unchecked(-388643783 * -1521134295) + Position.GetHashCode()) * -1521134295 + Rotation.GetHashCode();
		}
	}
}
namespace JALVIVIK.AvatarExtensions.Driving.IKAnimation.GoalManagement
{
	public class IKAnimatorGoalManager
	{
		/// <summary>
		/// Pending goals in arrival order. currentAction is the one dequeued last, and its callback
		/// fires on attach.
		/// </summary>
		private Queue<GoalManagerAction> Queue = new Queue<GoalManagerAction>();

		private IKAnimator ikAnimator;

		private IKGoal defaultIKGoal;

		private bool haltProgress;

		private GoalManagerAction currentAction;

		/// <summary>
		/// Set between handing a new goal to the animator and the animator reporting attachment.
		/// While it is set, neither Enqueue nor releasing HaltProgress advances the queue.
		/// </summary>
		private bool waitForTransition;

		public IKAnimator IKAnimator
		{
			get
			{
				return ikAnimator;
			}
			// Moves the OnAttachStateChanged subscription from the old animator to the new one, so
			// events from a replaced animator no longer reach this manager.
			set
			{
				if (ikAnimator != null)
				{
					ikAnimator.OnAttachStateChanged -= HandleOnAttachStateChanged;
				}
				if (value != null)
				{
					value.OnAttachStateChanged += HandleOnAttachStateChanged;
				}
				ikAnimator = value;
			}
		}

		public IKGoal DefaultIKGoal
		{
			get
			{
				return defaultIKGoal;
			}
			// A new default takes effect at once only while the manager is idle. Otherwise it is
			// stored and applied by the next SetDefaultGoal.
			set
			{
				if (value != defaultIKGoal && IKAnimator != null && PreviousActionFinished)
				{
					IKAnimator.IKGoal = value;
				}
				defaultIKGoal = value;
			}
		}

		public bool AutoProgressQueue { get; set; }

		public bool HaltProgress
		{
			get
			{
				return haltProgress;
			}
			set
			{
				// Only the change from halted to running, with auto progress on and no pending
				// transition, advances the queue.
				if (haltProgress && !value && AutoProgressQueue && !waitForTransition)
				{
					ProgressQueue();
				}
				haltProgress = value;
			}
		}

		/// <summary>
		/// The manager is idle when nothing is queued, no goal is awaiting attachment and progress
		/// is not halted.
		/// </summary>
		private bool PreviousActionFinished
		{
			get
			{
				if (Queue.Count == 0 && !waitForTransition && !HaltProgress)
				{
					return true;
				}
				return false;
			}
		}

		public void Enqueue(IKGoal ikGoal, Action action)
		{
			GoalManagerAction goalAction = new GoalManagerAction
			{
				IKGoal = ikGoal,
				ActionOnGoalReached = action
			};
			// Under auto progress an idle manager dequeues and applies the new goal at once, so
			// one Enqueue on an empty queue starts it immediately.
			if (AutoProgressQueue && PreviousActionFinished)
			{
				Queue.Enqueue(goalAction);
				ProgressQueue();
			}
			else
			{
				Queue.Enqueue(goalAction);
			}
		}

		/// <summary>
		/// An empty queue falls back to DefaultIKGoal and clears the current action.
		/// </summary>
		public void ProgressQueue()
		{
			if (Queue.Count > 0)
			{
				SetNextGoal();
			}
			else
			{
				SetDefaultGoal();
			}
		}

		public void ClearQueue()
		{
			Queue.Clear();
			SetDefaultGoal();
		}

		/// <summary>
		/// ForceUpdateAttach refreshes the attach state first. A goal the limb already holds then
		/// completes at once and runs its callback synchronously, instead of waiting for an attach
		/// event.
		/// </summary>
		private void SetNextGoal()
		{
			currentAction = Queue.Dequeue();
			IKAnimator.ForceUpdateAttach();
			if (IKAnimator.Attached && IKAnimator.IKGoal == currentAction.IKGoal)
			{
				waitForTransition = false;
				if (currentAction.ActionOnGoalReached != null)
				{
					currentAction.ActionOnGoalReached();
				}
			}
			else
			{
				IKAnimator.IKGoal = currentAction.IKGoal;
				waitForTransition = true;
			}
		}

		private void SetDefaultGoal()
		{
			IKAnimator.IKGoal = DefaultIKGoal;
			currentAction = null;
			waitForTransition = false;
		}

		/// <summary>
		/// Only attachment matters here, and the queue is not advanced, so later entries wait for
		/// the next ProgressQueue call. currentAction stays set, so a later re-attach runs the same
		/// callback again until SetDefaultGoal clears it.
		/// </summary>
		private void HandleOnAttachStateChanged(bool attachState)
		{
			if (attachState)
			{
				waitForTransition = false;
				if (currentAction != null && currentAction.ActionOnGoalReached != null)
				{
					currentAction.ActionOnGoalReached();
				}
			}
		}
	}
	public class GoalManagerAction
	{
		public IKGoal IKGoal { get; set; }

		public Action ActionOnGoalReached { get; set; }
	}
	[Serializable]
	[DebuggerStepThrough]
	public struct IKGoal : IEquatable<IKGoal>
	{
		[SerializeField]
		private Transform goal;

		[SerializeField]
		private Transform orientationGoal;

		/// <summary>
		/// This field is never assigned, so Nothing is the default goal with both transforms null.
		/// </summary>
		private static IKGoal nothing;

		public static IKGoal Nothing => nothing;

		public Transform Goal
		{
			get
			{
				return goal;
			}
			set
			{
				goal = value;
			}
		}

		public Transform OrientationGoal
		{
			get
			{
				return orientationGoal;
			}
			set
			{
				orientationGoal = value;
			}
		}

		/// <summary>
		/// Compares by Unity object identity, and Unity's == also treats a destroyed object as
		/// equal to null.
		/// </summary>
		public bool Equals(IKGoal other)
		{
			if (Goal == other.Goal && OrientationGoal == other.OrientationGoal)
			{
				return true;
			}
			return false;
		}

		public override bool Equals(object obj)
		{
			bool result = false;
			if (obj is IKGoal ikGoal)
			{
				result = Equals(ikGoal);
			}
			return result;
		}

		public static bool operator ==(IKGoal a, IKGoal b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(IKGoal a, IKGoal b)
		{
			return !(a == b);
		}

		public override int GetHashCode()
		{
			return (unchecked(167384813 * -1521134295) + EqualityComparer<Transform>.Default.GetHashCode(Goal)) * -1521134295 + EqualityComparer<Transform>.Default.GetHashCode(OrientationGoal);
		}
	}
}
namespace JALVIVIK.AvatarExtensions.Driving.IKAnimation.Arm
{
	[Serializable]
	[DebuggerStepThrough]
	public class ArmIKAnimator : IKAnimator
	{
		private Transform lowerArmTransform;

		private Transform upperArmTransform;

		private Transform chestTransform;

		private Transform neckTransform;

		private Transform leftShoulder;

		private Transform rightShoulder;

		/// <summary>
		/// Animator parameter hashes are computed once at Start, so per-frame calls skip string
		/// hashing.
		/// </summary>
		private int handStateHash;

		private int shoulderZHash;

		private int shoulderYHash;

		public DriverHandStates AttachedState { get; set; }

		public DriverHandStates DeattachedState { get; set; }

		public ArmIKAnimator(IKAnimatorInfo info)
			: base(info)
		{
		}

		public override void Start(Animator animator)
		{
			base.Start(animator);
			InitHand();
			InitShoulder();
		}

		public override void Update()
		{
			base.Update();
			UpdateShoulderRotation();
		}

		private void InitHand()
		{
			// The parameter is named after the limb, for example LeftHand_state for
			// AvatarIKGoal.LeftHand. On each attach change it receives AttachedState or
			// DeattachedState as an integer.
			handStateHash = Animator.StringToHash(info.LimbType.ToString() + "_state");
			OnAttachStateChanged += HandleAttachStateChange;
		}

		private void HandleAttachStateChange(bool attached)
		{
			DriverHandStates driverHandStates = (attached ? AttachedState : DeattachedState);
			animator.SetInteger(handStateHash, (int)driverHandStates);
		}

		private void InitShoulder()
		{
			// Any limb other than LeftHand takes the right-arm bones and parameters. The rig must
			// map the chest, neck and both shoulder bones, because UpdateShoulderRotation reads
			// them every frame.
			if (info.LimbType == AvatarIKGoal.LeftHand)
			{
				shoulderYHash = Animator.StringToHash("LeftShoulder_yAxis");
				shoulderZHash = Animator.StringToHash("LeftShoulder_zAxis");
				lowerArmTransform = animator.GetBoneTransform(HumanBodyBones.LeftLowerArm);
				upperArmTransform = animator.GetBoneTransform(HumanBodyBones.LeftUpperArm);
			}
			else
			{
				shoulderYHash = Animator.StringToHash("RightShoulder_yAxis");
				shoulderZHash = Animator.StringToHash("RightShoulder_zAxis");
				lowerArmTransform = animator.GetBoneTransform(HumanBodyBones.RightLowerArm);
				upperArmTransform = animator.GetBoneTransform(HumanBodyBones.RightUpperArm);
			}
			chestTransform = animator.GetBoneTransform(HumanBodyBones.Chest);
			neckTransform = animator.GetBoneTransform(HumanBodyBones.Neck);
			leftShoulder = animator.GetBoneTransform(HumanBodyBones.LeftShoulder);
			rightShoulder = animator.GetBoneTransform(HumanBodyBones.RightShoulder);
		}

		/// <summary>
		/// Builds a body frame from the skeleton: a left-to-right shoulder axis, a chest-to-neck up
		/// axis, and their cross product pointing forward. It projects the upper arm's direction
		/// onto that frame, giving values from -1 to 1. An arm hanging straight down gives y near
		/// -1 and z near 0, and an arm reaching straight ahead gives z near 1.
		/// </summary>
		private void UpdateShoulderRotation()
		{
			Vector3 shoulderAxis = (rightShoulder.position - leftShoulder.position).normalized;
			Vector3 spineUp = (neckTransform.position - chestTransform.position).normalized;
			Vector3 chestForward = Vector3.Cross(shoulderAxis, spineUp);
			Vector3 armDirection = (lowerArmTransform.position - upperArmTransform.position).normalized;
			float shoulderY = Vector3.Dot(armDirection, spineUp);
			float shoulderZ = Vector3.Dot(armDirection, chestForward);
			animator.SetFloat(shoulderYHash, shoulderY);
			animator.SetFloat(shoulderZHash, shoulderZ);
		}
	}
}
