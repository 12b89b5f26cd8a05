/*
 * A panel of colour toggles that writes the index of the chosen rim colour to the ServiceIcon two
 * levels up and calls UpdateValue. Enabling the panel clears every toggle, shows submit/cancel
 * hints and joins FocusManager's active layer; disabling it leaves that layer. A control belongs
 * to this panel when its nearest parent CanvasGroup is the panel's own.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
	public class RimPanel : MonoBehaviour, IFocusHandler
	{
		public Toggle[] colors;
		
		ServiceIcon serviceicon;
		
		CanvasGroup canvasGroup;
		
		void Awake()
		{
			canvasGroup = transform.GetComponent<CanvasGroup>();
		}
		
		void OnEnable()
		{
			// Looked up from the grandparent transform on every enable.
			serviceicon = gameObject.transform.parent.parent.gameObject.GetComponent<ServiceIcon>();
			
			for (int k = 0; k < colors.Length; k++)
			{
				
				colors[k].isOn = false;
				
			}
			
			FocusManager.Instance.ShowHints( Hint.Origin.BottomLeft, Hint.Orientation.Vertical, HintID.SubmitCancel, new Vector2( 0, 90 ) );
			
			FocusManager.Instance.AppendCanvasGroupToActiveLayer( this, gameObject );
		}
		
		void OnDisable()
		{
			FocusManager.Instance.SubtractCanvasGroupFromActiveLayer( this );
		}

		public void ToggleChanged()
		{
			int index = -1;
			// The last toggle that is on wins; with none on, -1 is written.
			for(int i = 0; i < colors.Length; ++i )
			{
				if( colors[i].isOn )
					index = i;
			}
			
			serviceicon.rimColor = (index);
			serviceicon.UpdateValue();
		}
		
		#region IFocusHandler
		
		public FindFocusResult FindFocus(bool force)
		{
			// Always reports UNIMPLEMENTED to FocusManager.
			return FindFocusResult.UNIMPLEMENTED;
		}
		
		public void EnableInteraction()
		{
			canvasGroup.interactable = true;
		}
		
		public void DisableInteraction()
		{
			canvasGroup.interactable = false;
		}
		
		public bool HasButton( Button button )
		{
			CanvasGroup otherGroup = button.gameObject.GetComponentInParent<CanvasGroup>();
			return otherGroup != null && HasCanvasGroup( otherGroup );
		}
		
		public bool HasObject( GameObject obj )
		{
			CanvasGroup otherGroup = obj.GetComponentInParent<CanvasGroup>();
			return otherGroup != null && HasCanvasGroup( otherGroup );
		}
		
		public bool HasCanvasGroup( CanvasGroup cg )
		{
			return ( this.canvasGroup == cg );
		}
		
		public Transform GetTransform()
		{
			return transform;
		}
		
		#endregion
	}
}
