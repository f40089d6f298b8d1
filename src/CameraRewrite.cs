/*
 * Drives the camera each LateUpdate. A swappable camera mode moves it first, then the
 * centre-of-view ray is cached for ShootRay. Speed-line particles follow the current character's
 * sprint state, and the mode's smoothing time is stretched when a sprint starts and eased back
 * while it lasts. A static instance is found lazily or set in Awake, the face offset is looked up
 * by character ID from a table, and Shake adds a fading random jitter to the local position by
 * coroutine.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

	public class CameraRewrite:MonoBehaviour
	{
		private static CameraRewrite _instance;

		/// <summary>
		/// Falls back to a scene search when nothing is set, so it returns null if no CameraRewrite
		/// exists.
		/// </summary>
		public static CameraRewrite instance
		{
			get
			{
				if(_instance == null)
				{
					_instance = FindObjectOfType<CameraRewrite>();
				}
				return _instance;
			}
			set
			{
				_instance = value;
			}
		}
		
		[SerializeField]
		private BaseCameraMode _mode;
		
		public BaseCameraMode GetCameraMode
		{
			get
			{
				return _mode;
			}
		}
		
		private Camera _cam;
		
		/// <summary>
		/// Cached lazily from the Camera on this GameObject unless assigned through the setter.
		/// </summary>
		public Camera GetCamera
		{
			get
			{
				if(_cam == null)
				{
					_cam = GetComponent<Camera>();
				}
				return _cam;
			}
			set
			{
				_cam = value;
			}
		}
		
		public Transform target;

		/// <summary>
		/// Recomputed on every read from the current character's ID via the face offset table.
		/// </summary>
		public Vector3 targetOffset 
		{
			get
			{
				return faceOffsetsByID.getOffsetByID(GMRewrite.GetCurrentCharacterID());
			}
		}


		public float distanceUp;

		public float distanceAway;

		public AnimationCurve tiltModeValueCurve;

		public ParticleSystem dashParts;

		public LayerMask collidesWith;

		/// <summary>
		/// Offsets keyed by character IDs 0 to 7; IDs 1 and 2 sit lower and closer than the rest.
		/// </summary>
		public FaceOffsetsByID faceOffsetsByID = new FaceOffsetsByID(new FaceOffsetsByID.FaceOffsetID[] {
				new FaceOffsetsByID.FaceOffsetID(0, 					new Vector3 (0f, 4f, 3f)),
				new FaceOffsetsByID.FaceOffsetID(1, 					new Vector3 (0f, 2f, 2f)),
				new FaceOffsetsByID.FaceOffsetID(2, 					new Vector3 (0f, 2.5f, 2f)),
				new FaceOffsetsByID.FaceOffsetID(3, 					new Vector3 (0f, 4f, 3f)),
				new FaceOffsetsByID.FaceOffsetID(4, 					new Vector3 (0f, 4f, 3f)),
				new FaceOffsetsByID.FaceOffsetID(5, 					new Vector3 (0f, 4f, 3f)),
				new FaceOffsetsByID.FaceOffsetID(6, 					new Vector3 (0f, 4f, 3f)),
				new FaceOffsetsByID.FaceOffsetID(7, 					new Vector3 (0f, 4f, 3f)),
		});
		public float dashRate = 0.0625f;
		
		public float cameraMinDistance = 1f;
		
		public float cameraMaxDistance = 10f;
		
		public float cameraSpeed = 1f;

		[Serializable]
		public class FaceOffsetsByID
		{
			[Serializable]
			public struct FaceOffsetID
			{
				public int id;
				public Vector3 faceOffset;
				
				public FaceOffsetID(int id, Vector3 offset)
				{
					this.id = id;
					this.faceOffset = offset;
				}
			}
			
			public List<FaceOffsetID> list;

			public FaceOffsetsByID()
			{
				list = new List<FaceOffsetID>();
			}

			public FaceOffsetsByID(params FaceOffsetID[] fids)
			{
				list = new List<FaceOffsetID>();
				list.AddRange(fids);
			}

			public Vector3 getOffsetByID(int id)
			{
				// List.Find returns a default FaceOffsetID when no entry matches, so an unknown ID
				// gives Vector3.zero rather than an error.
				return list.Find(x => x.id == id).faceOffset;
			}
		}

		private static float defaultTimeToSmooth = 0.13f;


		public float collisionRadius = 1f;

		// Use this for initialization
		void Awake()
		{
			// The getter may already have found this object by scene search; the slot is only
			// claimed when it is still empty.
			if(instance == null) {
				instance = this;
			}

			// Any serialized mode is replaced here, so SetMovementMode is the way to use another
			// mode after Awake.
			_mode = new FollowCameraMode();
		}

		void Start()
		{
			
		}

		void LateUpdate()
		{

			try
			{
				// A NullReferenceException from Follow is swallowed so the ray, particles and
				// smoothing below still update this frame.
				_mode.Follow (this);
			}
			catch(NullReferenceException)
			{
				
			}
			// Vector3.one/2 is viewport centre (0.5, 0.5); the result goes to a static field read
			// by ShootRay.
			ray = GetComponent<Camera>().ViewportPointToRay(Vector3.one/2f);
			
			
			//speed lines
			if(dashParts)
			{
				// Particles are switched only when the sprint state and their active state
				// disagree, not every frame.
				if(dashParts.gameObject.activeSelf && !GMRewrite.currentCharacter.sprinting)
				{
					dashParts.gameObject.SetActive(false);
				}
				else if(!dashParts.gameObject.activeSelf && GMRewrite.currentCharacter.sprinting)
				{
					dashParts.gameObject.SetActive(true);
				}
			}
			
			if(_mode!=null)
			{
				// Sprint start adds twice the base (0.13 + 0.26 = 0.39); while sprinting it falls
				// by dashRate per second (0.3275 after one second) and stays between base and 1;
				// otherwise it snaps back to base.
				if(!wasSprinting && GMRewrite.currentCharacter.sprinting) {
					_mode.timeToSmooth+=_mode.baseTimeToSmooth*2f;
				} else if(wasSprinting && GMRewrite.currentCharacter.sprinting) {
					_mode.timeToSmooth-=Time.deltaTime*dashRate;
					_mode.timeToSmooth=Mathf.Clamp(_mode.timeToSmooth, _mode.baseTimeToSmooth, 1f);
				}  else {
					_mode.timeToSmooth=_mode.baseTimeToSmooth;
				}
			}
			
			// Stored after the checks so the next frame can tell a sprint start from a continuing
			// sprint.
			wasSprinting=GMRewrite.currentCharacter.sprinting;
		}
		
		public void SetTarget(Transform target)
		{
			this.target = target;
		}
		
		public void SetMovementMode(BaseCameraMode mode)
		{
			_mode = mode;
		}
		
		/// <summary>
		/// Static, so ShootRay returns the ray from the most recent LateUpdate of any instance.
		/// </summary>
		private static Ray ray;
		
		public static Ray ShootRay()
		{
			return ray;
		}
		
		bool wasSprinting;

		public void Shake(float duration, float magnitude) {
			StartCoroutine (shake(duration, magnitude));
		}
		
		System.Collections.IEnumerator shake(float duration, float magnitude)
		{
			float elapsed = 0.0f;
			
			// The shake returns to this captured position when it ends.
			Vector3 original = transform.localPosition;
			
			while (elapsed < duration)
			{
				elapsed += Time.deltaTime;
				float percent = elapsed / duration;
				
				// We want to reduce the shake from full power to 0 starting half way through
				float damper = 1.0f - Mathf.Clamp(4.0f * percent - 3.0f, 0.0f, 1.0f);
				
				// map noise to [-1, 1]
				float x = UnityEngine.Random.value * 2.0f - 1.0f;
				float y = UnityEngine.Random.value * 2.0f - 1.0f;
				
				// damper stays 1 until 75% of the duration, then drops linearly: 0.5 at 87.5%, 0
				// at 100%.
				x *= magnitude * damper;
				y *= magnitude * damper;
				
				Vector3 additional = new Vector3 (x, y, 0f);
				
				// Rotating the offset by localRotation keeps the jitter in the camera's own x/y
				// plane.
				transform.localPosition = original + transform.localRotation * additional;
				
				yield return null;
			}
			
			// restore original position
			transform.localPosition = original;
		}
	}
