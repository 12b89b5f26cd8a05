/*
 * Builds and queries an in-memory catalog of vehicle parts for sale. ParseBrand fills the shared
 * items list lazily. On its first call it adds one ShopItem per localized product key. For each
 * brand, once, it adds the prefab paths and the turbo and vision DLC entries that start with that
 * brand's name and a slash, then drops items with empty product IDs and re-sorts. GetItem starts
 * this loading from the first letter of a product ID, while Search, GetItemsByBrand,
 * GetItemsByCategory and GetTypesByBrand only scan what is already loaded, so a brand never parsed
 * yields no results from them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using JALVIVIK.Vehicle;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
	/// <summary>
	/// Holds per-instance catalog state (items, parsedBlueprints, parsedBrands) beside static
	/// lookup tables shared by all instances; nothing here locks, so calls are expected from one
	/// thread.
	/// </summary>
	public class Shop
	{
		/// <summary>
		/// Shop grouping of component types; categoryTypes holds the members of every category
		/// except Wheel and None.
		/// </summary>
		public enum Category
		{
			Cooling = 0,
			MotorElectric = 1,
			Interior = 2,
			Engine = 3,
			Brake = 4,
			Filter = 5,
			Suspension = 6,
			Drive = 7,
			Swaybar = 8,
			Battery = 9,
			Gear = 10,
			Exhaust = 11,
			Booster = 12,
			Steering = 13,
			Body = 14,
			Carburetor = 15,
			Electric = 16,
			Rim = 17,
			Tire = 18,
			Wheel = 19,
			/// <summary>
			/// Fallback returned by GetCategoryForType when a component type is listed under no
			/// category.
			/// </summary>
			None = 20
		}

		/// <summary>
		/// Sort key handed to ShopItemComparer; GetItemsByBrand always uses CATEGORY and ParseBrand
		/// always uses PRODUCTID, while the other sorts take the caller's choice.
		/// </summary>
		public enum OrderBy
		{
			CATEGORY = 0,
			TYPE = 1,
			PRODUCTID = 2
		}

		/// <summary>
		/// Maps each category to its component types; it has 19 keys, with Wheel and None left out,
		/// which is why GetCategoryForType skips those two before indexing. The field is public,
		/// static and mutable, so any change affects every Shop, and removing a key would make
		/// GetCategoryForType throw KeyNotFoundException. Insertion order here differs from enum
		/// order, but lookups iterate the enum, so the order written here has no effect.
		/// </summary>
		public static Dictionary<Category, VComponent[]> categoryTypes = new Dictionary<Category, VComponent[]>
		{
			{ Category.Cooling, new VComponent[] { VComponent.Thermostat, VComponent.Fan, VComponent.Radiator, VComponent.WaterPump, VComponent.Intercooler } },
			{ Category.Electric, new VComponent[] { VComponent.HeadLight, VComponent.TailLight, VComponent.Horn, VComponent.Fusebox, VComponent.RaceLight } },
			{ Category.MotorElectric, new VComponent[] { VComponent.Ignition, VComponent.Sparks, VComponent.Starter, VComponent.Generator, VComponent.DriveBelt } },
			{ Category.Interior, new VComponent[] { VComponent.Dashboard, VComponent.Speedometer, VComponent.RpmGauge, VComponent.WaterTempGauge, VComponent.OilTempGauge, VComponent.BatteryChargeGauge, VComponent.BatteryLevelGauge, VComponent.FuelLevelGauge, VComponent.ClockGauge, VComponent.BoostGauge, VComponent.TireTempGauge, VComponent.MultiGauge } },
			{ Category.Engine, new VComponent[] { VComponent.Motor } },
			{ Category.Brake, new VComponent[] { VComponent.Brake } },
			{ Category.Filter, new VComponent[] { VComponent.AirFilter, VComponent.OilFilter } },
			{ Category.Suspension, new VComponent[] { VComponent.Suspension, VComponent.SwayBar } },
			{ Category.Drive, new VComponent[] { VComponent.Hub, VComponent.DriveShaft, VComponent.HalfAxle } },
			{ Category.Swaybar, new VComponent[] { VComponent.AntiRollBar } },
			{ Category.Battery, new VComponent[] { VComponent.Battery } },
			{ Category.Gear, new VComponent[] { VComponent.GearBox, VComponent.Clutch, VComponent.DifferentialBox } },
			{ Category.Exhaust, new VComponent[] { VComponent.ExhaustManifold, VComponent.ExhaustMidpipe, VComponent.Muffler, VComponent.StagePipe } },
			{ Category.Booster, new VComponent[] { VComponent.Supercharger, VComponent.Turbo } },
			{ Category.Steering, new VComponent[] { VComponent.Steering, VComponent.SteeringWheel } },
			{ Category.Body, new VComponent[] { VComponent.Wing, VComponent.Cover, VComponent.AirIntake, VComponent.Bed, VComponent.Tow } },
			{ Category.Carburetor, new VComponent[] { VComponent.Carburetor } },
			{ Category.Rim, new VComponent[] { VComponent.Rim } },
			{ Category.Tire, new VComponent[] { VComponent.Tire } }
		};

		/// <summary>
		/// Built-in resource paths of the form Brand/PartName; ParseBrand picks entries by the
		/// prefix brand name plus slash, so an entry's position in the array does not matter, only
		/// its prefix. ParseBrand adds one item per matching entry and does not check for repeats.
		/// An entry listed under another brand's block still belongs to the brand named in its
		/// prefix.
		/// </summary>
		public static string[] prefabs = new string[]
		{
			"None/AirFilter", "None/Antiroll12F", "None/Antiroll12R", "None/Antiroll15F", "None/Antiroll15R", "None/Antiroll25F", "None/Antiroll25R",
			"None/Antiroll32F", "None/Antiroll32R", "None/Antiroll40F", "None/Antiroll40R", "None/Antiroll53F", "None/Antiroll53R", "None/Antiroll55F",
			"None/Antiroll55R", "None/Antiroll18F", "None/Antiroll18R", "None/Antiroll20F", "None/Antiroll20R", "None/Antiroll22F", "None/Antiroll22R",
			"None/Antiroll28F", "None/Antiroll28R", "None/Antiroll30F", "None/Antiroll30R", "None/Antiroll35F", "None/Antiroll35R", "None/Antiroll38F",
			"None/Antiroll38R", "None/Antiroll42F", "None/Antiroll42R", "None/Antiroll45F", "None/Antiroll45R", "None/Antiroll48F", "None/Antiroll48R",
			"None/Antiroll60F", "None/Antiroll60R", "None/Antiroll65F", "None/Antiroll65R", "None/AntirollF", "None/AntirollR", "None/Battery",
			"None/Battery_66", "None/Battery_75", "None/Battery_Sport", "None/Battery_66_Sport", "None/Battery_75_Sport", "None/Battery_Racing",
			"None/Battery_66_Racing", "None/Battery_75_Racing", "None/BrakeF", "None/BrakeR", "None/Clutch", "None/DriveBeltL4", "None/DriveBeltL6",
			"None/DriveBeltV6", "None/DriveBeltV8", "None/Fan", "None/Fusebox", "None/HalfAxle", "None/Horn", "None/OilFilter", "None/Swaybar",
			"None/Thermostat", "None/WaterPump",
			"Walea/AirFilter", "Walea/AntirollF", "Walea/AntirollR", "Walea/BrakeF", "Walea/BrakeF_SE", "Walea/BrakeF_SR", "Walea/BrakeR",
			"Walea/BrakeR_SE", "Walea/BrakeR_SR", "Walea/CarburetorL", "Walea/CarburetorV", "Walea/DBoxR2", "Walea/DBoxR2S", "Walea/DBoxR2W",
			"Walea/DBoxR2_LS", "Walea/DBoxR2_LW", "Walea/DBoxR4W", "Walea/Dashboard", "Walea/Clock_Gauge", "Walea/SmallClock_Gauge", "Walea/DriveBelt",
			"Walea/DriveBeltV6", "Walea/DriveShaft", "Walea/Engine_SL4", "Walea/Engine_SV6", "Walea/Turbo", "Walea/ExhaustManifold_L4",
			"Walea/ExhaustManifold_Turbo_L4", "Walea/ExhaustManifold_V6", "Walea/ExhaustMidpipe_L_rear", "Walea/ExhaustMidpipe_V_single_rear",
			"Walea/ExhaustMidpipe_V_twin_rear", "Walea/ExhaustMidpipe_L_skirt", "Walea/ExhaustMidpipe_V_single_skirt", "Walea/ExhaustMidpipe_V_twin_skirt",
			"Walea/Muffler_rear", "Walea/Muffler_SE_rear", "Walea/Muffler_skirt", "Walea/Fan", "Walea/FuelLevel_Gauge", "Walea/GearBox_D4",
			"Walea/GearBox_D4R", "Walea/GearBox_D4S", "Walea/Generator", "Walea/HalfAxle", "Walea/HeadLightL", "Walea/HeadLightR", "Walea/HubF",
			"Walea/HubR", "Walea/IgnitionL4", "Walea/IgnitionL4_Sport", "Walea/IgnitionV6", "Walea/IgnitionV6_Sport", "Walea/OilFilter", "Walea/RPM_Gauge",
			"Walea/RPM_Gauge_SE", "Walea/Boost_Gauge", "Walea/Radiator", "Walea/Radiator_SE", "Walea/Sparks", "Walea/Sparks_Sport",
			"Walea/Speedometer_Gauge", "Walea/Speedometer_Gauge_SE", "Walea/Speedometer_WaterTemp_FuelLevel_Gauge", "Walea/MultiGauge_WaterTemp_FuelLevel_Gauge",
			"Walea/Starter", "Walea/Steering", "Walea/SteeringWheel", "Walea/SteeringSE", "Walea/SuspensionF", "Walea/SuspensionR",
			"Walea/SuspensionSE_F", "Walea/SuspensionSE_R", "Walea/SuspensionShort_F", "Walea/SuspensionShort_R", "Walea/SuspensionLong_F",
			"Walea/SuspensionLong_R", "Walea/Swaybar", "Walea/TailLightL", "Walea/TailLightR", "Walea/WaterTemp_Gauge", "Walea/Wing", "Walea/Wing_GT",
			"Buthanbang/AirFilter", "Buthanbang/AntirollF", "Buthanbang/AntirollR", "Buthanbang/BatteryCharge_Gauge", "Buthanbang/BatteryLevel_Gauge",
			"Buthanbang/BrakeF", "Buthanbang/BrakeF_SE", "Buthanbang/BrakeF_SR", "Buthanbang/BrakeR", "Buthanbang/BrakeR_SE", "Buthanbang/BrakeR_SR",
			"Buthanbang/Carburetor", "Buthanbang/Carburetor_SE", "Buthanbang/Clock_Gauge", "Buthanbang/SmallClock_Gauge", "Buthanbang/DBoxR2",
			"Buthanbang/DBoxR2_L", "Buthanbang/DBoxR2_SE", "Buthanbang/Dashboard", "Buthanbang/DriveBelt", "Buthanbang/DriveShaft",
			"Buthanbang/Engine_GTOV8", "Buthanbang/Engine_GV8", "Buthanbang/ExhaustManifold_V8", "Buthanbang/ExhaustMidpipe_L_skirt",
			"Buthanbang/ExhaustMidpipe_V_single_skirt", "Buthanbang/ExhaustMidpipe_V_twin_skirt", "Buthanbang/ExhaustMidpipe_L_rear",
			"Buthanbang/ExhaustMidpipe_V_single_rear", "Buthanbang/ExhaustMidpipe_V_twin_rear", "Buthanbang/Muffler_skirt", "Buthanbang/Muffler_SE_skirt",
			"Buthanbang/Muffler_rear", "Buthanbang/Fan", "Buthanbang/FuelLevel_Gauge", "Buthanbang/GearBox_D4", "Buthanbang/GearBox_D5",
			"Buthanbang/HubR", "Buthanbang/Ignition", "Buthanbang/Ignition_Sport", "Buthanbang/OilFilter", "Buthanbang/RPM_Gauge",
			"Buthanbang/Generator", "Buthanbang/HalfAxle", "Buthanbang/HeadLightL", "Buthanbang/HeadLightR", "Buthanbang/HubF", "Buthanbang/Radiator",
			"Buthanbang/Sparks", "Buthanbang/Sparks_Sport", "Buthanbang/Speedometer_Gauge", "Buthanbang/Starter", "Buthanbang/Steering",
			"Buthanbang/SteeringWheel", "Buthanbang/SuspensionF", "Buthanbang/SuspensionR", "Buthanbang/SuspensionSE_F", "Buthanbang/SuspensionSE_R",
			"Buthanbang/SuspensionShort_F", "Buthanbang/SuspensionShort_R", "Buthanbang/SuspensionLong_F", "Buthanbang/SuspensionLong_R",
			"Buthanbang/Swaybar", "Buthanbang/TailLightL", "Buthanbang/TailLightR", "Buthanbang/WaterTemp_Gauge", "Buthanbang/Wing",
			"Buthanbang/Wing_Firebird", "Buthanbang/Wing_Flush",
			"Narnoo/AirFilter", "Narnoo/AntirollF", "Narnoo/AntirollR", "Narnoo/BrakeF", "Narnoo/BrakeF_SE", "Narnoo/BrakeF_SR", "Narnoo/BrakeR",
			"Narnoo/BrakeR_SE", "Narnoo/BrakeR_SR", "Narnoo/Carburetor", "Narnoo/Carburetor_SE", "Narnoo/DBoxNR4", "Narnoo/DBoxNR4_SE",
			"Narnoo/Dashboard", "Narnoo/DriveBelt", "Narnoo/DriveShaft", "Narnoo/Engine_NRXV8", "Narnoo/Engine_NXV8", "Narnoo/Fan", "Narnoo/SoftTop",
			"Narnoo/HardTop", "Narnoo/HardTop_flat", "Narnoo/ExhaustManifold_V8", "Narnoo/ExhaustMidpipe_L_skirt", "Narnoo/ExhaustMidpipe_V_single_skirt",
			"Narnoo/ExhaustMidpipe_V_twin_skirt", "Narnoo/ExhaustMidpipe_V_single_vertical", "Narnoo/ExhaustMidpipe_V_twin_vertical",
			"Narnoo/Muffler_vertical", "Narnoo/Clock_Gauge", "Narnoo/ExhaustMidpipe_L_rear", "Narnoo/ExhaustMidpipe_V_single_rear",
			"Narnoo/ExhaustMidpipe_V_twin_rear", "Narnoo/Muffler_skirt", "Narnoo/Muffler_SE_skirt", "Narnoo/Muffler_rear", "Narnoo/FuelLevel_Gauge",
			"Narnoo/GearBox_D4", "Narnoo/Generator", "Narnoo/HalfAxle", "Narnoo/HeadLightL", "Narnoo/HeadLightR", "Narnoo/HubF", "Narnoo/HubR",
			"Narnoo/Ignition", "Narnoo/Ignition_Sport", "Narnoo/OilFilter", "Narnoo/OilTemp_Gauge", "Narnoo/RPM_Gauge", "Narnoo/Radiator",
			"Narnoo/Sparks", "Narnoo/Sparks_Sport", "Narnoo/Speedometer_Gauge", "Narnoo/Starter", "Narnoo/Steering", "Narnoo/SteeringSE",
			"Narnoo/SteeringWheel", "Narnoo/SuspensionF", "Narnoo/SuspensionR", "Narnoo/SuspensionSE_F", "Narnoo/SuspensionSE_R",
			"Narnoo/SwaybarF_Bottom", "Narnoo/SwaybarF_Top", "Narnoo/SwaybarR", "Narnoo/TailLightL", "Narnoo/TailLightR", "Narnoo/TailLight_small_L",
			"Narnoo/TailLight_small_R", "Narnoo/WaterTemp_Gauge", "Narnoo/Wing", "Narnoo/Wing_Rush",
			"Wanja/AirFilter", "Wanja/AntirollF", "Wanja/AntirollR", "Wanja/BrakeF", "Wanja/BrakeF_SE", "Wanja/BrakeF_SR", "Wanja/BrakeR",
			"Wanja/BrakeR_SE", "Wanja/BrakeR_SR", "Wanja/Carburetor", "Wanja/Carburetor_SE", "Wanja/DBoxR2", "Wanja/DBoxR2_LS", "Wanja/DBoxR2_LW",
			"Wanja/DBoxR2_SE", "Wanja/DBoxR4", "Wanja/Dashboard", "Wanja/DriveBeltL6", "Wanja/DriveBeltV8", "Wanja/DriveShaft", "Wanja/Engine_WGT8",
			"Wanja/Engine_XL6", "Wanja/Turbo", "Wanja/Turbo_SE", "Wanja/Boost_Gauge", "Wanja/ExhaustManifold_L6", "Wanja/ExhaustManifold_Turbo_L6",
			"Wanja/ExhaustManifold_V8", "Wanja/ExhaustMidpipe_L_rear", "Wanja/ExhaustMidpipe_V_single_rear", "Wanja/ExhaustMidpipe_V_twin_rear",
			"Wanja/ExhaustMidpipe_L_skirt", "Wanja/ExhaustMidpipe_V_single_skirt", "Wanja/ExhaustMidpipe_V_twin_skirt", "Wanja/Muffler_rear",
			"Wanja/Muffler_SE_rear", "Wanja/Muffler_skirt", "Wanja/Fan", "Wanja/FuelLevel_Gauge", "Wanja/GearBox_D3", "Wanja/GearBox_D4",
			"Wanja/GearBox_D4R", "Wanja/GearBox_D5", "Wanja/Generator", "Wanja/HalfAxle", "Wanja/HeadLightL", "Wanja/HeadLightR", "Wanja/Horn",
			"Wanja/HubF", "Wanja/HubR", "Wanja/Ignition", "Wanja/Ignition_SE", "Wanja/Ignition_SE_Sport", "Wanja/Ignition_Sport", "Wanja/OilFilter",
			"Wanja/Radiator", "Wanja/Sparks", "Wanja/Sparks_Sport", "Wanja/Speedometer_Gauge", "Wanja/MultiGauge_WaterTemp_FuelLevel_Gauge",
			"Wanja/Speedometer_WaterTemp_FuelLevel_Gauge", "Wanja/Starter", "Wanja/Steering", "Wanja/SteeringWheel", "Wanja/SuspensionF",
			"Wanja/SuspensionR", "Wanja/SuspensionSE_F", "Wanja/SuspensionSE_R", "Wanja/Swaybar", "Wanja/TailLightL", "Wanja/TailLightR",
			"Wanja/WaterTemp_Gauge", "Wanja/Wing", "Wanja/Wing_Superflow",
			"Jingu/AirFilter", "Jingu/AntirollF", "Wanja/TailLight_small_L", "Wanja/TailLight_small_R", "Jingu/AntirollR", "Jingu/BrakeF",
			"Jingu/BrakeF_SE", "Jingu/BrakeF_SR", "Jingu/BrakeR", "Jingu/BrakeR_SE", "Jingu/BrakeR_SR", "Jingu/Carburetor", "Jingu/DBoxR2",
			"Jingu/DBoxR2W", "Jingu/DBoxR2_L", "Jingu/Dashboard", "Jingu/DriveBelt", "Jingu/DriveShaft", "Jingu/Engine_CV8", "Jingu/ExhaustManifold_V8",
			"Jingu/ExhaustMidpipe_L_rear", "Jingu/ExhaustMidpipe_V_single_rear", "Jingu/ExhaustMidpipe_V_twin_rear", "Jingu/ExhaustMidpipe_V_single_vertical",
			"Jingu/ExhaustMidpipe_V_twin_vertical", "Jingu/Muffler_rear", "Jingu/Muffler_SE_rear", "Jingu/Muffler_SE_vertical", "Jingu/Muffler_vertical",
			"Jingu/Fan", "Jingu/FuelLevel_Gauge", "Jingu/GearBox_D3", "Jingu/GearBox_D4", "Jingu/Generator", "Jingu/HalfAxle", "Jingu/HeadLightL",
			"Jingu/HeadLightR", "Jingu/Horn", "Jingu/HubF", "Jingu/HubR", "Jingu/Ignition", "Jingu/Ignition_Sport", "Jingu/OilFilter", "Jingu/Radiator",
			"Jingu/Sparks", "Jingu/Sparks_Sport", "Jingu/Speedometer_Gauge", "Jingu/Starter", "Jingu/Steering", "Jingu/SteeringSE", "Jingu/SteeringWheel",
			"Jingu/SuspensionF", "Jingu/SuspensionR", "Jingu/Swaybar", "Jingu/TailLightL", "Jingu/TailLightR", "Jingu/WaterTemp_Gauge",
			"Magura/AirFilter", "Magura/AntirollF", "Magura/AntirollR", "Magura/BatteryCharge_Gauge", "Magura/BatteryLevel_Gauge",
			"Magura/SmallClock_Gauge", "Magura/BrakeF", "Magura/BrakeF_SE", "Magura/BrakeF_SR", "Magura/BrakeR", "Magura/BrakeR_SE", "Magura/BrakeR_SR",
			"Magura/Carburetor", "Magura/DBoxR2", "Magura/DBoxR2_Factory", "Magura/DBoxR2_L", "Magura/DBoxR2_LW", "Magura/DBoxR4", "Magura/Dashboard",
			"Magura/DriveBelt", "Magura/DriveShaft", "Magura/Engine_XGTV8", "Magura/ExhaustManifold_V8", "Magura/ExhaustMidpipe_L_rear",
			"Magura/ExhaustMidpipe_V_single_rear", "Magura/ExhaustMidpipe_V_twin_rear", "Magura/ExhaustMidpipe_L_skirt", "Magura/ExhaustMidpipe_V_single_skirt",
			"Magura/ExhaustMidpipe_V_twin_skirt", "Magura/Muffler_rear", "Magura/Muffler_SE_rear", "Magura/Muffler_skirt", "Magura/Fan",
			"Magura/FuelLevel_Gauge", "Magura/GearBox_D4", "Magura/Generator", "Magura/HalfAxle", "Magura/HeadLightL", "Magura/HeadLightR",
			"Magura/Horn", "Magura/HubF", "Magura/HubR", "Magura/Ignition", "Magura/Ignition_Sport", "Magura/OilFilter", "Magura/OilTemp_Gauge",
			"Magura/RPM_Gauge", "Magura/Radiator", "Magura/Sparks", "Magura/Sparks_Sport", "Magura/Speedometer_Gauge", "Magura/Starter",
			"Magura/Steering", "Magura/SteeringWheel", "Magura/SuspensionF", "Magura/SuspensionR", "Magura/Swaybar", "Magura/TailLightL",
			"Magura/TailLightR", "Magura/WaterTemp_Gauge", "Magura/Wing", "Magura/Wing_Punisher",
			"Burnu/SlickTire340x29R20", "Burnu/DragTire255x55R15", "Burnu/DragTire275x50R15", "Burnu/OffroadTire200x45R17", "Burnu/OffroadTire205x65R16",
			"Burnu/OffroadTire210x50R18", "Burnu/OffroadTire245x40R20", "Burnu/OffroadTire250x80R17", "Burnu/OffroadTire_Jarrah175x75R15",
			"Burnu/OffroadTire_Jarrah185x70R15", "Burnu/OffroadTire_Jarrah195x70R15", "Burnu/OffroadTire_Jarrah195x70R16", "Burnu/OffroadTire_Jarrah205x65R15",
			"Burnu/OffroadTire_Jarrah205x65R16", "Burnu/OffroadTire_Jarrah215x60R16", "Burnu/OffroadTire_Jarrah215x60R17", "Burnu/OffroadTire_Jarrah225x60R16",
			"Burnu/OffroadTire_Jarrah225x60R17", "Burnu/OffroadTire_Jarrah235x55R17", "Burnu/OffroadTire_Jarrah245x55R17", "Burnu/Rim200R17",
			"Burnu/Rim205R16", "Burnu/Rim210R18", "Burnu/Rim245R20", "Burnu/Rim250R17", "Burnu/Rim305R20", "Burnu/Rim340R20", "Burnu/RimGT245R20",
			"Burnu/RimTech245R20", "Burnu/RimGT285R20", "Burnu/RimLuxury245R20", "Burnu/RimLuxury265R20", "Burnu/RimLightning245R14",
			"Burnu/RimRush225R14", "Burnu/RimFirebird255R15", "Burnu/Rim_Jarrah175R15", "Burnu/Rim_Jarrah185R15", "Burnu/Rim_Jarrah195R15",
			"Burnu/Rim_Jarrah195R16", "Burnu/Rim_Jarrah205R15", "Burnu/Rim_Jarrah205R16", "Burnu/Rim_Jarrah215R16", "Burnu/Rim_Jarrah215R17",
			"Burnu/Rim_Jarrah225R16", "Burnu/Rim_Jarrah225R17", "Burnu/Rim_Jarrah235R17", "Burnu/Rim_Jarrah245R17", "Burnu/SlickTire200x45R17",
			"Burnu/SlickTire205x65R16", "Burnu/SlickTire210x50R18", "Burnu/RimSlotsMag255R15", "Burnu/RimSlotsMag275R15", "Burnu/SlickTire245x40R20",
			"Burnu/SlickTire250x80R17", "Burnu/SlickTire265x40R20", "Burnu/SlickTire285x35R20", "Burnu/SlickTire305x35R20",
			"Burnu/SlickTire_Jarrah175x75R15", "Burnu/SlickTire_Jarrah185x70R15", "Burnu/SlickTire_Jarrah195x70R15", "Burnu/SlickTire_Jarrah195x70R16",
			"Burnu/SlickTire_Jarrah205x65R15", "Burnu/SlickTire_Jarrah205x65R16", "Burnu/SlickTire_Jarrah215x60R16", "Burnu/SlickTire_Jarrah215x60R17",
			"Burnu/SlickTire_Jarrah225x60R16", "Burnu/SlickTire_Jarrah225x60R17", "Burnu/SlickTire_Jarrah235x55R17", "Burnu/SlickTire_Jarrah245x55R17",
			"Burnu/StreetTire200x45R17", "Burnu/StreetTire205x65R16", "Burnu/StreetTire210x50R18", "Burnu/StreetTire245x40R20", "Burnu/StreetTire250x80R17",
			"Burnu/StreetTire_Jarrah175x75R15", "Burnu/StreetTire_Jarrah185x70R15", "Burnu/StreetTire_Jarrah195x70R15", "Burnu/StreetTire_Jarrah195x70R16",
			"Burnu/StreetTire_Jarrah205x65R15", "Burnu/StreetTire_Jarrah205x65R16", "Burnu/StreetTire_Jarrah215x60R16", "Burnu/StreetTire_Jarrah215x60R17",
			"Burnu/StreetTire_Jarrah255x50R15", "Burnu/StreetTire_Jarrah225x60R16", "Burnu/StreetTire_Jarrah225x60R17", "Burnu/StreetTire_Jarrah235x55R17",
			"Burnu/StreetTire_Jarrah245x55R17", "Burnu/StreetTire_Jarrah225x50R14", "Burnu/StreetTire_Jarrah245x45R14", "Burnu/SlickTire_Jarrah225x50R14",
			"Burnu/SlickTire_Jarrah245x45R14", "Burnu/SlickTire_Jarrah255x50R15", "Burnu/OffroadTire_Jarrah225x50R14", "Burnu/OffroadTire_Jarrah245x45R14",
			"Burnu/OffroadTire_Jarrah255x50R15", "Burnu/Rim210R18Dragon", "Burnu/Rim225R19Muscle", "Burnu/Rim245R20Muscle", "Burnu/SlickTire225x40R19",
			"Burnu/StreetTire225x40R19", "Burnu/OffroadTire225x40R19",
			"Euroa1/BatteryCharge_Gauge_Racing", "Euroa1/ExhaustManifold_V6", "Euroa1/ExhaustManifold_V8", "Euroa1/BatteryLevel_Gauge_Racing",
			"Euroa1/Carburetor", "Euroa1/DBoxR2_L", "Euroa1/DBoxR2_LS", "Euroa1/DBoxR2_LW", "Euroa1/Clock_Gauge_Racing",
			"Euroa1/TireTemp_Gauge_Simple_Racing", "Euroa1/TireTemp_Gauge_Simple_Racing_black", "Euroa1/TireTemp_Gauge_Simple_Racing_yellow",
			"Euroa1/TireTemp_Gauge_Racing", "Euroa1/TireTemp_Gauge_Racing_black", "Euroa1/TireTemp_Gauge_Racing_yellow", "Euroa1/RPM_TireTemp_Gauge_Racing",
			"Euroa1/RPM_TireTemp_Gauge_Racing_white", "Euroa1/RPM_TireTemp_Gauge_Racing_yellow", "Euroa1/RPM_TireTemp_Gauge_Simple_Racing",
			"Euroa1/RPM_TireTemp_Gauge_Simple_Racing_white", "Euroa1/RPM_TireTemp_Gauge_Simple_Racing_yellow", "Euroa1/Dashboard_Racing",
			"Euroa1/Engine_RXV8", "Euroa1/FuelLevel_Gauge_Racing", "Euroa1/Ignition", "Euroa1/OilTemp_Gauge_Racing", "Euroa1/RPM_Gauge_Racing",
			"Euroa1/Speedometer_Gauge_Racing", "Euroa1/Supercharger_low", "Euroa1/Supercharger_normal", "Euroa1/SuspensionRE_R",
			"Euroa1/WaterTemp_Gauge_Racing", "Euroa1/AirFilter_Sport", "Euroa2/AirFilter_Racing", "Euroa2/AirFilter_Extreme", "Euroa1/SuspensionRE_F",
			"Euroa2/Carburetor", "Euroa2/Engine_XGTV8", "Euroa2/Ignition", "Euroa2/Ignition_L4_Racing", "Euroa2/Ignition_L6_Racing",
			"Euroa2/Ignition_V6_Racing", "Euroa2/Ignition_V8_Racing", "Euroa2/Sparks_Racing", "Euroa2/Supercharger_tower", "Euroa2/ExhaustManifold_L4_Racing",
			"Euroa2/ExhaustManifold_L6_Racing", "Euroa2/DirectSteering", "Euroa2/ExhaustManifold_V6_Racing", "Euroa2/ExhaustManifold_V8_Racing",
			"Euroa1/CarburetorL4", "Euroa1/Clutch", "Euroa1/DBoxR2_S1", "Euroa1/DBoxR2_S2", "Euroa1/DBoxR2_S3", "Euroa1/DBoxR2_S4", "Euroa1/DBoxR2_S5",
			"Euroa1/DBoxR2_S6", "Euroa1/DBoxR2_S7", "Euroa1/DBoxR2_S8", "Euroa1/DBoxR2_S9", "Euroa1/DBoxR2_S10", "Euroa1/DBoxR2_S11", "Euroa1/DBoxR2_W1",
			"Euroa1/DBoxR2_W2", "Euroa1/DBoxR2_W3", "Euroa1/DriveBeltL4", "Euroa1/DriveBeltL6", "Euroa1/DriveBeltV6", "Euroa1/DriveBeltV8",
			"Euroa1/GearBox_D3O", "Euroa1/GearBox_D3R", "Euroa1/GearBox_D4D", "Euroa1/GearBox_D4WL", "Euroa1/GearBox_D4WN", "Euroa1/GearBox_D5BB",
			"Euroa1/GearBox_D5O", "Euroa1/GearBox_D6P", "Euroa1/HubF", "Euroa1/HubR", "Euroa1/OilFilter", "Euroa2/CarburetorV6", "Euroa2/DBoxR4_ONE",
			"Euroa2/DBoxR4_S1", "Euroa2/DBoxR4_S2", "Euroa2/DBoxR4_S3", "Euroa2/DBoxR4_W1", "Euroa2/DBoxR4_W2", "Euroa2/DBoxR4_W3", "Euroa2/Engine_XV6",
			"Euroa2/SuspensionRE_F", "Euroa2/SuspensionRE_R",
			"Panania/AirFilter", "Panania/AntirollF", "Panania/AntirollR", "Panania/BrakeF", "Panania/BrakeF_SE", "Panania/BrakeF_SR", "Panania/BrakeR",
			"Panania/BrakeR_SE", "Panania/BrakeR_SR", "Panania/CarburetorL", "Panania/CarburetorV", "Panania/Clock_Gauge", "Panania/SmallClock_Gauge",
			"Panania/DBoxR2", "Panania/DBoxR2_L", "Panania/DBoxR2_SE", "Panania/DBoxR4", "Panania/Dashboard", "Panania/DriveBeltL4", "Panania/DriveBeltV6",
			"Panania/DriveShaft", "Panania/Engine_SLX4", "Panania/Engine_SVX6", "Panania/Turbo", "Panania/Turbo_SE", "Panania/ExhaustManifold_L4",
			"Panania/ExhaustManifold_Turbo_L4", "Panania/ExhaustManifold_V6", "Panania/ExhaustMidpipe_L_rear", "Panania/ExhaustMidpipe_V_single_rear",
			"Panania/ExhaustMidpipe_V_twin_rear", "Panania/ExhaustMidpipe_L_skirt", "Panania/ExhaustMidpipe_V_single_skirt", "Panania/ExhaustMidpipe_V_twin_skirt",
			"Panania/Muffler_rear", "Panania/Muffler_SE_rear", "Panania/Muffler_skirt", "Panania/Fan", "Panania/FuelLevel_Gauge", "Panania/GearBox_D5",
			"Panania/GearBox_D6", "Panania/Generator", "Panania/HalfAxle", "Panania/HeadLightL", "Panania/HeadLightR", "Panania/Horn", "Panania/HubF",
			"Panania/HubR", "Panania/IgnitionL4", "Panania/IgnitionL4_Sport", "Panania/IgnitionV6", "Panania/IgnitionV6_Sport", "Panania/OilFilter",
			"Panania/RPM_Gauge", "Panania/RPM_Boost_Gauge", "Panania/Radiator", "Panania/Sparks", "Panania/Sparks_Sport", "Panania/Speedometer_Gauge",
			"Panania/MultiGauge_WaterTemp_FuelLevel_Gauge", "Panania/Starter", "Panania/Steering", "Panania/SteeringWheel", "Panania/SuspensionF",
			"Panania/SuspensionR", "Panania/SuspensionSE_F", "Panania/SuspensionSE_R", "Panania/SuspensionShort_F", "Panania/SuspensionShort_R",
			"Panania/Swaybar", "Panania/TailLightL", "Panania/TailLightR", "Panania/WaterTemp_Gauge", "Panania/Wing", "Panania/Boost_Gauge",
			"Walea/HardTop", "Walea/SoftTop", "Buthanbang/HardTop", "Buthanbang/SoftTop", "Wanja/HardTop", "Wanja/SoftTop", "Buthanbang/HardTop_flat",
			"Wanja/HardTop_flat",
			"Camira/CarburetorL", "Camira/CarburetorV", "Camira/DriveBeltV6", "Camira/Engine_GTV6", "Camira/Engine_SL6", "Camira/Turbo",
			"Camira/IgnitionV6", "Camira/IgnitionV6_Sport", "Camira/SuspensionSE_F", "Camira/SuspensionSE_R", "Camira/AirFilter", "Camira/AntirollF",
			"Camira/AntirollR", "Camira/BrakeF", "Camira/BrakeF_SE", "Camira/BrakeF_SR", "Camira/BrakeR", "Camira/BrakeR_SE", "Camira/BrakeR_SR",
			"Camira/DBoxR2", "Camira/DBoxR2_Factory", "Camira/DBoxR2_L", "Camira/DBoxR4", "Camira/Dashboard", "Camira/Clock_Gauge",
			"Camira/SmallClock_Gauge", "Camira/DriveBelt", "Camira/DriveShaft", "Camira/ExhaustManifold_L6", "Camira/ExhaustManifold_Turbo_L6",
			"Camira/ExhaustManifold_V6", "Camira/ExhaustMidpipe_L_skirt", "Camira/ExhaustMidpipe_V_single_skirt", "Camira/ExhaustMidpipe_V_twin_skirt",
			"Camira/ExhaustMidpipe_L_rear", "Camira/ExhaustMidpipe_V_single_rear", "Camira/ExhaustMidpipe_V_twin_rear", "Camira/Muffler_skirt",
			"Camira/Muffler_SE_skirt", "Camira/Muffler_rear", "Camira/Fan", "Camira/FuelLevel_Gauge", "Camira/Boost_Gauge", "Camira/GearBox_D4",
			"Camira/Generator", "Camira/HalfAxle", "Camira/HeadLightL", "Camira/HeadLightR", "Camira/Horn", "Camira/HubF", "Camira/HubR",
			"Camira/Ignition", "Camira/Ignition_Sport", "Camira/OilFilter", "Camira/RPM_Gauge", "Camira/Radiator", "Camira/Sparks", "Camira/Sparks_Sport",
			"Camira/Speedometer_Gauge", "Camira/Starter", "Camira/Steering", "Camira/SteeringWheel", "Camira/SuspensionF", "Camira/SuspensionR",
			"Camira/Swaybar", "Camira/TailLightL", "Camira/TailLightR", "Camira/WaterTemp_Gauge", "Camira/Wing", "Camira/Wing_Punisher",
			"Kanji/CarburetorL4", "Kanji/CarburetorL6", "Kanji/DriveBeltL4", "Kanji/Engine_LX4", "Kanji/Engine_LX6", "Kanji/Turbo", "Kanji/IgnitionL4",
			"Kanji/IgnitionL4_Sport", "Kanji/SuspensionSE_F", "Kanji/SuspensionSE_R", "Kanji/AirFilter", "Kanji/AntirollF", "Kanji/AntirollR",
			"Kanji/BrakeF", "Kanji/BrakeF_SE", "Kanji/BrakeF_SR", "Kanji/BrakeR", "Kanji/BrakeR_SE", "Kanji/BrakeR_SR", "Kanji/DBoxR2",
			"Kanji/DBoxR2_Factory", "Kanji/DBoxR2_L", "Kanji/DBoxR4", "Kanji/Dashboard", "Kanji/DriveBeltL6", "Kanji/DriveShaft", "Kanji/Boost_Gauge",
			"Kanji/ExhaustManifold_L4", "Kanji/ExhaustManifold_Turbo_L4", "Kanji/ExhaustManifold_L6", "Kanji/ExhaustManifold_Turbo_L6",
			"Kanji/ExhaustMidpipe_L_rear", "Kanji/ExhaustMidpipe_V_single_rear", "Kanji/ExhaustMidpipe_V_twin_rear", "Kanji/ExhaustMidpipe_L_skirt",
			"Kanji/ExhaustMidpipe_V_single_skirt", "Kanji/ExhaustMidpipe_V_twin_skirt", "Kanji/Muffler_rear", "Kanji/Muffler_SE_rear", "Kanji/Muffler_skirt",
			"Kanji/Fan", "Kanji/FuelLevel_Gauge", "Kanji/GearBox_D5", "Kanji/Generator", "Kanji/HalfAxle", "Kanji/HeadLightL", "Kanji/HeadLightR",
			"Kanji/Horn", "Kanji/HubF", "Kanji/HubR", "Kanji/IgnitionL6", "Kanji/IgnitionL6_Sport", "Kanji/OilFilter", "Kanji/RPM_Gauge", "Kanji/Radiator",
			"Kanji/Sparks", "Kanji/Sparks_Sport", "Kanji/Speedometer_Gauge", "Kanji/Clock_Gauge", "Kanji/SmallClock_Gauge", "Kanji/Starter",
			"Kanji/Steering", "Kanji/SteeringWheel", "Kanji/SteeringSE", "Kanji/SuspensionF", "Kanji/SuspensionR", "Kanji/Swaybar", "Kanji/TailLightL",
			"Kanji/TailLightR", "Kanji/WaterTemp_Gauge", "Kanji/Wing", "Kanji/Wing_SE", "Kanji/Wing_Lightning",
			"Walea/AirFilter_Sport", "Buthanbang/AirFilter_Sport", "Narnoo/AirFilter_Sport", "Wanja/AirFilter_Sport", "Jingu/AirFilter_Sport",
			"Magura/AirFilter_Sport", "Panania/AirFilter_Sport", "Camira/AirFilter_Sport", "Kanji/AirFilter_Sport",
			"Euroa1/BatteryCharge_Gauge_Racing_black", "Euroa1/BatteryCharge_Gauge_Racing_yellow", "Euroa1/BatteryLevel_Gauge_Racing_black",
			"Euroa1/BatteryLevel_Gauge_Racing_yellow", "Euroa1/Clock_Gauge_Racing_black", "Euroa1/Clock_Gauge_Racing_yellow",
			"Euroa1/FuelLevel_Gauge_Racing_black", "Euroa1/FuelLevel_Gauge_Racing_yellow", "Euroa1/OilTemp_Gauge_Racing_black",
			"Euroa1/OilTemp_Gauge_Racing_yellow", "Euroa1/RPM_Gauge_Racing_white", "Euroa1/RPM_Gauge_Racing_yellow", "Euroa1/Speedometer_Gauge_Racing_white",
			"Euroa1/Speedometer_Gauge_Racing_yellow", "Euroa1/WaterTemp_Gauge_Racing_black", "Euroa1/WaterTemp_Gauge_Racing_yellow",
			"Euroa1/HoodIntake_small", "Euroa1/RoofIntake_small", "Buthanbang/Turbo", "Narnoo/Turbo", "Walea/Turbo_SE", "Kanji/Turbo_SE",
			"Walea/Intercooler", "Buthanbang/Intercooler", "Wanja/Intercooler"
		};

		/// <summary>
		/// Every loaded ShopItem, kept sorted by product ID after each ParseBrand; it only grows,
		/// and GetTypesByBrand re-sorts it in place, so the order seen by later scans depends on
		/// the last sort.
		/// </summary>
		private List<ShopItem> items = new List<ShopItem>();

		/// <summary>
		/// Set once the localized product keys have been turned into items, so that step runs at
		/// most once per Shop.
		/// </summary>
		private bool parsedBlueprints;

		/// <summary>
		/// Brands whose prefab and DLC entries are already in items; guards ParseBrand against
		/// adding the same entries twice.
		/// </summary>
		private List<Brand> parsedBrands = new List<Brand>();

		/// <summary>
		/// Both lists are created empty by their initializers, so the clears leave a new Shop with
		/// no loaded brands; nothing is parsed until ParseBrand or GetItem runs.
		/// </summary>
		public Shop()
		{
			items.Clear();
			parsedBrands.Clear();
		}

		/// <summary>
		/// Returns loaded items whose product ID starts with productID and whose brand and category
		/// are in the given lists and that pass the optional filter, in the current order of items.
		/// An empty productID matches every product ID; empty brand or category lists match
		/// nothing. The ref lists are only read. Because the count check runs after each add, a
		/// maxCount of zero or less still returns the first match.
		/// </summary>
		public ShopItem[] Search(string productID, int maxCount, CatalogFilter filter, ref List<Brand> brands, ref List<Category> categories)
		{
			List<ShopItem> results = new List<ShopItem>();
			foreach (ShopItem shopItem in items)
			{
				// StartsWith with a string argument uses the current culture; brand and category
				// membership are linear Contains scans over the caller's lists.
				if (shopItem.productID.StartsWith(productID) && brands.Contains(shopItem.brand) && categories.Contains(shopItem.category) && (filter == null || filter.IsValid(shopItem)))
				{
					results.Add(shopItem);
					// Stops scanning once the cap is reached, so later matching items are never
					// examined.
					if (results.Count >= maxCount)
					{
						break;
					}
				}
			}
			return results.ToArray();
		}

		/// <summary>
		/// Finds the item with exactly this product ID, first loading every brand that could own
		/// it. On a null productID, the Length read throws. An empty productID skips loading, and
		/// because ParseBrand strips items with empty product IDs, the lookup then returns null.
		/// </summary>
		public ShopItem GetItem(string productID)
		{
			// The first-letter comparison below needs at least one character in productID.
			if (productID.Length > 0)
			{
				// Enumerates every Brand value, so each brand whose name shares a first letter
				// with productID is parsed, not just the owner. For example, a product ID starting
				// with W loads every brand whose name starts with W.
				Brand[] values = (Brand[])Enum.GetValues(typeof(Brand));
				foreach (Brand brand in values)
				{
					string brandName = brand.ToString();
					// Brand.None is matched as if named General, so product IDs starting with G
					// also load the None brand; ParseBrand itself still looks for the None/
					// prefix.
					if (brandName == "None")
					{
						brandName = "General";
					}
					// Compares one character from each string at index 0, case-sensitively, using
					// the current culture; a zero result means the first letters match.
					if (string.Compare(productID, 0, brandName, 0, 1) == 0)
					{
						ParseBrand(brand);
					}
				}
			}
			// Linear scan for an exact, case-sensitive product ID; when several items share the
			// ID, the first in the current order wins.
			foreach (ShopItem shopItem in items)
			{
				if (shopItem.productID == productID)
				{
					// Reads the blueprint property and discards the value, so whatever work its
					// getter does has run before the item is handed back.
					_ = shopItem.blueprint;
					return shopItem;
				}
			}
			// Reached when no loaded item carries this product ID, including when the owning brand
			// had no entries.
			return null;
		}

		/// <summary>
		/// Collects loaded items of the given brands that pass the optional filter. When
		/// withGenericParts is set, it also adds parts of other brands named in each brand's
		/// blueprint text. The result is sorted by category. Calling with no brands gives an empty
		/// result.
		/// </summary>
		public ShopItem[] GetItemsByBrand(CatalogFilter catalogFilter, bool withGenericParts, params Brand[] brands)
		{
			List<ShopItem> results = new List<ShopItem>();
			List<Brand> brandList = new List<Brand>(brands);
			foreach (ShopItem shopItem in items)
			{
				// Only items already in items can match, so brands not yet parsed contribute
				// nothing.
				if (brandList.Contains(shopItem.brand) && (catalogFilter == null || catalogFilter.IsValid(shopItem)))
				{
					results.Add(shopItem);
				}
			}
			// Generic parts are added without passing through catalogFilter, and they are added
			// again for each blueprint line that names them, so the result can hold duplicates.
			if (withGenericParts)
			{
				foreach (Brand listedBrand in brandList)
				{
					// The blueprint is loaded as a text resource named after the brand under
					// VFactory.blueprintsPath; Resources.Load returns null when no such resource
					// exists.
					TextAsset textAsset = Resources.Load<TextAsset>(VFactory.blueprintsPath + listedBrand);
					// A brand without a blueprint resource adds no generic parts, and the loop
					// moves on to the next brand.
					if (textAsset == null)
					{
						continue;
					}
					string blueprintText = textAsset.text;
					// This break leaves the whole brand loop, so a blueprint containing the text
					// template, stops generic-part collection for it and for every brand listed
					// after it.
					if (blueprintText.Contains("template,"))
					{
						break;
					}
					StringReader stringReader = new StringReader(blueprintText);
					string line;
					while ((line = stringReader.ReadLine()) != null)
					{
						line = line.Trim();
						// Lines are trimmed first, so indented comments starting with ;, // or #
						// are skipped too, along with blank lines.
						if (line.Length == 0 || line.StartsWith(";") || line.StartsWith("//") || line.StartsWith("#"))
						{
							continue;
						}
						string[] fields = line.Split(',');
						// A line needs at least five comma-separated fields, because the part name
						// is read from index 3 and the brand from index 4; shorter lines are
						// ignored.
						if (fields.Length < 5)
						{
							continue;
						}
						// Enum.Parse is case-sensitive here and throws ArgumentException when the
						// fifth field is not a Brand name, which ends the whole call. For example,
						// a line whose fourth field is AirFilter and whose fifth is None looks for
						// a None item named AirFilter.
						Brand brand = (Brand)Enum.Parse(typeof(Brand), fields[4].Trim());
						// Parts of the listed brand itself were already gathered by the first
						// loop, and lines naming Burnu are left out of the generic parts.
						if (brand == listedBrand || brand == Brand.Burnu)
						{
							continue;
						}
						// The part name is compared with ShopItem.name, not with the product ID,
						// and the comparison is exact.
						string partName = fields[3].Trim();
						// Only the first loaded item with this brand and name is added, so an item
						// of a brand never parsed cannot be found here.
						foreach (ShopItem genericItem in items)
						{
							if (genericItem.brand == brand && genericItem.name == partName)
							{
								results.Add(genericItem);
								break;
							}
						}
					}
				}
			}
			// Sorting happens after generic parts are appended, so they are interleaved with the
			// brand's own items by category rather than appended at the end.
			results.Sort(new ShopItemComparer(OrderBy.CATEGORY));
			return results.ToArray();
		}

		/// <summary>
		/// Returns loaded items in one category whose brand is in brands and that pass the optional
		/// filter, sorted by orderBy. The ref list is only read, and an empty list yields an empty
		/// result.
		/// </summary>
		public ShopItem[] GetItemsByCategory(CatalogFilter catalogFilter, Category category, OrderBy orderBy, ref List<Brand> brands)
		{
			List<ShopItem> results = new List<ShopItem>();
			foreach (ShopItem shopItem in items)
			{
				if (shopItem.category == category && brands.Contains(shopItem.brand) && (catalogFilter == null || catalogFilter.IsValid(shopItem)))
				{
					results.Add(shopItem);
				}
			}
			// Sorts only the result list; the shared items list keeps its order.
			results.Sort(new ShopItemComparer(orderBy));
			return results.ToArray();
		}

		/// <summary>
		/// Lists the distinct component types among loaded items of one brand, each once, in the
		/// order they are first met in items. A brand that has not been parsed returns an empty
		/// array.
		/// </summary>
		public VComponent[] GetTypesByBrand(Brand brand, OrderBy orderBy = OrderBy.CATEGORY)
		{
			List<VComponent> types = new List<VComponent>();
			foreach (ShopItem shopItem in items)
			{
				// Contains on the growing list makes this quadratic in the number of distinct
				// types, which stays small since there is one entry per VComponent value at most.
				if (shopItem.brand == brand && !types.Contains(shopItem.type))
				{
					types.Add(shopItem.type);
				}
			}
			// Sorts the shared items list in place by orderBy, not the returned types, so later
			// Search and GetItem scans see items in this new order until the next ParseBrand sorts
			// by product ID again.
			items.Sort(new ShopItemComparer(orderBy));
			return types.ToArray();
		}

		/// <summary>
		/// Adds a brand's items to the catalog at most once per Shop. The very first call, for any
		/// brand, also loads all localized product keys as items. Afterwards items holds no empty
		/// product IDs and is sorted by product ID.
		/// </summary>
		public void ParseBrand(Brand brand)
		{
			// This step runs on the first call even when the brand given is later skipped as
			// already parsed.
			if (!parsedBlueprints)
			{
				// Each key under the products group of I18n becomes a built-in item, whatever its
				// brand, so after the first call items of every brand can exist before their brand
				// is parsed.
				foreach (string productKey in I18n.Instance.Keys("products"))
				{
					ShopItem shopItem = new ShopItem(productKey, true, ContentOrigin.BuiltIn);
					items.Add(shopItem);
				}
				parsedBlueprints = true;
			}
			// A repeat call for the same brand returns here, leaving items unchanged and unsorted
			// by this call.
			if (parsedBrands.Contains(brand))
			{
				return;
			}
			parsedBrands.Add(brand);
			// The trailing slash keeps one brand name from matching another that merely begins
			// with it. For example, Brand.Magura gives the prefix Magura/, which selects
			// Magura/AirFilter. Brand.None gives None/, which matches the None entries.
			string prefix = brand.ToString() + "/";
			string[] prefabPaths = prefabs;
			// The whole static table is scanned each time a new brand is parsed, so the cost per
			// brand grows with the table length.
			foreach (string prefabPath in prefabPaths)
			{
				if (prefabPath.StartsWith(prefix))
				{
					ShopItem shopItem2 = new ShopItem(prefabPath, false, ContentOrigin.BuiltIn);
					items.Add(shopItem2);
				}
			}
			// DLC shop entries are filtered with the same prefix and tagged with their origin;
			// each DLC list is fetched from DLCManager again for every new brand.
			string[] shopItems = DLCManager.Instance.GetShopItems("turbo");
			foreach (string turboItem in shopItems)
			{
				if (turboItem.StartsWith(prefix))
				{
					ShopItem shopItem3 = new ShopItem(turboItem, false, ContentOrigin.Turbo);
					items.Add(shopItem3);
				}
			}
			// GetShopItems returns an array that is iterated directly, so a null result here would
			// throw before any vision items are added.
			shopItems = DLCManager.Instance.GetShopItems("vision");
			foreach (string visionItem in shopItems)
			{
				if (visionItem.StartsWith(prefix))
				{
					ShopItem shopItem4 = new ShopItem(visionItem, false, ContentOrigin.Vision);
					items.Add(shopItem4);
				}
			}
			// Items whose constructor left the product ID null or empty are dropped, so lookups
			// never match an empty ID.
			items.RemoveAll(item => string.IsNullOrEmpty(item.productID));
			// Re-sorts everything by product ID, which resets any order a GetTypesByBrand call
			// left behind.
			items.Sort(new ShopItemComparer(OrderBy.PRODUCTID));
		}

		/// <summary>
		/// Returns the first category, in enum order, whose list in categoryTypes contains type.
		/// For example, VComponent.Turbo is found under Booster. Types listed under no category,
		/// including any wheel type, return None.
		/// </summary>
		public static Category GetCategoryForType(VComponent type)
		{
			// Iterating the enum rather than the dictionary makes the search order fixed (Cooling
			// first, Tire last) and independent of how categoryTypes was filled.
			Category[] categories = (Category[])Enum.GetValues(typeof(Category));
			foreach (Category category in categories)
			{
				// Wheel and None have no entry in categoryTypes, and indexing the dictionary with
				// them would throw KeyNotFoundException.
				if (category == Category.Wheel || category == Category.None)
				{
					continue;
				}
				// Any other category missing from categoryTypes would also throw here, so every
				// category apart from these two must keep a key.
				VComponent[] types = categoryTypes[category];
				foreach (VComponent vComponent in types)
				{
					// Returns on the first hit, so if a type were ever listed in two categories,
					// the one declared earlier in the enum would win.
					if (vComponent == type)
					{
						return category;
					}
				}
			}
			// Reached only after every listed category was checked without a match.
			return Category.None;
		}
	}
}
