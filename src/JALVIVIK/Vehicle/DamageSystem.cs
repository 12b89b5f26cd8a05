/*
 * Deforms the render meshes of a vehicle's VComp parts on impact, keeping a working and an
 * original copy of each mesh's vertices so a part can later be restored. OnCollisionEnter captures
 * the hit and the mesh transforms on the main thread, then starts a worker thread that moves
 * vertices near the hit under threadLock and reports damage to each affected VComp. Update takes
 * the same lock and copies the edited vertices back into the meshes once updateMeshes is set. Only
 * one worker runs at a time. ApplyDamage performs the same deformation synchronously for a single
 * part.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace JALVIVIK.Vehicle{
	public class DamageSystem : MonoBehaviour{
		/// <summary>
		/// Per MeshFilter record: vertices is the deformed working copy, originalVertices the copy
		/// Repair restores from.
		/// </summary>
		private sealed class DamageMesh{
			public VComp vcomp;
			public MeshFilter meshFilter;
			public Vector3[] vertices;
			public Vector3[] originalVertices;
		}

		public float maxMoveDelta = 0.5f;
		public float maxCollisionStrength = 30f;
		public float yForceDamp = 0.3f;
		public float demolutionRange = 0.3f;
		public float impactDirManipulator = 0.75f;

		private List<DamageMesh> meshes = new List<DamageMesh>();
		/// <summary>
		/// Mesh transforms captured on the main thread before the worker starts, because the worker
		/// cannot read Unity transforms itself.
		/// </summary>
		private List<Vector3> positions = new List<Vector3>();
		private List<Quaternion> rotations = new List<Quaternion>();

		private float sqrDemRange;
		private bool threadRunning;
		private Thread thread;
		private Vector3 hitPoint;
		private float force;
		private Vector3 pos;
		private Quaternion rot;
		private object threadLock = new object();
		private bool updateMeshes;
		private CarLogic car;

		/// <summary>
		/// Built lazily on the first hit or ApplyDamage call, from the VComp children present at
		/// that moment.
		/// </summary>
		private void Init(){
			meshes.Clear();
			VComp[] vcomps = GetComponentsInChildren<VComp>();
			foreach (VComp c in vcomps){
				Add(c);
			}

			sqrDemRange = demolutionRange * demolutionRange;
			car = gameObject.GetComponent<CarLogic>();
		}

		/// <summary>
		/// Waits for a running worker to finish so it does not keep editing vertices after the
		/// component is disabled.
		/// </summary>
		private void OnDisable(){
			if (threadRunning){
				threadRunning = false;
				thread.Join();
			}
		}

		private void OnCollisionEnter(Collision hit){
			if (car != null){
				if (car.Driver != null){
					if (car.Driver.AI != AIMode.Player && car.Driver.AI != AIMode.Race){
						return;
					}
				}
			}

			if (hit.contacts.Length > 0){
				if (hit.contacts[0].otherCollider.tag == "nodamage"){
					return;
				}
			}

			if (meshes.Count == 0)
				Init();

			Vector3 relVelocity = hit.relativeVelocity;
			relVelocity *= yForceDamp;
			Vector3 impactDir = transform.position - hit.contacts[0].point;
			// Strength is the damped relative speed times the cosine between the contact normal
			// and the direction from contact to car centre; e.g. speed 20 scaled by 0.3 is 6,
			// head-on gives 6, and 6 / 30 gives force 0.2. Glancing or reversed normals give zero
			// or negative values, which Clamp01 turns into 0.
			float impactStrength = relVelocity.magnitude * Vector3.Dot(hit.contacts[0].normal, impactDir.normalized);

			// A hit arriving while the worker is still running is dropped, not queued.
			if (!threadRunning){
				hitPoint = hit.contacts[0].point;
				force = Mathf.Clamp01(impactStrength / maxCollisionStrength);
				pos = transform.position;
				rot = Quaternion.Inverse(transform.rotation);
				rotations.Clear();
				positions.Clear();
				for (int i = 0; i < meshes.Count; i++){
					if (meshes[i].meshFilter != null){
						positions.Add(meshes[i].meshFilter.transform.position);
						rotations.Add(meshes[i].meshFilter.transform.rotation);
					}
				}

				thread = new Thread(OnMeshForceThread);
				threadRunning = true;
				thread.Start();
			}
		}

		/// <summary>
		/// Deforms only the meshes whose VComp has the given serial. _hitPoint is in the car's
		/// rotated local frame, the inverse of the point the worker passes to AddDamage, so a
		/// reported point maps back to the same world position.
		/// </summary>
		public void ApplyDamage(int serial, Vector3 _hitPoint, float _force){
			if (meshes.Count == 0)
				Init();

			hitPoint = transform.position + (transform.rotation * _hitPoint);
			force = _force;
			pos = transform.position;
			rot = Quaternion.Inverse(transform.rotation);

			for (int m = 0; m < meshes.Count; m++){
				if (meshes[m].vcomp.serial == serial && meshes[m].vertices != null && meshes[m].vertices.Length > 0){
					Vector3[] vertices = meshes[m].vertices;
					Vector3 wmp = meshes[m].meshFilter.transform.position;
					Quaternion move = meshes[m].meshFilter.transform.rotation;
					for (int v = vertices.Length - 1; v >= 0; v--){
						Vector3 wv = wmp + (move * vertices[v]);
						Vector3 hitVec = wv - hitPoint;
						// Same displacement rule as the worker pass.
						if (hitVec.sqrMagnitude < sqrDemRange){
							Vector3 posDir = pos - wv;
							posDir.y = 0;
							float fact = Mathf.Clamp01(hitVec.sqrMagnitude / sqrDemRange);
							float forceLength = force * (1f - fact) * maxMoveDelta;
							Vector3 forceVec = Vector3.Slerp(hitVec, posDir, impactDirManipulator).normalized * forceLength;
							vertices[v] += rot * forceVec;
						}
					}
				}
			}

			// Unlike Update, this uploads every tracked mesh, not only the damaged ones.
			if (Application.isPlaying){
				for (int m = 0; m < meshes.Count; m++){
					meshes[m].meshFilter.mesh.vertices = meshes[m].vertices;
					meshes[m].meshFilter.mesh.RecalculateBounds();
				}
			}
		}

		/// <summary>
		/// Iterates backwards so RemoveAt does not skip the next entry; every mesh with this serial
		/// is removed.
		/// </summary>
		public void Remove(VComp vcomp){
			for (int m = meshes.Count - 1; m >= 0; m--){
				if (meshes[m].vcomp.serial == vcomp.serial){
					meshes.RemoveAt(m);
				}
			}
		}

		/// <summary>
		/// Only parts with visualDamage contribute, each adding every MeshFilter under its child
		/// named 3D. Reading MeshFilter.mesh gives each filter its own mesh instance, so
		/// deformation does not touch a shared asset.
		/// </summary>
		public void Add(VComp vcomp){
			if (!Application.isPlaying)
				return;

			if (vcomp.visualDamage){
				GameObject threeDee = VFactory.FindChild(vcomp.transform, "3D").gameObject;
				if (threeDee != null){
					MeshFilter[] filters = threeDee.GetComponentsInChildren<MeshFilter>();
					if (filters != null){
						foreach (MeshFilter f in filters){
							DamageMesh mesh = new DamageMesh();
							mesh.vcomp = vcomp;
							mesh.meshFilter = f;
							mesh.vertices = (Vector3[])f.mesh.vertices.Clone();
							mesh.originalVertices = (Vector3[])f.mesh.vertices.Clone();
							meshes.Add(mesh);
						}
					}
				}
			}
		}

		public void Repair(VComp vcomp){
			if (!Application.isPlaying)
				return;


			for (int m = 0; m < meshes.Count; m++){
				if (meshes[m].vcomp.serial == vcomp.serial){
					// Clones the originals so later damage cannot alter them and a second Repair
					// still restores the undamaged shape.
					meshes[m].vertices = (Vector3[])meshes[m].originalVertices.Clone();
					meshes[m].meshFilter.mesh.vertices = meshes[m].vertices;
					meshes[m].meshFilter.mesh.RecalculateBounds();
				}
			}
		}

		private void Update(){
			// Takes the lock the worker holds for its whole pass, so the upload never sees a
			// half-edited vertex array; the frame waits while a pass runs.
			lock (threadLock){
				if (updateMeshes){
					for (int m = 0; m < meshes.Count; m++){
						meshes[m].meshFilter.mesh.vertices = meshes[m].vertices;
						meshes[m].meshFilter.mesh.RecalculateBounds();
					}
					updateMeshes = false;
				}
			}
		}

		private void OnMeshForceThread(){
			lock (threadLock){
				// Collects each damaged VComp once, even when several of its meshes were hit.
				List<VComp> changedComponents = new List<VComp>();
				threadRunning = true;
				for (int m = 0; m < meshes.Count; m++){
					bool hadImpact = false;
					Vector3[] vertices = meshes[m].vertices;
					for (int v = 0; v < vertices.Length; v++){
						Vector3 wv = positions[m] + (rotations[m] * vertices[v]);
						Vector3 hitVec = wv - hitPoint;
						if (hitVec.sqrMagnitude < sqrDemRange){
							hadImpact = true;
							Vector3 posDir = pos - wv;
							posDir.y = 0;
							// Falloff uses the squared-distance ratio: with range 0.3 (0.09
							// squared) a vertex 0.15 away gives fact 0.25, so with force 0.2 it
							// moves 0.2 × 0.75 × 0.5 = 0.075.
							float fact = Mathf.Clamp01(hitVec.sqrMagnitude / sqrDemRange);
							float forceLength = force * (1f - fact) * maxMoveDelta;
							// The push blends from away-from-hit towards the car centre in the
							// horizontal plane by impactDirManipulator, then is turned into the
							// car's frame by the inverse rotation before being added to local
							// vertex data.
							Vector3 forceVec = Vector3.Slerp(hitVec, posDir, impactDirManipulator).normalized * forceLength;
							vertices[v] += rot * forceVec;
						}
					}

					if (hadImpact && changedComponents.IndexOf(meshes[m].vcomp) == -1){
						changedComponents.Add(meshes[m].vcomp);
					}
				}

				if (changedComponents.Count > 0){
					updateMeshes = true;
				}
				threadRunning = false;
				foreach (VComp c in changedComponents){
					// Hit point relative to the car, rotated into the car's frame; AddDamage runs
					// on the worker thread while the lock is still held.
					Vector3 pp = rot * new Vector3(hitPoint.x - pos.x, hitPoint.y - pos.y, hitPoint.z - pos.z);
					c.AddDamage(pp, force);
				}
			}
		}

		/// <summary>
		/// Releases the cached mesh records and captured transforms.
		/// </summary>
		private void OnDestroy(){
			meshes.Clear();
			positions.Clear();
			rotations.Clear();
		}
	}
}
