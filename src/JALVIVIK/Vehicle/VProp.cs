/*
 * Holds a bag of named values (string, int, float, double, bool, byte array, Color, Vector3) in
 * one dictionary, read and written through typed accessors. Serialize and Deserialize turn the bag
 * into and back from a binary form in which each entry is a length-prefixed UTF-8 key, a
 * BinaryTypes byte and a type-specific payload. SetCustomData updates existing entries from
 * name=value text lines, parsing each value by the type already stored under that name. Defaults
 * must therefore be set before custom data is applied.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

namespace JALVIVIK.Vehicle{
	public class VProp{
		public string id;
		/// <summary>
		/// Values are boxed; each typed getter unboxes with a direct cast, so the stored type must
		/// match exactly.
		/// </summary>
		protected Dictionary<string, object> props;

		public VProp(){
			props = new Dictionary<string, object>();
		}

		/// <summary>
		/// Copies the entries, not the values they refer to: byte arrays end up shared with the
		/// source.
		/// </summary>
		public VProp(VProp newProp){
			props = new Dictionary<string, object>();
			foreach (KeyValuePair<string, object> p in newProp.props){
				props.Add(p.Key, p.Value);
			}
		}

		~VProp(){
			props.Clear();
			props = null;
		}

		/// <summary>
		/// Returns Invalid for a missing key; otherwise classifies the value as Serialize would, so
		/// a long string reports LongString.
		/// </summary>
		public BinaryTypes GetTypeOfProp(string id){
			if (!props.ContainsKey(id))
				return BinaryTypes.Invalid;

			return GetTypeCode(props[id]);
		}

		public string GetString(string id, string defValue = ""){
			if (props.ContainsKey(id))
				return (string)props[id];
			return defValue;
		}

		/// <summary>
		/// The only getter that absorbs a failed cast: an int stored under id makes this return
		/// defValue, since a boxed int cannot be unboxed as float. The other getters throw
		/// InvalidCastException in that case.
		/// </summary>
		public float GetFloat(string id, float defValue = 0f){
			try{
				if (props.ContainsKey(id))
					return (float)props[id];
				return defValue;
			} catch{
				return defValue;
			}
		}

		public double GetDouble(string id, double defValue = 0d){
			if (props.ContainsKey(id))
				return (double)props[id];
			return defValue;
		}

		public int GetInt(string id, int defValue = 0){
			if (props.ContainsKey(id))
				return (int)props[id];
			return defValue;
		}

		public Color GetColor(string id, Color defValue = default(Color)){
			if (props.ContainsKey(id))
				return (Color)props[id];
			return defValue;
		}

		public Vector3 GetVector3(string id, Vector3 defValue = default(Vector3)){
			if (props.ContainsKey(id))
				return (Vector3)props[id];
			return defValue;
		}

		public bool GetBool(string id, bool defValue = false){
			if (props.ContainsKey(id))
				return (bool)props[id];
			return defValue;
		}

		public byte[] GetByteArray(string id, byte[] defValue = null){
			if (props.ContainsKey(id))
				return (byte[])props[id];
			return defValue;
		}

		/// <summary>
		/// Each setter adds or overwrites, and may change the type stored under an existing key.
		/// </summary>
		public void SetString(string id, string value){
			if (props.ContainsKey(id))
				props[id] = value;
			else
				props.Add(id, value);
		}

		public void SetInt(string id, int value){
			if (props.ContainsKey(id))
				props[id] = value;
			else
				props.Add(id, value);
		}

		public void SetBool(string id, bool value){
			if (props.ContainsKey(id))
				props[id] = value;
			else
				props.Add(id, value);
		}

		public void SetFloat(string id, float value){
			if (props.ContainsKey(id))
				props[id] = value;
			else
				props.Add(id, value);
		}

		public void SetDouble(string id, double value){
			if (props.ContainsKey(id))
				props[id] = value;
			else
				props.Add(id, value);
		}

		public void SetColor(string id, Color value){
			if (props.ContainsKey(id))
				props[id] = value;
			else
				props.Add(id, value);
		}

		public void SetVector3(string id, Vector3 value){
			if (props.ContainsKey(id))
				props[id] = value;
			else
				props.Add(id, value);
		}

		public void SetByteArray(string id, byte[] value){
			if (props.ContainsKey(id))
				props[id] = value;
			else
				props.Add(id, value);
		}

		/// <summary>
		/// Merges another bag into this one: existing keys take the incoming value except id, which
		/// keeps its current value; keys missing here are added, id included.
		/// </summary>
		public void SetProp(VProp newProp){
			foreach (KeyValuePair<string, object> p in newProp.props){
				if (props.ContainsKey(p.Key)){
					if (p.Key != "id")
						props[p.Key] = p.Value;
				} else{
					props.Add(p.Key, p.Value);
				}
			}
		}

		public override string ToString(){
			string result = "";
			foreach (KeyValuePair<string, object> p in props){
				result += p.Key + "=" + p.Value + "\n";
			}
			return result;
		}

		/// <summary>
		/// Same pairs on one line, each followed by a comma and space, the last one included.
		/// </summary>
		public string ToReadable(){
			string result = "";
			foreach (KeyValuePair<string, object> p in props){
				result += p.Key + "=" + p.Value + ", ";
			}
			return result;
		}

		/// <summary>
		/// Entries with null values are skipped. Keys go through WriteString, so each key must
		/// encode to fewer than 256 UTF-8 bytes. Any exception makes the method return null rather
		/// than a partial array.
		/// </summary>
		public byte[] Serialize(){
			MemoryStream ms = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(ms);
			try{
				foreach (KeyValuePair<string, object> p in props){
					if (p.Value == null)
						continue;

					WriteString(ref writer, p.Key);

					BinaryTypes type = GetTypeCode(p.Value);
					writer.Write((byte)type);
					switch (type){
						case BinaryTypes.String:
							WriteString(ref writer, (string)p.Value);
							break;
						case BinaryTypes.LongString:
							WriteLongString(ref writer, (string)p.Value);
							break;
						case BinaryTypes.Int:
							writer.Write((int)p.Value);
							break;
						case BinaryTypes.Float:
							writer.Write((float)p.Value);
							break;
						case BinaryTypes.Double:
							writer.Write((double)p.Value);
							break;
						case BinaryTypes.Bool:
							writer.Write((bool)p.Value);
							break;
						case BinaryTypes.ByteArray:
							byte[] b = (byte[])p.Value;
							writer.Write(b.Length);
							writer.Write(b);
							break;
						case BinaryTypes.Color:
							{
								Color32 col32 = (Color32)((Color)p.Value);
								// Packs as ARGB: Color32 with r 255, g 128, b 0 and a 255 becomes
								// 0xFFFF8000; Deserialize unpacks in the same order.
								uint value = (uint)((col32.a << 24) | (col32.r << 16) | (col32.g << 8) | (col32.b << 0)) & 0xffffffff;
								writer.Write(value);
								break;
							}
						case BinaryTypes.Vector3:
							Vector3 v = (Vector3)p.Value;
							writer.Write(v.x);
							writer.Write(v.y);
							writer.Write(v.z);
							break;
					}
				}

				return ms.ToArray();
			} catch (Exception){

			}
			return null;
		}

		/// <summary>
		/// The length is one byte, so this suits only strings under 256 UTF-8 bytes, which
		/// GetTypeCode ensures for String values.
		/// </summary>
		void WriteString(ref BinaryWriter writer, string str){
			byte[] strBytes = Encoding.UTF8.GetBytes(str);
			writer.Write((byte)strBytes.Length);
			writer.Write(strBytes, 0, strBytes.Length);
		}

		/// <summary>
		/// The length is a four-byte int, for strings GetTypeCode marks LongString.
		/// </summary>
		void WriteLongString(ref BinaryWriter writer, string str){
			byte[] strBytes = Encoding.UTF8.GetBytes(str);
			writer.Write(strBytes.Length);
			writer.Write(strBytes, 0, strBytes.Length);
		}

		/// <summary>
		/// Picks the wire type from the runtime type; strings are split by encoded byte count, e.g.
		/// 255 bytes is String and 300 bytes is LongString. Types outside the list give Invalid. A
		/// null argument throws, since GetType is called on it.
		/// </summary>
		public static BinaryTypes GetTypeCode(object obj){
			Type t = obj.GetType();
			if (t == typeof(string)){
				string str = (string)obj;
				if (Encoding.UTF8.GetByteCount(str) < 256)
					return BinaryTypes.String;
				return BinaryTypes.LongString;
			}

			if (t == typeof(int))
				return BinaryTypes.Int;

			if (t == typeof(float))
				return BinaryTypes.Float;

			if (t == typeof(double))
				return BinaryTypes.Double;

			if (t == typeof(bool))
				return BinaryTypes.Bool;

			if (t == typeof(byte[]))
				return BinaryTypes.ByteArray;

			if (t == typeof(Color))
				return BinaryTypes.Color;

			if (t == typeof(Vector3))
				return BinaryTypes.Vector3;

			return BinaryTypes.Invalid;
		}

		/// <summary>
		/// Reads entries until the stream ends, in the layout Serialize writes, adding each to the
		/// existing props. Returns false when a fixed-size read runs past the end or a key is
		/// already present, since Add throws; entries read before the failure stay in place.
		/// </summary>
		public bool Deserialize(byte[] data){
			if (data == null)
				return false;

			bool success = true;

			try{
				MemoryStream ms = new MemoryStream(data);
				BinaryReader reader = new BinaryReader(ms);

				while (ms.Position < ms.Length){
					int len = reader.ReadByte();

					byte[] propBytes = reader.ReadBytes(len);
					string propString = Encoding.UTF8.GetString(propBytes);

					BinaryTypes propType = (BinaryTypes)reader.ReadByte();
					// A String entry matches none of the branches below, so it is added only once.
					if (propType == BinaryTypes.String){
						len = reader.ReadByte();
						propBytes = reader.ReadBytes(len);
						string value = Encoding.UTF8.GetString(propBytes);
						props.Add(propString, value);
					}

					if (propType == BinaryTypes.LongString){
						len = reader.ReadInt32();
						propBytes = reader.ReadBytes(len);
						string value = Encoding.UTF8.GetString(propBytes);
						props.Add(propString, value);
					} else if (propType == BinaryTypes.Int){
						int value = reader.ReadInt32();
						props.Add(propString, value);
					} else if (propType == BinaryTypes.Float){
						float value = reader.ReadSingle();
						props.Add(propString, value);
					} else if (propType == BinaryTypes.Double){
						double value = reader.ReadDouble();
						props.Add(propString, value);
					} else if (propType == BinaryTypes.Bool){
						bool value = reader.ReadBoolean();
						props.Add(propString, value);
					} else if (propType == BinaryTypes.ByteArray){
						len = reader.ReadInt32();
						byte[] value = reader.ReadBytes(len);
						props.Add(propString, value);
					} else if (propType == BinaryTypes.Color){
						uint colval = reader.ReadUInt32();
						Color value = (Color)new Color32((byte)((colval >> 16) & 0xff), (byte)((colval >> 8) & 0xff), (byte)((colval >> 0) & 0xff), (byte)((colval >> 24) & 0xff));
						props.Add(propString, value);
					} else if (propType == BinaryTypes.Vector3){
						float x = reader.ReadSingle();
						float y = reader.ReadSingle();
						float z = reader.ReadSingle();
						Vector3 value = new Vector3(x, y, z);
						props.Add(propString, value);
					}
				}
			} catch (Exception){
				success = false;
			}
			return success;
		}

		/// <summary>
		/// Each line is name=value, and only names already present are updated. Unknown names,
		/// lines without '=' and unsupported types set the result to false but do not stop later
		/// lines. A value that fails to parse throws out of the method.
		/// </summary>
		public bool SetCustomData(string customData){
			bool success = true;
			string[] lines = customData.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
			foreach (string l in lines){
				if (l.Length == 0 || l.StartsWith("//") || l.StartsWith(";"))
					continue;

				// Text after a second '=' is dropped: 'a=b=c' sets a to 'b'.
				string[] props = l.Split(new char[] { '=' });
				if (props.Length == 0)
					continue;

				if (props.Length > 1){
					string propName = props[0].Trim();
					string value = props[1].Trim();
					if (this.props.ContainsKey(propName)){
						string type = this.props[propName].GetType().ToString();
						switch (type){
							case "System.String":
								SetString(propName, value);
								break;
							case "System.Int32":
								{
									int i;
									// Ints accept 0x hex, 0b binary, or a decimal parsed as float
									// and truncated, so '0x1F' gives 31, '0b101' gives 5 and '2.9'
									// gives 2.
									if (value.StartsWith("0x"))
										i = Convert.ToInt32(value.Split('x')[1], 16);
									else if (value.StartsWith("0b"))
										i = Convert.ToInt32(value.Split('b')[1], 2);
									else
										i = (int)float.Parse(value, CultureInfo.InvariantCulture);
									SetInt(propName, i);
								}
								break;
							case "System.Single":
								SetFloat(propName, (float)float.Parse(value, CultureInfo.InvariantCulture));
								break;
							case "System.Boolean":
								// Convert.ToBoolean accepts True or False ignoring case and throws
								// on other text.
								SetBool(propName, Convert.ToBoolean(value));
								break;
							case "UnityEngine.Color":
								Color col = GetColorFromString(value);
								SetColor(propName, col);
								break;
							// Vector3 entries are accepted but left unchanged.
							case "UnityEngine.Vector3":
								break;
							default:
								success = false;
								break;
						}
					} else{
						success = false;
					}
				} else{
					success = false;
				}
			}

			return success;
		}

		/// <summary>
		/// Accepts 0x followed by AARRGGBB or RRGGBB hex digits, the latter with full alpha;
		/// anything else yields white. '0x80FF0000' gives a 128, r 255, g 0, b 0. Values above
		/// 0x7FFFFFFF parse to a negative int, but the masks still extract the right bytes.
		/// </summary>
		public static Color GetColorFromString(string color){
			if (color.StartsWith("0x")){
				string hex = color.Split('x')[1];
				if (hex.Length == 8){
					int i = Convert.ToInt32(hex, 16);
					byte a = (byte)((i >> 24) & 0xff);
					byte r = (byte)((i >> 16) & 0xff);
					byte g = (byte)((i >> 8) & 0xff);
					byte b = (byte)((i >> 0) & 0xff);
					return new Color32(r, g, b, a);
				} else if (hex.Length == 6){
					int i = Convert.ToInt32(hex, 16);
					byte r = (byte)((i >> 16) & 0xff);
					byte g = (byte)((i >> 8) & 0xff);
					byte b = (byte)((i >> 0) & 0xff);
					return new Color32(r, g, b, 255);
				}
			}

			return Color.white;
		}
	}
}
