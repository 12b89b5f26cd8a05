/*
 * Holds one game event as a type, name, data payload and time. Send forwards only the type, name
 * and data to GM, and ToString joins all four fields with colons.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace{
	public class GMEvent {
        public GameEventType type;
        public string name;
        public string data;
        public float time;
        
        public GMEvent(GameEventType type, string name, string data = "", float time = 0f){
            this.type = type;
            this.name = name;
            this.data = data;
            this.time = time;
        }
        
        /// <summary>
        /// The time field is not passed on, so receivers of the sent event never see it.
        /// </summary>
        public void Send(){
            GM.Instance.Event(type, name, data);
        }
        
        public override string ToString(){
            return $"{this.type.ToString()}:{this.name}:{this.data}:{this.time}";
        }
	}
}
