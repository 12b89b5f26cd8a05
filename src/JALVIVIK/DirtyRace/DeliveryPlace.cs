/*
 * Positions the delivery marker and the client's avatar at a named map place. Init parses the
 * place name into Map.Places and maps it to a scene through two fixed lists. If that scene is not
 * the active one, the marker deactivates itself. Otherwise it copies the pose of the matching
 * child of places and puts the named NPC driver's avatar there.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public class DeliveryPlace : MonoBehaviour
    {
        public Transform places;

        Map.Places[] redlandPlaces = new Map.Places[] { Map.Places.BABYROO,
                Map.Places.KINGS_PARK,  Map.Places.KINGS_SHADOW,  Map.Places.BIG_STONES,  Map.Places.MOZZIE_SERVO,
                Map.Places.YANAGIN_ROAD_REST
        };

        Map.Places[] yanaginPlaces = new Map.Places[] { Map.Places.YANAGIN_BLUE,
            Map.Places.YANAGIN_GREEN, Map.Places.YANAGIN_PINK, Map.Places.YANAGIN_RED
        };

        void Awake()
        {
        }

        public void Init(string placeName, string npcName)
        {
            // Enum.Parse throws on a name that is not a Map.Places member.
            Map.Places place = (Map.Places)System.Enum.Parse(typeof(Map.Places), placeName);
            string sceneName = null;
            if (System.Array.IndexOf(redlandPlaces, place) != -1)
            {
                sceneName = "Redland";
            }
            // A place in neither list leaves sceneName null, so the scene comparison below fails
            // and the marker is hidden.
            if (System.Array.IndexOf(yanaginPlaces, place) != -1)
            {
                sceneName = "Yanagin";
            }

            UnityEngine.SceneManagement.Scene currentScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
            if (currentScene.name != sceneName)
            {
                gameObject.SetActive(false);
                return;
            }

            gameObject.SetActive(true);
            if (places != null)
            {
                // Children are matched by their name against the enum name. The child's local pose
                // is written to this object's world position and rotation; with no match, the
                // previous pose stays.
                foreach (Transform p in places)
                {
                    if (p.name == place.ToString())
                    {
                        transform.position = p.localPosition;
                        transform.rotation = p.localRotation;
                        break;
                    }

                }
            }

            // An unknown NPC leaves the marker shown without an avatar.
            Driver npc = GM.Instance.GetDriver(Driver.CarType.RACE, npcName, false);
            if (npc == null)
                return;

            npc.AddAvatar(transform, false);
            npc.SetAvatarPosition(transform.position, transform.rotation, false);
        }
    }

}
