/*
 * Measures rendered frames and fixed-step updates over intervals of updateInterval seconds and
 * writes them as FPS and LPS text. When the focus panel is shown, it also writes the focused
 * item's name. It converts a camera position and rotation to and from a 30-character hex string,
 * and formats counts with metric or binary suffixes.
 */
using UnityEngine;
using System.Linq;
using System.IO;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
	public class StatCanvas:MonoBehaviour
	{
		//Public Fields
		public Transform mainCamera;
		public RectTransform fpsPanel;
		public Text fpsText;
		public Text lpsText;
		public GameObject focusPanel;
		public Text focusText;

		//Private Fields

		float accum = 0.0f; // FPS accumulated over the interval
		float timeleft; // Left time for current interval
		float fps;
		float lps;	//Logic updates per second
		int fpsFrames = 0;
		int lpsFrames = 0;
	
		public RectTransform debugPanels;
		public RectTransform serialPanel;
		public Text weatherText;

		public float updateInterval = 0.5F;
		
		void Awake()
		{
			// Every panel reference is dereferenced here, so each must be assigned or Awake
			// throws.
			fpsPanel.gameObject.SetActive(false);
			debugPanels.gameObject.SetActive(false);
			serialPanel.gameObject.SetActive(false);
			focusPanel.SetActive(false);
		}

		void Update()
		{
			float deltaTime = Time.deltaTime;
			timeleft -= deltaTime;
			accum += deltaTime;

			// Frames with zero deltaTime, as while the time scale is 0, are not counted.
			if(deltaTime != 0)
			{
				fpsFrames++;
			}

			if( timeleft <= 0.0 )
			{
				//Calculate fps & lps
				fps = fpsFrames / accum;
				lps = lpsFrames / accum;
				
				OnTrigger();

				timeleft = updateInterval;
				accum = 0.0F;
				fpsFrames = 0;
				lpsFrames = 0;
			}
			
		}
		
        void FixedUpdate()
		{
            lpsFrames++;
        }

		public void Toggle()
		{
			bool active = !fpsPanel.gameObject.activeSelf;
			fpsPanel.gameObject.SetActive(active);
		}

		void GetCamera()
		{
			// Safety check to see if we can get the main camera
			if(Camera.main == null)
			{
				return;
			}

			mainCamera = Camera.main.transform;
		}

		public virtual void OnTrigger()
		{
			fpsText.text = string.Format("FPS: {0:F0}", fps);
			lpsText.text = string.Format("LPS: {0:F0}", lps);


            if(focusPanel.activeSelf)
            {
                var item = FocusManager.Instance.GetFocusedItem();
                focusText.text = string.Format("FOCUSED: {0}", (item != null) ? item.name : "--");
            }
		}
		
		/// <summary>
		/// 30 hex characters decode to 15 bytes: three 4-byte floats for position, then one byte
		/// per Euler angle. Byte 128 maps back to 128 × 360 / 255 ≈ 180.7 degrees.
		/// </summary>
		public bool DecodeCameraTransformHash(string code, out Vector3 position, out Quaternion rotation)
		{
			if(code.Length != 30) {
				Debug.LogWarningFormat("Invalide code: {0}", code);
				position = Vector3.zero;
				rotation = Quaternion.identity;
				return false;
			}

			var stream = new MemoryStream(StringToByteArray(code));
			BinaryReader reader = new System.IO.BinaryReader(stream);
			
			float value1 = reader.ReadSingle();
			float value2 = reader.ReadSingle();
			float value3 = reader.ReadSingle();
			position = new Vector3(value1, value2, value3);
			byte value4 = reader.ReadByte();
			byte value5 = reader.ReadByte();
			byte value6 = reader.ReadByte();
			
			value1 = (((float)value4) * 360.0f) / 255.0f;
			value2 = (((float)value5) * 360.0f) / 255.0f;
			value3 = (((float)value6) * 360.0f) / 255.0f;
			
			rotation = Quaternion.Euler(value1, value2, value3);
			
			return true;
		}
		
		public string GetCameraTransformHash(Vector3 position, Quaternion rotation)
		{
			var stream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(stream);
			
			writer.Write(position.x);
			writer.Write(position.y);
			writer.Write(position.z);
			
			Vector3 a = rotation.eulerAngles;
			// Each angle is cut down to one byte by truncation, e.g. 90 degrees becomes 63 and
			// decodes to about 88.9, so a round trip is approximate.
			writer.Write((byte)(a.x * 255 / 360f));
			writer.Write((byte)(a.y * 255 / 360f));
			writer.Write((byte)(a.z * 255 / 360f));
			
			var array = stream.ToArray();
			string s = "";
			for(int i=0; i < array.Length; i++)
			{
				s += string.Format("{0:x2}", array[i]);
			}
			
			return s;
		}
		
		/// <summary>
		/// Parses each pair of characters as base 16; an odd length or a non-hex character makes
		/// the conversion throw.
		/// </summary>
		public static byte[] StringToByteArray(string hex) {
			return Enumerable.Range(0, hex.Length)
				.Where(x => x % 2 == 0)
					.Select(x => System.Convert.ToByte(hex.Substring(x, 2), 16))
					.ToArray();
		}
		
		/// <summary>
		/// Also runs when Unity resets the component in the editor.
		/// </summary>
		public void Reset()
		{
			timeleft = updateInterval;
			accum = 0.0F;
			fpsFrames = 0;
			lpsFrames = 0;
			lps = 0f;
			fps = 0f;
		}

		private static readonly string[] suffixesBytes = { "Bytes", "KB", "MB", "GB", "TB", "PB" };
		private static readonly string[] suffixes = { "", "K", "M", "G", "T" };
		public static string Shorten(long size, bool bytes=false)
		{
			float bits = bytes ? 1024 : 1000;
			int i = 0;
			float value = size;
			// Divides while the rounded quotient is at least 1: 1500 gives 1.5 and "1.5K", and 600
			// already rounds to 1, giving "0.6K".
			while(Mathf.Round(value/bits) >= 1)
			{
				value /= bits;
				i++;
			}

			return string.Format("{0:n1}{1}", value, bytes ? suffixesBytes[i] : suffixes[i]);
		}


	}
}
