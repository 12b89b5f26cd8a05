/*
 * Builds vehicles from component prefabs and persists them through a SaveManager, handing every
 * registered part a numeric serial. A car comes either from a blueprint (CreatePart per entry) or
 * from saved data: a string "carName,serial,serial,..." under the car's name, plus one serialized
 * VProp per serial. Registered parts live in the serial-keyed dictionary, and destroyed serials go
 * to a free list for reuse, so CreatePart, Load, DestroyPart and Save must go through this
 * singleton to keep both in step. The static Loading counter brackets long work and shows or hides
 * a progress object. Static helpers cover transform searches, NaN checks and a sliding-window
 * filter.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace JALVIVIK.Vehicle
{
    public sealed class VFactory
    {
        /// <summary>
        /// Fallback loaders consulted only when Resources.Load finds nothing at the built path.
        /// </summary>
        public delegate GameObject LoadExternalPrefab(string name);
        public delegate TextAsset LoadExternalTextAsset(string name);

        public static bool useAutoClutch = false;
        public static float powerDistributionFactor = 1f;        
        public static float aerodynamicFactor = 0.002f;
        public static float minAerodynamicSpeed = 1f;        
        public static float damageFactor = 0.5f;
        public static float lightRangeFactor = 1f;
        public static float lightDistanceFactor = 0.5f;
        public static float envAirTemperature = 30f;
        public static float tractionControl = 0f;

        public bool headLightShadows = false;
        public bool headLightOptim = false;

        public static LoadExternalTextAsset loadExternalTextAsset;
        public static LoadExternalPrefab loadExternalPrefab;
        
        /// <summary>
        /// The setter of Version below discards its value, so this stays 1.
        /// </summary>
        private int version = 1;        
        /// <summary>
        /// Highest serial handed out so far; serial 0 is reserved to mean "no serial".
        /// </summary>
        private int serialCounter;
        /// <summary>
        /// Serial-to-part registry; an entry may hold null after InvalidateParts until GetPart
        /// prunes it.
        /// </summary>
        private Dictionary<int, VComp> parts;
        private List<int> freeSerials;
        private string profile;
        private SaveManager saveManager;
        /// <summary>
        /// Parts loaded before their parent exists, retried each time another part loads.
        /// </summary>
        private List<VComp> waitingToLoad;
        private List<VComp> tempDeletionList;
        /// <summary>
        /// Nesting counter of pending load/save work; shared by every caller through the Loading
        /// property.
        /// </summary>
        private static int loading = 0;        

        public static GameObject progressUI = null;

        public static int Loading { get {
                return loading;
            }
            // Clamps at zero, then shows progressUI while any work is pending and hides it when
            // the count returns to zero, touching SetActive only if the state differs.
            set {
                loading = value;
                if (loading < 0) {
                    loading = 0;
                }
                if (loading > 0) {
                    if (progressUI != null) {
                        if (!progressUI.activeSelf) {
                            progressUI.SetActive(true);
                        }
                    }
                }
                else {
                    if (progressUI != null && progressUI.activeSelf) {
                        progressUI.SetActive(false);
                    }
                }
            }
        }

        public static string vcompPrefabPath = "Prefabs/CarComponents/";
        public static string blueprintsPath = "Configs/Blueprints/";

        /// <summary>
        /// Single shared instance; the private constructor prevents any other.
        /// </summary>
        private static readonly VFactory instance = new VFactory();

        public static VFactory Instance {  get { return instance; } }

        public int Version {
            get {
                return version;
            }
            set {
            }
        }

       

        public int SerialCounter { get { return serialCounter; } set { serialCounter = value; } }

        /// <summary>
        /// Exposes the free-serial list as comma-separated text, e.g. [3,7] gives "3,7" and an
        /// empty list gives "".
        /// </summary>
        public string FreeSerials {
            get
            {
                if (freeSerials.Count == 0) {
                    return "";
                }
                string result = "";
                foreach (int value in freeSerials) {
                    if (result.Length > 0) {
                        result += ",";
                    }
                    result += value.ToString();
                }

                return result;
            }

            // Replaces the list and drops duplicates; the first entry that fails to parse ends
            // parsing quietly, so "3,,7" keeps only 3.
            set {
                freeSerials.Clear();
                try {
                    if (value.Length > 0) {
                        string[] list = value.Split(',');
                        foreach (string item in list) {
                            int serial = System.Convert.ToInt32(item);
                            if (!freeSerials.Contains(serial)) {
                                freeSerials.Add(serial);
                            }
                        }
                    }
                }
                catch {

                }
            }
        }

        public string Profile { set { profile = value; } }

        

        /// <summary>
        /// Init runs before the lists exist, which works because Init touches only loading and
        /// parts.
        /// </summary>
        private VFactory()
        {
            Init();
            serialCounter = 0;
            profile = "noprofile";
            freeSerials = new List<int>();
            waitingToLoad = new List<VComp>();
            tempDeletionList = new List<VComp>();
        }

        /// <summary>
        /// Keeps the previous SaveManager when called without one; resets the registry and the
        /// Loading counter but not the free list or serial counter.
        /// </summary>
        public void Init(SaveManager sm = null) {
            if (sm != null) {
                saveManager = sm;
            }
            loading = 0;
            parts = new Dictionary<int, VComp>();
        }

        public void Reset()
        {
            freeSerials.Clear();
            parts.Clear();
            serialCounter = 0;
            waitingToLoad.Clear();
            profile = "noprofile";
        }

        /// <summary>
        /// Returns id unchanged; the profile argument has no effect on the key.
        /// </summary>
        private string GetProfileKey(string id, string profile = null)
        {
            return id;
        }

        /// <summary>
        /// Takes free serials from the front, discarding any still present in parts, and falls back
        /// to a new counter value. Example: free [3,5] with 3 still registered pops 3, then returns
        /// 5, leaving the list empty.
        /// </summary>
        private int GetNextSerial() {
            int result = 0;

            while( freeSerials.Count > 0 ) {
                result = freeSerials[0];
                freeSerials.RemoveAt(0);
                if (!parts.ContainsKey(result)) {
                    break;
                }
                result = 0;
            }

            if (result == 0) {
                result = ++serialCounter;
            }

            return result;
        }

        /// <summary>
        /// Walks a copy of the keys because DestroyPart removes entries as it goes, and rechecks
        /// each key because destroying a part with children already removes those children.
        /// </summary>
        public void Clear(bool destroyFlag = false)
        {
            if (destroyFlag) {
                foreach (int serial in new List<int>(parts.Keys)) {
                    if (parts.ContainsKey(serial)) {
                        DestroyPart(serial, true);
                    }
                }
            }
            // Replaces the registry after destruction; serials freed by DestroyPart stay in the
            // free list.
            Init();
        }

        /// <summary>
        /// Forgets the saved serial list so the next CreateCar for this name starts from its
        /// blueprint.
        /// </summary>
        public void PrepareForCar(string carName) {
            if (saveManager.HasKey(carName)) {
                saveManager.DeleteKey(carName);
                saveManager.Save();
            }
        }

        /// <summary>
        /// Checks Resources first, then the external loader, which must be assigned whenever the
        /// blueprint is not bundled.
        /// </summary>
        public static bool IsValidCarName(string carName) {
            string partFullPath = blueprintsPath + carName;
            TextAsset blueprint = Resources.Load<TextAsset>(partFullPath);
            if (blueprint == null)
            {
                blueprint = loadExternalTextAsset(partFullPath);
            }
            return blueprint != null;
        }

        /// <summary>
        /// Instantiates the prefab at vcompPrefabPath/brand/prefabName and returns its component
        /// whose type is resolved by name inside JALVIVIK.Vehicle; any exception gives null.
        /// </summary>
        public static VComp LoadPrefab(string typeName, string prefabName, string brand) {

            string partFullPath = vcompPrefabPath + brand + "/" + prefabName;
            try {
                GameObject prefab = Resources.Load<GameObject>(partFullPath);
                if (prefab == null) {
                    prefab = loadExternalPrefab(partFullPath);
                }
                if (prefab != null) {
                    prefab = GameObject.Instantiate(prefab) as GameObject;
                    VComp part = prefab.GetComponent("JALVIVIK.Vehicle." + typeName) as VComp;
                    if (part != null) {
                        part.name = prefabName;
                        return part;
                    }                    
                }
            }
            catch (Exception) {
            }

            return null;
        }

        /// <summary>
        /// Same lookup as above but accepts any VComp component and renames the new GameObject.
        /// </summary>
        public static VComp LoadPrefab(string prefabName, string brand) {
            string partFullPath = vcompPrefabPath + brand + "/" + prefabName;
            try {
                GameObject prefab = Resources.Load<GameObject>(partFullPath);
                if (prefab == null) {
                    prefab = loadExternalPrefab(partFullPath);
                }
                if (prefab != null) {
                    prefab = GameObject.Instantiate(prefab) as GameObject;
                    VComp part = prefab.GetComponent<VComp>();
                    if (part != null) {
                        prefab.name = prefabName;
                        return part;
                    }
                }
            }
            catch (Exception) {
            }

            return null;
        }

        /// <summary>
        /// Builds the hierarchy name → Root → FrameMount, restores the parts from saved serials or
        /// else from the model's blueprint, then seats the frame under FrameMount. Each early
        /// return decrements Loading to balance the increment here.
        /// </summary>
        public CarLogic CreateCar(string name, string model = "") {
            Loading++;
            // An empty model means the car's own name doubles as the blueprint name.
            if (model.Length == 0)
            {
                model = name;
            }

            if (name.Length == 0 || model.Length == 0) {
                Loading--;
                return null;
            }

            GameObject carGameObject = new GameObject(name);            
            GameObject mainGameObject = new GameObject("Root");
            mainGameObject.transform.SetParent(carGameObject.transform);

            GameObject frameMountGO = new GameObject("FrameMount");
            frameMountGO.transform.SetParent(mainGameObject.transform);

            CarLogic carLogic = carGameObject.AddComponent<CarLogic>();
            carLogic.Name = name;
            carLogic.Model = model;
            carLogic.damageSystem = carGameObject.AddComponent<DamageSystem>();

            string serials = GetCarSavedSerials(carLogic.Name);
            if (String.IsNullOrEmpty(serials)) {
                //load from blueprint
                if (!LoadFromBlueprint(model, carLogic)) {
                    Loading--;
                    return null;
                }
            }
            else {
                Load(carLogic);
            }

            // Without a frame the car cannot be assembled, so null is returned.
            VComp frame = carLogic.Get("Frame", "Root");
            if (frame == null) {
                Loading--;
                return null;
            }

            // worldPositionStays is false so the frame takes its local pose relative to FrameMount
            // rather than keeping its world pose.
            frame.transform.SetParent(frameMountGO.transform, false);            
            carLogic.Init();
            carLogic.gameObject.SetActive(true);

            Loading--;
            return carLogic;
        }

        /// <summary>
        /// Center-of-mass parts get serial 0 and are never registered, so Save and DestroyPart do
        /// not persist or free a serial for them.
        /// </summary>
        public VComp CreatePart(string type, string prefabName, string brand) {
            VComp part = VFactory.LoadPrefab(type, prefabName, brand);
            if (part != null) {
                if (part.Id == VComponent.CenterOfMassOffset) {
                    part.serial = 0;
                }
                else {
                    part.serial = GetNextSerial();
                    // A new counter value can collide with a serial restored from a save; the
                    // duplicate copy is destroyed and null returned.
                    if (!parts.ContainsKey(part.serial)) {
                        parts.Add(part.serial, part);
                    }
                    else {
                        GameObject.Destroy(part.gameObject);
                        return null;
                    }
                }
            }           
            return part;
        }

        /// <summary>
        /// Unity's overloaded null check also treats destroyed objects as null; such entries, and
        /// nulls left by InvalidateParts, are dropped from the registry.
        /// </summary>
        public VComp GetPart(int serialNumber) {
            if (parts.ContainsKey(serialNumber) && parts[serialNumber] != null) {
                return parts[serialNumber];
            }
            parts.Remove(serialNumber);
            return null;
        }

        /// <summary>
        /// Destroys each part alone (children false) since the car's list already contains every
        /// part.
        /// </summary>
        public void DestroyCar(CarLogic car)
        {
            if (car != null) {
                car.gameObject.SetActive(false);
                foreach (VComp comp in car.parts)
                {
                    DestroyPart(comp, false);
                }

            }
        }

        /// <summary>
        /// Keeps the keys with null values, so GetNextSerial will not reuse these serials while
        /// GetPart prunes them lazily.
        /// </summary>
        public void InvalidateParts(CarLogic car) {
            if (car != null) {
                foreach (VComp part in car.parts)
                {
                    if (part != null)
                    {
                        int serial = part.serial;
                        if (parts.ContainsKey(serial)) {
                            parts[serial] = null;
                        }                        
                    }
                }
            }
        }

        /// <summary>
        /// Indexes the registry directly, so a nonzero serial must be registered or a
        /// KeyNotFoundException escapes; serial 0 is ignored.
        /// </summary>
        public void DestroyPart(int serialNumber, bool destroyChildren = true) {
            if (serialNumber != 0) {
                DestroyPart(parts[serialNumber], destroyChildren);
            }
        }

        /// <summary>
        /// Destroys direct children first (the self entry in Parts is skipped by serial), then
        /// unregisters the part, deletes its saved record, returns its serial to the free pool and
        /// zeroes it. Edit mode requires DestroyImmediate because Destroy is only allowed while
        /// playing.
        /// </summary>
        public void DestroyPart(VComp comp, bool destroyChildren = true)
        {
            try {
                if (comp != null) {
                    if (destroyChildren)
                    {
                        foreach (VComp child in comp.Parts)
                        {
                            if (child.serial != comp.serial)
                            {
                                DestroyPart(child, false);
                            }
                        }
                    }                    
                    if (parts.ContainsKey(comp.serial))
                    {
                        parts.Remove(comp.serial);
                    }
                    if (comp.serial != 0) {
                        string key = GetProfileKey(comp.serial.ToString(), null);
                        if (saveManager != null && saveManager.HasKey(key)) {
                            saveManager.DeleteKey(key);
                        }
                        if (!freeSerials.Contains(comp.serial)) {
                            freeSerials.Add(comp.serial);
                        }
                    }
                    comp.serial = 0;

                    if (Application.isPlaying)
                    {
                        GameObject.Destroy(comp.gameObject);
                    }
                    else {
                        GameObject.DestroyImmediate(comp.gameObject);
                    }

                }
            }
            catch (Exception) {
            }
        }        

        /// <summary>
        /// Rebuilds one part from its serialized VProp: instantiates the prefab named by id, name
        /// and brand, applies the saved properties and mounts it on its parent. A part whose parent
        /// is not yet available is queued in waitingToLoad with its mount point.
        /// </summary>
        public VComp Load(int serialNumber, CarLogic car = null) {
            try
            {
                if (serialNumber == 0) {
                    return null;
                }
                if (saveManager == null) {
                    return null;
                }

                string key = GetProfileKey(serialNumber.ToString(), null);
                VProp prop = new VProp();

                byte[] byteArray = saveManager.GetByteArray(key);
                if (byteArray == null || byteArray.Length == 0) {
                    return null;
                }
                prop.Deserialize(byteArray);
                VComp comp = LoadPrefab(prop.GetString("id", ""), prop.GetString("name", ""), prop.GetString("brand", ""));


                if (comp != null) {
                    bool isAssignable = comp.SetMountPoint(prop.GetInt("parentSerial", 0), prop.GetString("mountPoint", ""), car);
                    comp.SetProp(prop);                    
                    if (!isAssignable) {
                        comp.MountPoint = prop.GetString("mountPoint", "");
                        waitingToLoad.Add(comp);
                    }
                    else {
                        if (car != null) {
                            car.Add(comp);
                        }                        
                        if (parts.ContainsKey(comp.serial)) {
                            parts[comp.serial] = comp;
                        }
                        else {
                            parts.Add(comp.serial, comp);
                        }                        
                    }

                    // Only queued parts whose parent is the part just loaded are retried; matches
                    // are collected first because removing from a list during foreach throws.
                    if (waitingToLoad.Count > 0) {
                        tempDeletionList.Clear();
                        foreach (VComp item in waitingToLoad) {
                            if (item.parentSerial == comp.serial && item.SetMountPoint(item.parentSerial, item.MountPoint, car))
                            {
                                if (car != null) {
                                    car.Add(item);
                                }
                                if (parts.ContainsKey(item.serial))
                                {
                                    parts[item.serial] = item;
                                }
                                else
                                {
                                    parts.Add(item.serial, item);
                                }
                                tempDeletionList.Add(item);
                            }
                        }
                        if (tempDeletionList.Count > 0) {
                            foreach (VComp item in tempDeletionList) {
                                waitingToLoad.Remove(item);
                            }
                            tempDeletionList.Clear();
                        }
                    }


                }

                return comp;
            }
            catch (Exception)
            {
            }
            
            return null;
        }

        /// <summary>
        /// Writes the part's VProp under its serial key. Without includeChildren only the entry of
        /// Parts whose serial matches comp is written and the loop stops there; serial 0 is never
        /// written.
        /// </summary>
        public void Save(VComp comp, bool includeChildren = false) {
            if (comp == null) {
                return;
            }

            if (saveManager == null) {
                return;
            }

            foreach (VComp item in comp.Parts)
            {
                VProp prop = item.GetProp();
                if (includeChildren || !includeChildren && comp.serial == item.serial)
                {
                    if (item.serial != 0) {
                        string key = GetProfileKey(item.serial.ToString(), null);
                        saveManager.SetByteArray(key, prop.Serialize());
                    }
                    if (!includeChildren) {
                        break;
                    }
                }
            }

        }

        /// <summary>
        /// The first part created becomes the root and each later one attaches to the root's serial
        /// at its mount point; if early parts fail, the first successful part becomes the root.
        /// </summary>
        public VComp LoadFromBlueprint(string blueprint) {
            VComp result = null;
            Blueprint bp = new Blueprint();
            try
            {
                if (bp.Load(blueprint))
                {
                    foreach (Assembly part in bp.parts)
                    {
                        VComp comp = CreatePart(part.type, part.prefabName, part.brand);
                        
                        if (comp != null)
                        {
                            if (part.customData.Length > 0) {
                                comp.SetCustomData(part.customData);
                            }
                            if (result == null)
                            {
                                result = comp;
                            }
                            else
                            {
                                comp.Attach(result.serial, part.mountPoint);
                            }

                        }
                    }
                }                             
            }
            catch (Exception) {
            }
            return result;          
        }

        /// <summary>
        /// Reports success once the blueprint parses, whether or not each part was created.
        /// </summary>
        public bool LoadFromBlueprint(string blueprint, CarLogic car) {
            
            Blueprint bp = new Blueprint();
            if (bp.Load(blueprint)) {
                for (int i = 0; i < bp.parts.Count; i++ ) {
                    Assembly part = bp.parts[i];
                    VComp comp = CreatePart(part.type, part.prefabName, part.brand);
                    car.Add(comp, part.mountGroup, part.mountPoint, part.customData);
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the stored "name,serial,..." string and deletes the key when its value is empty.
        /// </summary>
        private string GetCarSavedSerials(string carname) {
            if (saveManager == null) {
                return null;
            }

            string key = GetProfileKey(carname, null);
            string res= saveManager.GetString(key);
            if (string.IsNullOrEmpty(res)) {
                saveManager.DeleteKey(key);
            }
            return res;
        }

        /// <summary>
        /// Entry 0 is the car name, so parts start at index 1; a list holding only the name returns
        /// false. A bad entry is skipped, only the first Frame is kept, and any part still waiting
        /// for a parent is destroyed with a false result.
        /// </summary>
        public bool Load(CarLogic car)
        {
            try
            {
                waitingToLoad.Clear();
                string serials = GetCarSavedSerials(car.Name);
                if (!string.IsNullOrEmpty(serials))
                {
                    bool hasFrame = false;
                    List<VComp> trash = new List<VComp>();
                    string[] list = serials.Split(',');
                    if (list.Length > 1)
                    {
                        for (int i = 1; i < list.Length; i++)
                        {
                            try
                            {
                                VComp comp = Load(System.Convert.ToInt32(list[i]), car);
                                if (comp != null)
                                {
                                    if (comp.Id == VComponent.Frame)
                                    {
                                        if (!hasFrame)
                                        {
                                            hasFrame = true;
                                        }
                                        else
                                        {
                                            trash.Add(comp);
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }

                        foreach (VComp item in trash)
                        {
                            DestroyPart(item);
                        }
                        if (waitingToLoad.Count > 0)
                        {
                            foreach (VComp item in waitingToLoad)
                            {
                                DestroyPart(item);
                            }
                            waitingToLoad.Clear();
                            return false;
                        }

                        return true;
                    }
                }
                else
                {
                    saveManager.DeleteKey(GetProfileKey(car.Name));
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Writes each part, then the list "name,serial,..." in the car's part order; a part with
        /// serial 0 adds ",0", which Load later treats as nothing.
        /// </summary>
        public void Save(CarLogic car) {
            if (car == null) {
                return;
            }

            if (saveManager == null) {
                return;
            }
            string serials = car.Name;
            if (car.parts.Count == 0)
            {
                return;
            }
            Loading++;
            foreach (VComp comp in car.parts) {
                Save(comp, false);
                serials = string.Format("{0},{1}", serials, comp.serial);                 
            }

            string key = GetProfileKey(car.Name);            
            saveManager.SetString(key, serials);
            Loading--;
        }

        /// <summary>
        /// Deletes each part record listed after the name, then the car's own key; any error ends
        /// the deletion quietly.
        /// </summary>
        public void DeleteCar(string car)
        {
            if (saveManager == null) {
                return;
            }

            try
            {                                
                //get all part and delete
                string key = GetProfileKey(car);                
                string serials = saveManager.GetString(key);
                if (serials.Length > 0)
                {
                    string[] list = serials.Split(',');
                    if (list.Length > 1)
                    {
                        for (int i = 1; i < list.Length; i++)
                        {
                            saveManager.DeleteKey(list[i]);
                        }
                    }
                }
                saveManager.DeleteKey(key);
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Depth-first by name: Transform.Find checks direct children (or a slash path) before
        /// descending into each child in order.
        /// </summary>
        public static Transform FindChild(Transform parent, string objName)
        {
            Transform result = parent.Find(objName);
            if (result != null)
            {
                return result;
            }
            foreach (Transform child in parent)
            {
                result = FindChild(child, objName);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the mount transform by name anywhere under the car, then the nearest component
        /// under it whose type name is compId.
        /// </summary>
        public static VComp FindComponent(CarLogic car, string mountPoint, string compId) {
            
            if (car == null) {
                return null;
            }

            Transform mount = FindChild(car.transform, mountPoint);

            if (mount == null) { return null; }

            Transform compTr=FindTransformInChild(mount, compId);
            if (compTr!=null) {
                return compTr.GetComponent(compId) as VComp;
            }

            return null;
        }
        /// <summary>
        /// Checks every direct child before descending, so a match one level down wins over a
        /// deeper one under an earlier child; the parent itself is not checked.
        /// </summary>
        public static Transform FindTransformInChild(Transform parent, string compId) {
            foreach (Transform chld in parent) {
                Component comp = chld.GetComponent(compId);
                if (comp!=null) {
                    return comp.transform;
                }
            }
            foreach (Transform chld in parent) {
                Transform comp = FindTransformInChild(chld,compId);
                if (comp!=null) {
                    return comp;
                }
            }
            return null;
        }

        /// <summary>
        /// Same search order as FindTransformInChild but returns the component itself.
        /// </summary>
        public static Component FindComponentDown(string compId, Transform parent)
        {
            foreach( Transform items in parent)
            {
                Component comp = items.GetComponent(compId);
                if (comp != null)
                {
                    return comp;
                }
            }

            foreach(Transform items in parent)
            {
                Component comp = FindComponentDown(compId, items);
                if (comp != null)
                {
                    return comp;
                }
            }

            return null;
        }

        /// <summary>
        /// parentOnly only skips tr on the first step; the recursive call climbs from the parent
        /// checking each ancestor.
        /// </summary>
        public static Component FindComponentUp(string compName, Transform tr, bool parentOnly = false)
        {
            Transform workTransform = parentOnly ? tr.parent : tr;
            Component result = null;
            if (workTransform != null)
            {
                result = workTransform.GetComponent(compName);
                if (result == null && workTransform.parent != null)
                {
                    return FindComponentUp(compName, workTransform.parent);
                }
            }

            return result;
        }

        /// <summary>
        /// Prepends each ancestor's name, e.g. FrameMount under Root under Car gives
        /// "/Car/Root/FrameMount".
        /// </summary>
        public static string GetGameObjectPath(GameObject obj)
        {
            string path = "/" + obj.name;
            while (obj.transform.parent != null)
            {
                obj = obj.transform.parent.gameObject;
                path = "/" + obj.name + path;
            }
            return path;
        }

        /// <summary>
        /// A serial counts as valid when it is not in the free pool and not above the counter, so 0
        /// and negative values also pass.
        /// </summary>
        public bool ValidatePart(int serial)
        {
            if (freeSerials.Contains(serial))
            {
                return false;
            }

            if (serial > serialCounter)
            {
                return false;
            }
            return true;
        }

        public static bool IsNaN(Vector3 vec) {
            return float.IsNaN(vec.x) || float.IsNaN(vec.y) || float.IsNaN(vec.z);
        }

        public static bool IsNaN(Quaternion quat) {
            return float.IsNaN(quat.x) || float.IsNaN(quat.y) || float.IsNaN(quat.z) || float.IsNaN(quat.w);
        }

        /// <summary>
        /// Shifts the window left, drops list[0], appends data and returns the lower of the window
        /// mean and data. Example: [2,4,6] with data 0 becomes [4,6,0], mean 3.33, result 0. The
        /// list must hold at least one element.
        /// </summary>
        public static float FilterData(float[]list,float data) {
                      
            float sum = 0;
            int len = list.Length;
            int i = 1;
            for (; i < len; i++ ) {
                list[i-1] = list[i];
                sum += list[i];
            }
            list[i-1] = data;
            sum += data;
            return Mathf.Min(sum / len,data);
        }
    }
}
