/*
 * One tire temperature warning LED with two forms: a 2D pair of on and off objects, swapped by
 * setLed, and an optional 3D mesh whose emission set3DLed toggles. The 3D form works on a private
 * material copy made in Init, so set3DLed does nothing before Init, and Destroy frees that copy.
 */
namespace JALVIVIK.Vehicle
{
    using System;
    using UnityEngine;
    using UnityEngine.UI;

    [Serializable]
    public class TemperatureLed
    {
        /// <summary>
        /// Temperature band this LED stands for.
        /// </summary>
        public Tire.TempRange tempRange;

        Material materialInstance = null;

        public GameObject onState;
        public GameObject offState;
        public Renderer mesh3d;
        Color max3DEmissionColor;


        public void Init(Color color, Color emissionColor)
        {
            // Init 2d
            if (onState != null)
                onState.SetActive(false);
            
            if (offState != null)
                offState.SetActive(true);

            // Init 3d
            if (mesh3d != null)
            {
                // The copy lets each LED change its emission without altering the shared material
                // asset used by other meshes.
                materialInstance = new Material(mesh3d.sharedMaterial);

                materialInstance.SetColor("_EmissionColor", Color.clear); // Start state off
                materialInstance.SetColor("_Color", color);
                max3DEmissionColor = emissionColor;
                mesh3d.sharedMaterial = materialInstance;

            }
        }

        public void setLed(bool state)
        {
            // The 2D state changes only when both objects are assigned.
            if (onState != null && offState != null)
            {
                onState.SetActive(state);
                offState.SetActive(!state);
            }
        }

        public void set3DLed(bool state)
        {
            if (mesh3d != null && materialInstance != null)
            {
                // On shows the emission colour given to Init; off clears it.
                materialInstance.SetColor("_EmissionColor", (state ? max3DEmissionColor : Color.clear));            
                mesh3d.sharedMaterial = materialInstance;
            }
        }

        public void Destroy()
        {
            // Frees the material copy made in Init.
            UnityEngine.Object.Destroy(materialInstance);
            materialInstance = null;
        }
    }

}
