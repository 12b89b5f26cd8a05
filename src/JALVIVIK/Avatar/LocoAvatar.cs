/*
 * Drives locomotion on top of CPAvatar. For a PLAYER with isProcessInput on, each FixedUpdate
 * turns the Vertical, Horizontal, Strafe and Fire1 inputs into the current animator's Speed,
 * Direction, Strafe and Run parameters. It then copies the character's position, rotation and
 * scale onto this GameObject, so the avatar follows the character. OnEnable probes once which axes
 * exist and caches the result for AllAxisAvailable. It also captures this GameObject's parent as
 * the collection that Show, Hide and ChangeParent move or toggle, so those calls need the
 * component to have been enabled first.
 */
using System;
using JALVIVIK.Avatar.Animation;
using UnityEngine;

namespace JALVIVIK.Avatar
{
	public class LocoAvatar : CPAvatar
	{
		public const string moveAxis = "Vertical";

		public const string turnAxis = "Horizontal";

		public const string strafeAxis = "Strafe";

		public const string runButton = "Fire1";

		protected Transform collectionTransform;

		private bool moveAxisAvailable;

		private bool turnAxisAvailable;

		private bool strafeAxisAvailable;

		private bool runButtonAvailable;

		public bool isProcessInput = true;

		/// <summary>
		/// Margin above walkSpeed that the animator's current speed must exceed before, with run
		/// released, it is eased down instead of clamped.
		/// </summary>
		private float walkSpeedLimit = 0.2f;

		public float SpeedFactor
		{
			get
			{
				if (currentAnimator != null)
				{
					return currentAnimator.SpeedFactor;
				}
				return 1f;
			}
			set
			{
				if (currentAnimator != null)
				{
					currentAnimator.SpeedFactor = value;
				}
			}
		}

		/// <summary>
		/// These accessors require the current animator to be a LocoAnimator, because any other
		/// type fails the cast.
		/// </summary>
		public bool Idle => ((LocoAnimator)currentAnimator).idle;

		public float Speed
		{
			get
			{
				return ((LocoAnimator)currentAnimator).Speed;
			}
			// Speeds above 1 also switch Run on: 1.5 sets Run true and 0.8 sets it false.
			set
			{
				LocoAnimator locoAnimator = (LocoAnimator)currentAnimator;
				locoAnimator.Speed = value;
				locoAnimator.Run = value > 1f;
			}
		}

		public float Direction
		{
			get
			{
				return ((LocoAnimator)currentAnimator).Direction;
			}
			set
			{
				((LocoAnimator)currentAnimator).Direction = value;
			}
		}

		public void Show()
		{
			collectionTransform.gameObject.SetActive(value: true);
			// Children are re-activated one by one, because a child deactivated on its own stays
			// inactive when only its parent is enabled.
			foreach (Transform child in collectionTransform)
			{
				child.gameObject.SetActive(value: true);
			}
		}

		public void Hide()
		{
			collectionTransform.gameObject.SetActive(value: false);
		}

		public void ChangeParent(Transform parent, Vector3 position, Quaternion rotation)
		{
			collectionTransform.parent = parent;
			collectionTransform.localPosition = position;
			collectionTransform.localRotation = rotation;
			ResetChildPosition();
		}

		public void ResetChildPosition()
		{
			for (int i = 0; i < collectionTransform.childCount; i++)
			{
				collectionTransform.GetChild(i).localPosition = Vector3.zero;
				collectionTransform.GetChild(i).localRotation = Quaternion.identity;
			}
			character.transform.localPosition = Vector3.zero;
			character.transform.localRotation = Quaternion.identity;
		}

		/// <summary>
		/// Axis availability is probed only for a PLAYER at enable time. An avatar switched to
		/// PLAYER later keeps its flags false, so GetAxis returns 0 for every axis until
		/// ValidateInput runs.
		/// </summary>
		protected override void OnEnable()
		{
			if (aiType == AIType.PLAYER)
			{
				if (moveAxis.Length == 0 || turnAxis.Length == 0 || strafeAxis.Length == 0)
				{
					throw new ArgumentNullException("Missing input axis! Please set up each axis!");
				}
				ValidateInput();
			}
			base.OnEnable();
			SetCharacterPosition();
			collectionTransform = base.transform.parent;
		}

		protected override void FixedUpdate()
		{
			if (aiType == AIType.PLAYER && isProcessInput)
			{
				ProcessInput();
			}
			SetCharacterPosition();
		}

		private void SetCharacterPosition()
		{
			if ((bool)character)
			{
				base.gameObject.transform.position = character.transform.position;
				base.gameObject.transform.rotation = character.transform.rotation;
				base.gameObject.transform.localScale = character.transform.localScale;
			}
		}

		/// <summary>
		/// The keys equal the moveAxis, turnAxis, strafeAxis and runButton constants, and any other
		/// name counts as unavailable.
		/// </summary>
		protected override bool AllAxisAvailable(string name)
		{
			return name switch
			{
				"Vertical" => moveAxisAvailable, 
				"Horizontal" => turnAxisAvailable, 
				"Strafe" => strafeAxisAvailable, 
				"Fire1" => runButtonAvailable, 
				_ => false, 
			};
		}

		public virtual void ProcessInput()
		{
			if (currentAnimator != null)
			{
				float currentSpeed = currentAnimator.GetFloat("Speed");
				float targetSpeed = GetAxis("Vertical");
				// With run held, any forward input jumps to runSpeed and any backward input to
				// -runSpeed, while zero input stays zero.
				if (GetAxis("Fire1") > 0f)
				{
					currentAnimator.SetBool("Run", paramValue: true);
					if (targetSpeed > 0f)
					{
						targetSpeed = currentAnimator.runSpeed;
					}
					if (targetSpeed < 0f)
					{
						targetSpeed = 0f - currentAnimator.runSpeed;
					}
				}
				else if (currentSpeed > currentAnimator.walkSpeed + walkSpeedLimit)
				{
					// When run is released but speed is still above walkSpeed + walkSpeedLimit,
					// speed eases toward walkSpeed by Time.deltaTime, which inside FixedUpdate is
					// the fixed step. With walkSpeed 1, current speed 1.5 and a 0.02 step, the
					// target becomes 1.49.
					targetSpeed = Mathf.Lerp(currentSpeed, currentAnimator.walkSpeed, Time.deltaTime);
					currentAnimator.SetBool("Run", paramValue: false);
				}
				else
				{
					// While walking, forward input is capped at walkSpeed and backward input
					// passes through unchanged.
					if (targetSpeed > currentAnimator.walkSpeed)
					{
						targetSpeed = currentAnimator.walkSpeed;
					}
					currentAnimator.SetBool("Run", paramValue: false);
				}
				currentAnimator.SetFloat("Direction", GetAxis("Horizontal"));
				currentAnimator.SetFloat("Speed", targetSpeed);
				currentAnimator.SetFloat("Strafe", GetAxis("Strafe"));
			}
		}

		/// <summary>
		/// Returns true only when all four inputs are defined, but caches each flag separately so
		/// the available inputs still work.
		/// </summary>
		public bool ValidateInput()
		{
			moveAxisAvailable = CheckAxis("Vertical");
			turnAxisAvailable = CheckAxis("Horizontal");
			strafeAxisAvailable = CheckAxis("Strafe");
			runButtonAvailable = CheckAxis("Fire1");
			if (moveAxisAvailable && turnAxisAvailable && strafeAxisAvailable)
			{
				return runButtonAvailable;
			}
			return false;
		}
	}
}
