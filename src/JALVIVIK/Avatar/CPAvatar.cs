/*
 * Base for avatars that pair a character GameObject with one of two animator components, male or
 * female, both kept on the avatar's own GameObject. Awake makes sure both components exist and, if
 * a character is already assigned, wires it up through SetCharacter, which runs SetType and
 * ResetAnimator so only the animator matching animType stays enabled and bound to the character's
 * Animator. Enabling or disabling the avatar shows or hides the character. Subclasses supply the
 * per-physics-step logic and say which input axes exist, and GetAxis checks that before it reads
 * Unity's legacy Input.
 */
using System;
using JALVIVIK.Avatar.Animation;
using UnityEngine;

namespace JALVIVIK.Avatar
{
	public abstract class CPAvatar : MonoBehaviour
	{
		public enum AnimType
		{
			MALE,
			FEMALE
		}

		public enum AIType
		{
			PLAYER,
			NPC
		}

		public GameObject character;

		public string avatarName = "";

		public AnimType animType;

		public AIType aiType = AIType.NPC;

		public bool useRawInput = true;

		[HideInInspector]
		public AvatarMaleAnimator avatarMale;

		[HideInInspector]
		public AvatarFemaleAnimator avatarFemale;

		protected IAnimator currentAnimator;

		protected abstract void FixedUpdate();

		protected abstract bool AllAxisAvailable(string name);

		protected virtual void OnEnable()
		{
			if ((bool)character)
			{
				character.SetActive(value: true);
			}
		}

		protected virtual void OnDisable()
		{
			if ((bool)character)
			{
				character.SetActive(value: false);
			}
		}

		protected virtual void Awake()
		{
			// Reuses an existing component before adding one, so a GameObject that already carries
			// the animators does not get duplicates.
			avatarMale = base.gameObject.GetComponent<AvatarMaleAnimator>();
			if (avatarMale == null)
			{
				avatarMale = base.gameObject.AddComponent<AvatarMaleAnimator>();
			}
			if (avatarMale == null)
			{
				throw new ArgumentNullException("Cannot create AvatarMaleAnimator!");
			}
			avatarFemale = base.gameObject.GetComponent<AvatarFemaleAnimator>();
			if (avatarFemale == null)
			{
				avatarFemale = base.gameObject.AddComponent<AvatarFemaleAnimator>();
			}
			if (avatarFemale == null)
			{
				throw new ArgumentNullException("Cannot create AvatarFemaleAnimator!");
			}
			if (character != null)
			{
				SetCharacter(character);
			}
		}

		protected virtual bool GetButton(KeyCode key)
		{
			return Input.GetKey(key);
		}

		/// <summary>
		/// Any axis the subclass reports as unavailable reads as 0, so a missing input definition
		/// means no input rather than an error. Raw values skip Unity's axis smoothing.
		/// </summary>
		protected virtual float GetAxis(string axisName)
		{
			if (AllAxisAvailable(axisName))
			{
				if (useRawInput)
				{
					return Input.GetAxisRaw(axisName);
				}
				return Input.GetAxis(axisName);
			}
			return 0f;
		}

		/// <summary>
		/// Unity's legacy Input throws for an axis name not defined in the input settings, and this
		/// probe turns that into false so callers can cache availability.
		/// </summary>
		protected virtual bool CheckAxis(string axis)
		{
			try
			{
				Input.GetAxis(axis);
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// The character must not be null here, because SetActive is called on it without a check.
		/// </summary>
		public virtual void SetCharacter(GameObject character)
		{
			this.character = character;
			SetType(animType);
			ResetAnimator();
			character.SetActive(value: true);
		}

		public virtual void SetType(AnimType type)
		{
			animType = type;
			currentAnimator = ((animType == AnimType.MALE) ? ((IAnimator)avatarMale) : ((IAnimator)avatarFemale));
			ResetAnimator();
		}

		public virtual void SetAI(AIType type)
		{
			aiType = type;
		}

		public virtual void SetTransform(Transform pos)
		{
			if (pos != null)
			{
				base.gameObject.transform.rotation = pos.rotation;
				base.gameObject.transform.position = pos.position;
				if (character != null)
				{
					character.transform.position = pos.position;
					character.transform.rotation = pos.rotation;
				}
			}
		}

		/// <summary>
		/// Disables both animators first so that at most one runs, then enables the current one.
		/// Binding happens only while the character's Animator GameObject is active, and the
		/// character must carry an Animator component for this step.
		/// </summary>
		public virtual void ResetAnimator()
		{
			if (!(avatarMale == null) && !(avatarFemale == null))
			{
				avatarMale.enabled = false;
				avatarFemale.enabled = false;
				if ((bool)currentAnimator)
				{
					currentAnimator.enabled = true;
					Animator component = character.GetComponent<Animator>();
					if (component.gameObject.activeSelf)
					{
						currentAnimator.BindAnimator(component);
					}
					currentAnimator.smoothData = useRawInput;
					currentAnimator.Reset();
				}
			}
		}
	}
}
