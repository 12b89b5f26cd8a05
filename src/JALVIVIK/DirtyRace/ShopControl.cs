/*
 * Implements IControl for the shop, with an empty constructor and empty methods, so it reads no
 * input.
 */
using System;
using UnityEngine;
using Rewired;
using Random = UnityEngine.Random;

namespace JALVIVIK.DirtyRace {
	public class ShopControl : IControl {

		public ShopControl(Player playerInput) {
		}

		public void SetProfile(string name) {
		}

		public void ProcessInput() {
		}
	}
}
