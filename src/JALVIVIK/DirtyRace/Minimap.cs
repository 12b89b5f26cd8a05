/*
 * Draws car icons and a finish-line marker on a minimap panel by mapping world X and Z linearly
 * into the panel's size. Init caches the panel size and offsets from the minPos and maxPos world
 * bounds, and destroys any existing icons. AddCar clones the player or enemy template for a car,
 * and Update moves every registered icon each frame. The templates are hidden in Awake so only the
 * clones appear.
 */
using System.Collections.Generic;
using Rewired;
using JALVIVIK.Vehicle;
using UnityEngine.UI;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public class Minimap : MonoBehaviour
    {
        /// <summary>
        /// These are world X/Z bounds; the y field holds world Z.
        /// </summary>
        public Vector2 minPos;
        public Vector2 maxPos;
        public GameObject enemy;
        public GameObject player;
        public GameObject finishLine = null;

        /// <summary>
        /// Cached by Init, which must run before Update or AddFinishLine uses them.
        /// </summary>
        float sizeX;
        float sizeY;
        float deltaX;
        float deltaY;

        /// <summary>
        /// Maps each car to its icon on the map.
        /// </summary>
        private Dictionary<CarLogic, Image> cars = new Dictionary<CarLogic, Image>();

        void Awake()
        {
            if (enemy == null)
                Debug.LogError("Enemy prefab not setted!");

            if (player == null)
                Debug.LogError("Player prefab not setted!");

            if (finishLine == null)
                Debug.LogError("Finish prefab not setted!");

            // The templates stay inactive; AddCar activates each clone.
            enemy.SetActive(false);
            player.SetActive(false);

            Init();
        }

        public void Init()
        {
            sizeX = gameObject.GetComponent<RectTransform>().sizeDelta.x;
            sizeY = gameObject.GetComponent<RectTransform>().sizeDelta.y;

            // Folding this offset in gives ((x - min) / (max - min) - 0.5) * size, a position
            // measured from the panel's centre.
            deltaX = 0.5f + (minPos.x / (maxPos.x - minPos.x));
            deltaY = 0.5f + (minPos.y / (maxPos.y - minPos.y));

            foreach (KeyValuePair<CarLogic, Image> entry in cars)
            {
                Destroy(entry.Value.gameObject);
            }
            cars.Clear();
        }

        void Update()
        {
            foreach (KeyValuePair <CarLogic, Image> entry in cars)
            {
                // Destroyed cars compare equal to null and are skipped, but their icons stay where
                // they were.
                if(entry.Key == null)
                {
                    continue;
                }

                Vector3 p = entry.Key.gameObject.transform.position;

                // Example: with minPos.x -100, maxPos.x 300 and width 200, world x 100 gives (0.25
                // - 0.75) * 200 + ... = 0, the centre, and world x -100 gives -100, the left edge.
                float posX = ((p.x / (maxPos.x - minPos.x)) - deltaX) * sizeX;
                float posZ = ((p.z / (maxPos.y - minPos.y)) - deltaY) * sizeY;

                entry.Value.rectTransform.anchoredPosition = new Vector2(posX, posZ);
            }
        }

        public void AddFinishLine(Vector3 finish, Vector3 vector)
        {
            // The single finish marker is re-parented rather than cloned, so a second call moves
            // the same marker.
            finishLine.transform.SetParent(transform, false);
            finishLine.SetActive(true);

            Image f = finishLine.GetComponent<Image>();
            if (f != null)
            {
                // Sibling index 0 draws the marker behind the icons added after it.
                f.rectTransform.SetSiblingIndex(0);

                float posVectorX = ((finish.x / (maxPos.x - minPos.x)) - deltaX) * sizeX;
                float posVectorZ = ((finish.z / (maxPos.y - minPos.y)) - deltaY) * sizeY;

                f.rectTransform.anchoredPosition = new Vector2(posVectorX, posVectorZ);

                Vector2 a = new Vector2(vector.x - finish.x, vector.z - finish.z);
                Vector2 b = new Vector2(0, 1);

                float alpha = Vector2.Angle(a, b);

                // For vectors with z 0, the cross product's z equals a.x, so a rightward direction
                // turns the unsigned 0–180 angle into a counter-clockwise angle of 0–360 from up.
                if (Vector3.Cross(a, b).z > 0)
                    alpha = 360 - alpha;

                // Example: a direction of (0,1) gives 0 + 90 = 90 degrees, and (1,0) gives 270 +
                // 90 = 360.
                f.rectTransform.localRotation = Quaternion.Euler(0f, 0f, alpha + 90);
            }
        }

        public void AddCar(CarLogic car)
        {
            GameObject go;
            if(car.Driver.isPlayer)
            {
                go = GameObject.Instantiate(player);
            }
            else
            {
                go = GameObject.Instantiate(enemy);
            }

            go.transform.SetParent(transform, false);

            go.name = car.name;
            go.SetActive(true);
            Image goImage = go.GetComponent<Image>();
            goImage.rectTransform.SetSiblingIndex(0);

            // Adding the same car again replaces its map entry.
            cars[car] = goImage;
        }

        public void Clear()
        {
            // Unlike Init, this only forgets the entries and leaves the icon objects in place.
            if (cars != null)
                cars.Clear();
        }
    }
}
