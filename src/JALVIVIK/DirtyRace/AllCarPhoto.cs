/*
 * Photographs every car blueprint one by one, then quits the application. Awake raises quality to
 * the highest level. Only if a "CarPosition" object exists does it gather car names from the
 * blueprint folder and the DLC list. Start then runs a coroutine that spawns each car at that
 * spot, saves a screenshot named after the car and its number plate, removes the car, and starts
 * itself again for the next index.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
    public class AllCarPhoto : MonoBehaviour
    {
        string blueprintPath = "";

        int index = -1;

        string carName = "";
        string carReg = "";

        List<string> carlist = new List<string>();
        private Transform carPosition;

        private int sizeMultiplier = 1;

        private int preferredWidth = 640;
        private int preferredHeight = 480;


        /// <summary>
        /// Creates the desktop folder on first use; each read rebuilds the path from the current
        /// car name and plate.
        /// </summary>
        string fileName
        {
            get
            {
                string folderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop) + "/Revhead_AllCar";

                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }

                return string.Format("{0}/{1}_{2}.png", folderPath, carName, carReg);
            }
        }

        private void Awake()
        {
            QualitySettings.SetQualityLevel(QualitySettings.names.Length - 1);

            blueprintPath = Application.dataPath + "/JALVIVIK/DirtyRace/Resources/Configs/Blueprints";

            GameObject car = GameObject.Find("CarPosition");
            if (car != null)
            {
                carPosition = car.transform;
                GetCarList();
            }
        }

        // Use this for initialization
        private void Start()
        {
            if(carlist.Count>0)
            {
                StartCoroutine(ShotNextCar());
            }
        }

        void GetCarList()
        {
            List<string> cars = new List<string>(Directory.GetFiles(blueprintPath));
            cars.AddRange(DLCManager.Instance.GetBlueprints());

            foreach (string carFile in cars)
            {
                string ext = Path.GetExtension(carFile);
                // The name is cut at its first dot. For example, "Walea.txt" keeps "Walea", while
                // a "Walea.txt.meta" file is dropped because its extension is ".meta".
                string filename = Path.GetFileNameWithoutExtension(carFile).Split(new char[] { '.' })[0];
                
                if (!filename.StartsWith("Exhaust") && !filename.StartsWith("Engine_") && !filename.StartsWith("Wheel_")&& ext.Contains("txt"))
                {
                    carlist.Add(filename);
                }
            }
        }

        System.Collections.IEnumerator ShotNextCar()
        {
            if (index < carlist.Count - 1)
            {
                index++;

                CarLogic car = GM.Instance.GetCar(carlist[index]);

                car.Init();
                car.SetPosition(carPosition.position, carPosition.rotation);

                carName = car.Name;

                var carStats = (Stats)car.Get("Stats", "Root");
                carReg = carStats.NumberPlate;

                // The short waits let the car appear before the capture. They also give the
                // screenshot, which Unity writes at the end of the frame, time to finish before
                // the car is removed.
                yield return new WaitForSeconds(0.01f);
                ScreenCapture.CaptureScreenshot(fileName, sizeMultiplier);
                yield return new WaitForSeconds(0.01f);

                GM.Instance.RemoveCar(carName);

                StartCoroutine(ShotNextCar());
            }
            else { Application.Quit(); }
        }

    }
}
