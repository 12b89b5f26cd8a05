/*
 * Keeps scene content and terrain detail in step with the game mode, the quality level and the
 * camera's distance. ContentVisibility2 objects register here and go into a plain list or a
 * distance-based list, depending on whether their minimumDistance is -1. A GameModeChanged or
 * QualityChanged event from GM makes every registered object recompute its visibility, and
 * QualityChanged also reapplies the terrain settings. Each frame, only the distance-based objects
 * are checked against the active camera.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    [RequireComponent(typeof(TerrainProfile))]
    public class ContentManager : MonoBehaviour
    {
        private List<ContentVisibility2> objects = new List<ContentVisibility2>();
        private List<ContentVisibility2> distanceBasedObjects = new List<ContentVisibility2>();
        private Terrain[] terrains;
        private TerrainProfile terrainProfile;

        #region ContentManager

        private void Awake()
        {
            terrainProfile = GetComponent<TerrainProfile>();
            // This call includes inactive terrains, so terrains that are switched off at this
            // point still receive the settings.
            terrains = Resources.FindObjectsOfTypeAll<Terrain>();
            UpdateTerrainSettings();
            GM.OnGameEvent += ProcessGameEvent;
        }

        private void OnDisable()
        {
            GM.OnGameEvent -= ProcessGameEvent;
        }

        private void Update()
        {
            if (CameraManager.Instance.ActiveCamera == null)
            {
                return;
            }

            if (distanceBasedObjects.Count == 0)
            {
                return;
            }

            Vector3 activeCameraPosition = CameraManager.Instance.ActiveCamera.transform.position;
            foreach (ContentVisibility2 one in distanceBasedObjects)
            {
                // Recomputes an object only when its cached in-range flag, set by its last Set
                // call, differs from the current squared-distance test; comparing squares avoids a
                // square root. Example: a minimumDistance of 50 gives 2500, so a camera 40 units
                // away is in range (1600 < 2500).
                if (one.distanceIsGood != (Vector3.SqrMagnitude(activeCameraPosition - one.transform.position) < one.minimumDistanceSqr))
                {
                    GameController.Mode gameMode = GM.Instance.gameController.ActiveMode;
                    QualityType quality = (QualityType)QualitySettings.GetQualityLevel();
                    one.Set(gameMode, quality);
                }
            }
        }

        private void UpdateTerrainSettings()
        {
            if (terrainProfile == null)
            {
                return;
            }

            // Each quality level picks its own base map distance and tree settings from
            // TerrainProfile; any level that is not named falls through to the simple set.
            QualityType qt = (QualityType)QualitySettings.GetQualityLevel();

            float bm = 800;
            TreeParams tp;
            switch (qt)
            {
                case QualityType.FASTEST:
                    bm = terrainProfile.fastestBMD;
                    tp = terrainProfile.fastest;
                    break;
                case QualityType.FAST:
                    bm = terrainProfile.fastBMD;
                    tp = terrainProfile.fast;
                    break;
                case QualityType.GOOD:
                    bm = terrainProfile.goodBMD;
                    tp = terrainProfile.good;
                    break;
                case QualityType.BEAUTIFUL:
                    bm = terrainProfile.beautifulBMD;
                    tp = terrainProfile.beautyful;
                    break;
                case QualityType.FANTASTIC:
                    bm = terrainProfile.fantasticBMD;
                    tp = terrainProfile.fantastic;
                    break;
                default:
                    bm = terrainProfile.simpleBMD;
                    tp = terrainProfile.simple;
                    break;
            }

            foreach (Terrain one in terrains)
            {
                one.basemapDistance = bm;
                one.treeDistance = tp.treeDistance;
                one.treeBillboardDistance = tp.billboardStart;
                one.treeCrossFadeLength = tp.fadeLength;
                one.treeMaximumFullLODCount = tp.maxTreeMeshes;
            }
        }

        public void Register(ContentVisibility2 obj)
        {
            // -1 marks content with no distance limit. Unregister uses the same test, so
            // minimumDistance must not change between registering and unregistering, or the object
            // is looked for in the wrong list.
            if (obj.minimumDistance == -1)
                objects.Add(obj);
            else
                distanceBasedObjects.Add(obj);
        }

        public void Unregister(ContentVisibility2 obj)
        {
            if (obj.minimumDistance == -1)
            {
                if (objects.Contains(obj))
                    objects.Remove(obj);
            }
            else
            {
                if (distanceBasedObjects.Contains(obj))
                    distanceBasedObjects.Remove(obj);
            }
        }

        public void ProcessGameEvent(string eventName, string data)
        {
            if (eventName == "GameModeChanged" || eventName == "QualityChanged")
            {
                // Mode and quality are read once, and the same pair is passed to every object in
                // both lists.
                GameController.Mode gameMode = GM.Instance.gameController.ActiveMode;
                QualityType quality = (QualityType)QualitySettings.GetQualityLevel();
                foreach (ContentVisibility2 one in objects)
                {
                    one.Set(gameMode, quality);
                }

                foreach (ContentVisibility2 one in distanceBasedObjects)
                {
                    one.Set(gameMode, quality);
                }
            }
            if (eventName == "QualityChanged")
            {
                UpdateTerrainSettings();
            }
        }

        #endregion
    }
}
