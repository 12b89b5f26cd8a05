/*
 * A game mode that forwards calls to whichever Parking in parkings has the id ParkingManager
 * reports as active. StartGame sets that id to the first parking when it is empty, enters that
 * house, switches input to UI mode and saves the profile. ExitGame leaves the house.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
	public class ParkingLot : Game
	{
		#region Public properties
		
		public bool VisibleCars
		{
			set
			{
				// Does nothing when no house is active.
				if( string.IsNullOrEmpty( ParkingManager.Instance.activeParkingHouse ) )
					return;
				
				foreach( Parking park in parkings )
				{
					if( park.id == ParkingManager.Instance.activeParkingHouse )
						park.VisibleCars = value;
				}
			}
		}

		public Transform driveExitPosition
		{
			get
			{
				foreach( Parking park in parkings )
				{
					if( park.id == ParkingManager.Instance.activeParkingHouse )
						return park.driveExitPosition;
				}

				// Returns null when no parking matches the active id.
				return null;
			}
		}

		#endregion

		#region Game

		public override void StartGame()
		{
			base.StartGame();
				
			// Requires at least one entry in parkings.
			if( string.IsNullOrEmpty( ParkingManager.Instance.activeParkingHouse ) )
				ParkingManager.Instance.activeParkingHouse = parkings[ 0 ].id;

			foreach( Parking park in parkings )
			{
				if( park.id == ParkingManager.Instance.activeParkingHouse ) 
					park.EnterParkingHouse( player, gameCtrl );
			}

			ParkingManager.Instance.Dump();

			GM.Instance.gameController.player.SetControllerMode( ControllerMode.UI );
			
			Profile.Instance.Save();
		}

		public override void ExitGame()
		{
			base.ExitGame();

			foreach( Parking park in parkings )
				if( park.id == ParkingManager.Instance.activeParkingHouse ) 
					park.ExitParkingHouse();

			ParkingManager.Instance.Dump();
		}

		#endregion

		#region Fields
		
		/// <summary>
		/// Serialized, but hidden from the inspector.
		/// </summary>
		[HideInInspector][SerializeField]
		public List<Parking> parkings = new List<Parking>();
		
		#endregion
	}
}
