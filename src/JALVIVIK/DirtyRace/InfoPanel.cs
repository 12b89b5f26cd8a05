using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    // The sidebar stat HUD that the player controller and the control schemes hold.
    public class InfoPanel : MonoBehaviour
    {
    }
}
