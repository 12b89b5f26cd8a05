/*
 * Marks a breakdown spot in the world and, when given an NPC, stages the customer there. Init
 * parses the tow point name, keeps the marker active only in the Redland scene when the point is
 * in redlandPlaces, and moves the marker to the child of places with the same name. With an NPC it
 * places the avatar at the protector and the rear hazard triangle from the child named
 * "triangle_rear". It then hides the triangle and snaps it to the ground after 0.3 seconds.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;


namespace JALVIVIK.DirtyRace
{
    public class TowPlace : MonoBehaviour
    {        
        public Transform places;

        public Transform hazardTriangleRear;

        public GameObject activatorCollider;
        public GameObject protector;
        public Transform carposition;

        public string brokeDownCar;
        public Driver customer;

        void Awake()
        {
            
        }

        public void Init(string placeName, Driver npc, string car)
        {
            // placeName must be a Map.TowPlaces member name; Enum.Parse throws otherwise.
            Map.TowPlaces place = (Map.TowPlaces) System.Enum.Parse(typeof(Map.TowPlaces), placeName);
            string sceneName = null;

            // For a point not in redlandPlaces, sceneName stays null; no scene name matches null,
            // so the marker deactivates.
            if (Array.IndexOf(redlandPlaces, place) != -1)
            {
                sceneName = "Redland";
            }

            Scene scene = SceneManager.GetActiveScene();
            if (scene.name != sceneName)
            {
                gameObject.SetActive(false);
                return;
            }

            gameObject.SetActive(true);

			Transform t = null;
			Transform t1 = null;
            if (places != null)
            {
                foreach (Transform child in places)
                {
                    if (child.name == place.ToString())
                    {
                        t = child;
                        for (int i = 0; i < child.childCount; i++)
                        {
                            Transform child2 = child.GetChild(i);
                            if (child2.name == "triangle_rear")
                            {
                                t1 = child2;
                            }
                        }
                        break;
                    }
                }
            }
			
            // Without a matching child, the marker stays active where it is.
            if (t == null)
            {
                return;
            }
            // Without an NPC, only the marker is moved; no customer, car or triangle is set.
            if (npc == null)
            {
                transform.localPosition = t.position;
                transform.localRotation = t.rotation;
				return;
            }
            customer = npc;
            brokeDownCar = car;
            customer.AddAvatar(this.transform, false);
            customer.SetAvatarPosition(protector.transform.position, protector.transform.rotation);
            if (t1 != null)
            {
                hazardTriangleRear.localPosition = t1.localPosition;
                hazardTriangleRear.localRotation = t1.localRotation;
            }
            transform.localPosition = t.position;
            transform.localRotation = t.rotation;
            // The triangle is hidden until the delayed call snaps it to the ground.
            hazardTriangleRear.gameObject.SetActive(false);
            Invoke("UpdateTrianglePositionsDelayed", 0.3f);
        }

        public void Destroy()
        {
            Destroy(gameObject);
        }

        /// <summary>
        /// Drops the triangle onto the ground, 0.05 units above it, then shows it.
        /// </summary>
        private void UpdateTrianglePositionsDelayed()
        {
            Vector3 upoffset = Vector3.up * 0.05f;
            hazardTriangleRear.position = TerrainTools.GetGroundPosition(hazardTriangleRear.position) + upoffset;
            hazardTriangleRear.gameObject.SetActive(true);
        }

        /// <summary>
        /// Tow points that Init accepts in the Redland scene.
        /// </summary>
        Map.TowPlaces[] redlandPlaces = 
        {
            Map.TowPlaces.NOORDU, Map.TowPlaces.NOORDU_1, Map.TowPlaces.NOORDU_2, Map.TowPlaces.NOORDU_3, Map.TowPlaces.NOORDU_4,
            Map.TowPlaces.SHADOW, Map.TowPlaces.SHADOW_2, Map.TowPlaces.IMALONA_ENTRY, Map.TowPlaces.IMALONA_ENTRY_2,
            Map.TowPlaces.WATERTOWER, Map.TowPlaces.WATERTOWER_2, Map.TowPlaces.WATERTOWER_3, Map.TowPlaces.MOZZIE,
            Map.TowPlaces.MOZZIE_2, Map.TowPlaces.CAMPING, Map.TowPlaces.ROCK, Map.TowPlaces.GUTTA_ENTRY,
            Map.TowPlaces.GUTTA_ENTRY_2, Map.TowPlaces.GUTTA_ENTRY_3, Map.TowPlaces.YANAGIN_WOODS,
            Map.TowPlaces.YANAGIN_ENTRY, Map.TowPlaces.YANAGIN_ENTRY_2, Map.TowPlaces.BACKYARD, Map.TowPlaces.BACKYARD_2,
            Map.TowPlaces.LONELY_TREE, Map.TowPlaces.BOODJA_ENTRY
        };
    }
}
