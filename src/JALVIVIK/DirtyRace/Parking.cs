/*
 * Runs one parking house. Entering it opens the interior, points the camera and builds the
 * "ParkingUI" canvas. It then subscribes to GM.OnUIEvent and raises "refresh_parking", whose
 * handler places the stored cars and blockades and counts the selectable cars. A car is selected
 * either by a click (CheckCursor, every frame) or by stepping selectedCarIndex with next/prev
 * events; SelectedCar then mirrors the choice into ParkingManager and recolours the icons. Garage,
 * walk and drive events move cars between the player, this house's places and the garage, then
 * switch the GameController mode. EnterParkingHouse must run first, since it stores the player and
 * controller that the other methods use.
 */
using UnityEngine;
using JALVIVIK.Vehicle;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
	/// <summary>
	/// SelectionBase makes a click on any child in the Unity scene view select this object instead.
	/// </summary>
	[SelectionBase]
	public class Parking : MonoBehaviour
	{
		#region Parking API

		bool visibleCars = false;
		string activeParkhouseId;

		/// <summary>
		/// Showing first runs Refresh, which places and activates the cars. Both showing and hiding
		/// then look up each stored car through GM, not the player, and toggle it.
		/// </summary>
		public bool VisibleCars
		{
			get { return visibleCars; }
			set
			{
				if( value )
					Refresh();
					
				// set the visibility
				for(int i = 0; i < positions.Length; ++i )
				{
					string placeId = ParkingManager.Instance.GetParkingPlaceIdForIndex( id, i );
					string carName = ParkingManager.Instance.GetCarForPlace( placeId );
					if( string.IsNullOrEmpty( carName ) == false )
					{
						CarLogic car = GM.Instance.GetCar( carName );
						if( car != null )
						{
							// The flag only follows value when at least one stored car is found,
							// so showing an empty house leaves it unchanged.
							visibleCars = value;
							car.gameObject.SetActive( value );
							car.AiMode = AIMode.Parking;
						}
					}
				}
				
				// Hiding clears the flag even when no car was found.
				if( visibleCars != value && !value )
					visibleCars = false;
			}
		}

		CarLogic selectedCar = null;

		/// <summary>
		/// Setting a car or null mirrors it into ParkingManager and raises
		/// "selectedParkingCarChanged". When the UI exists, it also recolours the icons and sets
		/// which buttons are interactable.
		/// </summary>
		CarLogic SelectedCar
		{
			get { return selectedCar; }
			set
			{
				selectedCar = value;
				
				ParkingManager.Instance.selectedCar = selectedCar;
				
				GM.Instance.Event( GameEventType.UI, "selectedParkingCarChanged", "", 0 );

				// Before EnterParkingHouse creates the UI, only the shared state and the event are
				// updated.
				if( uiObj == null )
					return;

				// set icon states
				Color white = Color.white;
				Color translucent = new Color( 1, 1, 1, 0.2f );

				bool selected = ( selectedCar != null );
				// freeSpace is true when HasFreeSpaceIn returns false for this house.
				bool freeSpace = !ParkingManager.Instance.HasFreeSpaceIn( id );
				bool playersCarNull = player.car == null;

				Image[] images = uiObj.GetComponentsInChildren<Image>();
				
				foreach( Image image in images )
				{
					if( image.name == "Image_Garage" )
					{
						// The garage icon is hidden while a car is selected. Otherwise it is
						// translucent only when freeSpace holds and the player has a car, and
						// white in every other case.
						if( selected == false )
						{
							if( freeSpace && !playersCarNull )
							{
								image.color = translucent;
							}
							else
							{
								image.color = white;
							}
						}
						else
						{
							image.color = Color.clear;
						}
					} 
					
					if( image.name == "Image_Tow" )
					{
						if( selected )
						{
							image.color = white;
						}
						else
						{
							image.color = Color.clear;
						}
					}
					
					if( image.name == "Image_Drive" )
					{
						// The drive icon is white when there is something to drive, either a
						// selected car or the player's own car.
						image.color = (selected || !playersCarNull ? white : translucent);
					}
					
					if( image.name == "Image_Fuel" )
	    				image.color = (selected ? white : translucent);
					
					if( image.name == "Image_Walk" )
					{
						// Walk is greyed out while a car is selected, or when freeSpace holds and
						// the player has a car.
						if( selected || ( freeSpace && !playersCarNull ) )
						{
							image.color = translucent;
						}
						else 
						{
							image.color = white;
						}
					} 
				}

				// enable/disable interaction
				Button[] buttons = uiObj.GetComponentsInChildren<Button>();
				foreach(Button button in buttons)
				{
					// Interactable flags follow the same conditions as the icon colours. For
					// example, Button_Drive is disabled only when nothing is selected and the
					// player has no car.
					if( button.name == "Button_Garage" )
						button.interactable = (freeSpace && !selected && !playersCarNull ? false : true);
					if( button.name == "Button_Drive" )
						button.interactable = (!selected && playersCarNull != false ? false : true);
					if( button.name == "Button_Fuel" )
						button.interactable = (selected ? true : false);
					if( button.name == "Button_Walk" )
					{
						if( selected || ( freeSpace && !playersCarNull ) )
						{
							button.interactable = false;
						}
						else 
						{
							button.interactable = true;
						}
					} 
				}
				
				// With no selection, focus moves to Button_Garage.
				if( selectedCar == null )
					FocusManager.Instance.SetFocus("Button_Garage");
			}
		}
		#endregion

		#region Monobehaviour
		
		/// <summary>
		/// Near clip distance applied to the camera on entering.
		/// </summary>
		public float nearClipping = 1f;
		#pragma warning disable 0414
		/// <summary>
		/// Ride height passed to SetPosition for each car that Refresh parks.
		/// </summary>
		public float minRideHeight = 0.22f;
		
		/// <summary>
		/// Key of this house in ParkingManager; place ids are derived from it plus an index into
		/// positions.
		/// </summary>
		public string id;
		public GameObject interior;
		public GameObject door;
		public GameObject saleBoard;

		public Transform cameraTransform;

		GameObject uiObj;
		IFocusHandler layer = null;
		/// <summary>
		/// -1 means no car is selected. Indices 0 to maxNumberOfCars-1 cover the parked cars in
		/// place order, with the last index reserved for the player's current car when there is
		/// one.
		/// </summary>
		int selectedCarIndex = -1;
		int maxNumberOfCars = 0;

		public Transform driveExitPosition;
		/// <summary>
		/// One transform per parking place; index i is the place index passed to
		/// GetParkingPlaceIdForIndex.
		/// </summary>
		public Transform[] positions;
		public GameObject blockade;
		
		/// <summary>
		/// Container that PlaceClosings creates on first use under this object to hold the
		/// instantiated blockades.
		/// </summary>
		GameObject blockades;

		/// <summary>
		/// Resets the house to its closed look. The sale board shows when ParkingManager reports
		/// the house unavailable, the interior is hidden and the door is shown. Clicks are ignored
		/// until the house is entered.
		/// </summary>
		void OnEnable()
		{
			float price = ParkingManager.Instance.GetParkingHousePrice( id );
			
			if( saleBoard != null )
				saleBoard.SetActive( !ParkingManager.Instance.IsParkingHouseAvailable( id ) );
			
			if( interior != null )
				interior.SetActive( false );
			
			if( door != null )
				door.SetActive( true );

			inParkingHouse = false;
		}

		public void EnterParkingHouse( Driver player, GameController gameCtrl )
		{
			GM.Instance.RegisterMenuButtonHandler( OnMenuButtonDown );

			// Stored before any other step because Refresh, Garage, Driving and Walking all read
			// these fields.
			this.player = player;
			this.gameCtrl = gameCtrl;

			if( interior != null )
				interior.SetActive( true );
			
			if( door != null )
				door.SetActive( false );
			
			if( saleBoard != null )
				saleBoard.SetActive( false );

			CameraManager.Instance.SetTransform( cameraTransform.position, cameraTransform.rotation );
			CameraManager.Instance.SetNearClipping( nearClipping );
			
			// create UI
			uiObj = GM.Instance.CreateUI( "ParkingUI", 200 );
			if( uiObj != null )
			{
				mainIcons = uiObj.GetComponentInChildren<MainIconsParking>();
				
				var carInfoButtons = uiObj.GetComponentsInChildren<Button>();

				foreach( var carInfoButton in carInfoButtons )
					if( carInfoButton.name == "Button_InfoCar" )
						this.carinfoButton = carInfoButton.gameObject;

				// Update compares this handler with FocusManager's active layer to decide which
				// hints to show.
				layer = mainIcons.GetComponent<MainIconsParking>();
			}
			
			// Subscribing before raising "refresh_parking" lets ProcessUIEvent receive that event
			// and call Refresh after the 0.01 delay.
			GM.OnUIEvent += ProcessUIEvent;
			
			GM.Instance.Event( GameEventType.UI, "refresh_parking", null, 0.01f );
			
			PlaceClosings();

			CameraManager.Instance.SetCamera( "ParkingLot", false );
			
			// Assigning null runs the setter, which gives the icons and buttons their initial
			// no-selection state.
			SelectedCar = null;
			
			InitCarSelector();
			
			// put previous car in parking lot			
			if( gameCtrl.PreviousMode == GameController.Mode.DRIVE )
			{
				// When coming from driving, the player's car is parked at carPosition and stopped.
				// With no car, TransferFuel is called for this house instead.
				CarLogic car = GM.Instance.Player.car;
				if( car != null )
				{
					car.SetPosition( carPosition.position, carPosition.rotation );
					car.ResetTireTemperature();
					
					GM.Instance.Player.AI = AIMode.Stop;
				}
				else
				{
					ParkingManager.Instance.TransferFuel( id );
				}
			}
			
			// Set last, so CheckCursor accepts clicks only after setup has finished.
			inParkingHouse = true;
		}
		
		/// <summary>
		/// Undoes EnterParkingHouse: unregisters the handlers, destroys the UI, restores the closed
		/// look and hides the stored cars.
		/// </summary>
		public void ExitParkingHouse()
		{
			GM.Instance.UnregisterMenuButtonHandler( OnMenuButtonDown );

			if( uiObj != null )
				Destroy( uiObj );
			
			GM.OnUIEvent -= ProcessUIEvent;
			
			if( interior != null )
				interior.SetActive( false );
			
			if( door != null )
				door.SetActive( true );
			
			VisibleCars = false;

			inParkingHouse = false;
			
			FocusManager.Instance.RemoveHints();
			FocusManager.Instance.Cleanup();
		}
		
		/// <summary>
		/// Each frame handles mouse picking first. Then, while the parking icons are the active
		/// focus layer, it chooses which hints to show.
		/// </summary>
		void Update()
		{
			CheckCursor();

			// hint
			if( FocusManager.Instance.IsIFocusHandlerOnActiveLayer( layer ) )
			{
				// A selected car with no notepad open adds the car info hint and shows the info
				// button. Otherwise only the change-car hint shows and the button is hidden.
				if( selectedCarIndex != -1 && mainIcons.carInfo == null )
				{
					FocusManager.Instance.ShowHints( Hint.Origin.BottomRight, Hint.Orientation.Vertical, HintID.ParkingA,
							new Hint( "common.hint.change_car", "UIPageNext", "UIPagePrev" ),
							new Hint( "common.hint.show_carinfo", "UISubmitSecondary" )
					);

					carinfoButton.gameObject.SetActive(true);
				}
				else
				{
					FocusManager.Instance.ShowHints( Hint.Origin.BottomRight, Hint.Orientation.Vertical, HintID.ParkingB,
							new Hint( "common.hint.change_car", "UIPageNext", "UIPagePrev" )
					);

					carinfoButton.gameObject.SetActive(false);
				}
			}
		}
		
		#endregion

		#region Parking methods
		
		/// <summary>
		/// Rebuilds the house from ParkingManager. It re-reads the player from GM, warns when they
		/// own no cars, and activates each stored car at its place.
		/// </summary>
		void Refresh()
		{
			player = GM.Instance.Player;
			if( player == null )
				return;

			if( player.NumberOfCars == 0 )
				GM.Instance.Dialog( player.Name, "parking_no_car", true, 0.5f );

			if( gameCtrl.ActiveMode == GameController.Mode.PARKING )
				player.AI = AIMode.Stop;

			// add cars to parking house
			for(int i = 0; i < positions.Length; ++i )
			{
				string placeId = ParkingManager.Instance.GetParkingPlaceIdForIndex( id, i );
				string carName = ParkingManager.Instance.GetCarForPlace( placeId );
				if( string.IsNullOrEmpty( carName ) == false )
				{
					CarLogic car = player.GetCar( carName );
					if( car != null )
					{
						car.gameObject.SetActive( true );
						car.AiMode = AIMode.Parking;
						visibleCars = true;
						car.SetPosition( positions[i].position, positions[i].rotation, minRideHeight );
					}
					else
					{
						// A place naming a car the player no longer owns is cleared from
						// ParkingManager.
						ParkingManager.Instance.RemoveCar( carName );
					}
				}
			}

			// Blockades and the selector count are rebuilt after the cars change.
			PlaceClosings();
			InitCarSelector();
		}

		/// <summary>
		/// Example: with the player driving a car and places 0 and 2 of four occupied,
		/// maxNumberOfCars becomes 3.
		/// </summary>
		void InitCarSelector()
		{
			maxNumberOfCars = 0;
			if( player != null && player.car != null )
				maxNumberOfCars++;
			for(int i = 0; i < positions.Length; ++i )
			{
				string placeId = ParkingManager.Instance.GetParkingPlaceIdForIndex( id, i );
				string carName = ParkingManager.Instance.GetCarForPlace( placeId );
				if( string.IsNullOrEmpty( carName ) == false )
					maxNumberOfCars++;
			}

			FocusManager.Instance.FindFocusIfNeeded();
		}

		/// <summary>
		/// Clears the outline, the index and any open Carinfo notepad, then assigns null so the
		/// icons reset.
		/// </summary>
		void DeselectCar()
		{
			if( previousCar != null )
			{
				previousCar.UseOutline = false;
				previousCar = null;
			}
			selectedCarIndex = -1;

			if( carInfo != null )
			{
				GM.Instance.HideWindow("Carinfo");
				carInfo = null;
				mainIcons.carInfo = null;
				mainIcons.UpdateNavigation();
			}

			SelectedCar = null;
		}
		
		/// <summary>
		/// Opens a Carinfo notepad for the car, placed on the side chosen by the car's screen x
		/// position.
		/// </summary>
		void SelectCar( CarLogic car )
		{
			SelectedCar = car;

			selectedCarIndex = GetIndexForCarname( car.name );

			// create NotepadCarInfo
			GameObject notepadObj = GM.Instance.CreateUI( "Carinfo" );
			carInfo = notepadObj.GetComponent<NotepadCarInfo>();
			if( carInfo != null )
			{
				carInfo.RepositionTo( (Camera.main.WorldToScreenPoint(car.transform.position).x > 900) ); // 900 pixel from the left of the screen because it's just where the notepad is twean
				carInfo.Car = SelectedCar;
				mainIcons.carInfo = carInfo;
				mainIcons.UpdateNavigation();
			}
		}
		
		/// <summary>
		/// Maps selectedCarIndex to a car name and selects that car; an index of -1 deselects
		/// instead.
		/// </summary>
		void PickCar( bool repick = false )
		{
			if( selectedCarIndex == -1 )
			{
				DeselectCar();
				return;
			}

			string carName = GetCarNameForCurrentValue();
			if( string.IsNullOrEmpty( carName ) )
				return;
			
			CarLogic car = player.GetCar( carName );
			
			if( car != null )
			{
				// With repick, as sent by "show_info", the outlines are left untouched and only
				// the notepad for the current car is reopened.
				if( previousCar != null && repick == false )
					previousCar.UseOutline = false;
				
				previousCar = car;
				
				if( repick == false )
					previousCar.UseOutline = true;
				
				SelectCar( car );
			}
		}
		
		/// <summary>
		/// Inverse of GetCarNameForCurrentValue. The player's current car maps to the last index,
		/// while parked cars count up in place order and skip empty places. Example: places [A,
		/// empty, B] give B index 1.
		/// </summary>
		int GetIndexForCarname( string carName )
		{
			if( string.IsNullOrEmpty( carName ) )
				return -1;
			
			if( player != null && player.car != null && carName == player.car.name )
				return maxNumberOfCars - 1;
			
			int result = -1;
			for(int i = 0; i < positions.Length; ++i )
			{
				string placeId = ParkingManager.Instance.GetParkingPlaceIdForIndex( id, i );
				string carId = ParkingManager.Instance.GetCarForPlace( placeId );
				if( string.IsNullOrEmpty( carId ) == false )
				{
					result++;
					
					if( carId == carName )
					{
						return result;
					}
				}
			}
			return -1;
		}

		/// <summary>
		/// Walks the places the same way as GetIndexForCarname and returns the car at
		/// selectedCarIndex, or null when nothing matches.
		/// </summary>
		string GetCarNameForCurrentValue()
		{
			if( player != null && player.car != null && selectedCarIndex == maxNumberOfCars - 1 )
				return player.car.name;
			
			int num = -1;
			for(int i = 0; i < positions.Length; ++i )
			{
				string placeId = ParkingManager.Instance.GetParkingPlaceIdForIndex( id, i );
				string carId = ParkingManager.Instance.GetCarForPlace( placeId );
				if( string.IsNullOrEmpty( carId ) == false )
				{
					num++;
					if( num == selectedCarIndex )
					{
						return carId;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Input is ignored until the house is entered, the player owns cars, a camera is active
		/// and GM reports a valid click.
		/// </summary>
		void CheckCursor()
		{
			if( inParkingHouse == false )
				return;

			if( player == null || player.CarList == null || player.CarList.Count == 0 || CameraManager.Instance.ActiveCamera == null )
				return;

			if( !GM.Instance.IsValidClick )
				return;

			RaycastHit hit;

			// identify a hit
			Vector2 mousePosition = Input.mousePosition;
			// Layer mask covering the "Component" and "Outline" layers; the ray reaches 100 units.
			int raycastLayer = 0;
			raycastLayer |= 1 << LayerMask.NameToLayer( "Component" );
			raycastLayer |= 1 << LayerMask.NameToLayer( "Outline" );
			if( Physics.Raycast( CameraManager.Instance.ActiveCamera.ScreenPointToRay( mousePosition ), out hit, 100.0f, raycastLayer ) )
			{
				CarLogic car = hit.collider.transform.GetComponentInParent<CarLogic>();
				// Releasing the left button over a car moves the outline to it and selects it.
				// Releasing over any other collider does nothing.
				if( Input.GetMouseButtonUp( 0 ) )
				{
					if( car != null )
					{
						if( previousCar != null && car != previousCar )
							previousCar.UseOutline = false;
						
						previousCar = car;

						if( previousCar != null )
							previousCar.UseOutline = true;
						
						SelectCar( car );
					}
				}
			}
			else
			{
				// Releasing the button over empty space deselects.
				if( Input.GetMouseButtonUp( 0 ) )
				{
					DeselectCar();
				}
			}
		}

		void ProcessUIEvent(string eventName, string data)
		{
			switch(eventName)
			{
			case "garage":
				this.Garage();
				break;
			case "walk":
				Walking();
				break;
			case "refresh_parking":
				Refresh();
				break;
			case "drive_selected":
				Driving();
				break;
			
			// Closing the notepad clears the selected car but keeps selectedCarIndex and the
			// outline.
			case "notepad_hided":
				SelectedCar = null;
				mainIcons.carInfo = null;
				mainIcons.UpdateNavigation();
				break;
			// The cycle includes -1 (no selection) as a step. With 3 cars, next goes 1, 0, -1,
			// then -2 wraps to 2. Prev from 2 goes to 3, which wraps to -1.
			case "next_car":
				selectedCarIndex--;
				if( selectedCarIndex < -1 )
					selectedCarIndex = (maxNumberOfCars -1);
				
				PickCar(false);
				break;
			case "prev_car":
				selectedCarIndex++;
				if( selectedCarIndex >= maxNumberOfCars )
					selectedCarIndex = -1;

				PickCar(false);
				break;
			case "show_info":
				PickCar( true );				
				break;
			}
		}

		void Garage()
		{
			if( player.Busy )
				return;

			// A selected car is sent to the garage. If the player is driving a different car, that
			// car is parked here, removed from the player and the profile is saved.
			if( SelectedCar != null )
			{
				if( player.car != null )
				{
					if( player.car == SelectedCar )
					{
						player.car.UseOutline = false;
						ParkingManager.Instance.MoveCarToGarage( player.car.name );
					}
					else
					{
						ParkingManager.Instance.MoveCarToGarage( SelectedCar.name );

						ParkingManager.Instance.MoveCar( player.car.name, id );
						player.RemoveCar( "" );

						Profile.Instance.Save();
					}
				}
				else
				{
					ParkingManager.Instance.MoveCarToGarage( SelectedCar.name );
				}
				
				GM.Instance.Event( GameEventType.UI, "hide_notepad", "", 0 );
			}
			else
			{
				// With no selection, only the player's current car, if any, is parked here.
				if( player.car != null )
				{
					ParkingManager.Instance.MoveCar( player.car.name, id );
					player.RemoveCar( "" );

					Profile.Instance.Save();
				}
			}
			gameCtrl.SwitchMode( GameController.Mode.GARAGE );
		}

		/// <summary>
		/// When the selected car differs from the player's current car, the selected car leaves its
		/// place, the current car takes a place here, and the selected car becomes the player's
		/// active car. The resulting car is moved to driveExitPosition and the mode switches to
		/// DRIVE; with no car, nothing happens.
		/// </summary>
		void Driving()
		{
			if( player == null )
				return;

			CarLogic car = player.car;
			if( SelectedCar != null && SelectedCar != car )
			{
				ParkingManager.Instance.RemoveCar( selectedCar.name );
				
				if( car != null )
					ParkingManager.Instance.MoveCar( car.name, id );
				
				player.SetActiveCar( selectedCar.name, false );
				
				car = player.car;
			}
			
			if( car != null )
			{
				car.UseOutline = false;
                GM.Instance.Event(GameEventType.UI, "hide_notepad", "", 0);
				car.SetPosition( driveExitPosition.position, driveExitPosition.rotation );
				GM.Instance.Player.AI = AIMode.Player;
				gameCtrl.SwitchMode( GameController.Mode.DRIVE );
			}
		}

		/// <summary>
		/// A busy player is ignored. Otherwise the player's current car is parked here, removed
		/// from the player and saved, then the mode switches to DRIVE.
		/// </summary>
		void Walking()
		{
			if( player.Busy )
				return;

			if( player.car != null )
			{
				ParkingManager.Instance.MoveCar( player.car.name, id );
				player.RemoveCar( "" );

				Profile.Instance.Save();
			}

			gameCtrl.SwitchMode( GameController.Mode.DRIVE );
		}

		#endregion

		/// <summary>
		/// Needs the blockade prefab. It clears the old blockades and places one on every place
		/// that ParkingManager reports unavailable.
		/// </summary>
		void PlaceClosings()
		{
			if( blockade == null )
				return;
			
			if( blockades == null )
			{
				blockades = new GameObject("Blockades");
				blockades.transform.SetParent( gameObject.transform, false );
			}
			
			ClearBlockades();
			
			for(int i = 0; i < positions.Length; ++i )
			{
				string placeId = ParkingManager.Instance.GetParkingPlaceIdForIndex( id, i );
				if( ParkingManager.Instance.GetPlaceIsAvailable( placeId ) == false )
					BlockPosition( i );
			}
		}
		
		void ClearBlockades()
		{
			foreach( Transform child in blockades.transform )
			{
				// Unity defers Destroy to the end of the frame, so old blockades exist alongside
				// the new ones until then.
				Destroy( child.gameObject );
			}
		}
		
		void BlockPosition( int pos )
		{
			// Instantiated into the container, moved to the place's world position and rotation,
			// and activated in case the prefab is inactive.
			GameObject closingObj = Instantiate( blockade ) as GameObject;
			closingObj.transform.SetParent( blockades.transform, false );
			closingObj.transform.position = positions[ pos ].position;
			closingObj.transform.rotation = positions[ pos ].rotation;
			closingObj.SetActive(true);
		}

		#region ctor
		
		void OnMenuButtonDown()
		{
			// && binds tighter than ||, so this drives when a car is selected or the player has a
			// car, and walks otherwise.
			if( SelectedCar != null || player != null && player.car != null )
				Driving();
			else
				Walking();
		}
		
		NotepadCarInfo carInfo = null;
		
		MainIconsParking mainIcons = null;

		#endregion

		CarLogic previousCar = null;

		Driver player;
		GameController gameCtrl;
		/// <summary>
		/// Where the car the player arrived in is parked on entering.
		/// </summary>
		public Transform carPosition;

		bool inParkingHouse;

		/// <summary>
		/// Shown or hidden each frame by Update together with the car info hint.
		/// </summary>
		public GameObject carinfoButton;
	}
}
