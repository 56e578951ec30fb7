/*
 * Replaces UnityEngine.Time for code in this namespace, so code here that reads Time gets these
 * properties. Each getter returns Unity's value unless that property's flag is set in
 * ControlTimeType, in which case it asks GetTimeHandle instead. Setters always write through to
 * Unity.
 */
using UnityEngine;

namespace MobileGameDemo
{
	public static class Time
	{
		/// <summary>
		/// Each member is a distinct bit, so several can be combined in ControlTimeType; e.g.
		/// deltaTime | unscaledDeltaTime is 2 + 4096 = 4098.
		/// </summary>
		public enum Type : int
		{
			captureFramerate = 1 << 0,
			deltaTime = 1 << 1,
			fixedDeltaTime = 1 << 2,
			fixedTime = 1 << 3,
			frameCount = 1 << 4,
			maximumDeltaTime = 1 << 5,
			realtimeSinceStartup = 1 << 6,
			renderedFrameCount = 1 << 7,
			smoothDeltaTime = 1 << 8,
			time = 1 << 9,
			timeScale = 1 << 10,
			timeSinceLevelLoad = 1 <<11,
			unscaledDeltaTime = 1 << 12,
			unscaledTime = 1 << 13,
		}

		/// <summary>
		/// Bitmask of Type flags to override; it defaults to zero, which leaves every clock on
		/// Unity.
		/// </summary>
		public static uint ControlTimeType;

		public delegate float GetTime( Type type );

		/// <summary>
		/// Must be assigned before any flag is turned on, because a controlled getter calls it
		/// without a null check.
		/// </summary>
		public static GetTime GetTimeHandle;

		public static bool ControlTime( Type type )
		{
			// True when any bit of type is set; e.g. mask 4098 with Type.deltaTime (2) gives 2, so
			// true.
			return (ControlTimeType & (uint)type) != 0;
		}

		static public int captureFramerate
		{
			get
			{
				if (!ControlTime(Type.captureFramerate))
				{
					return UnityEngine.Time.captureFramerate;
				}

				// Integer clocks truncate the float the handler returns; e.g. 59.9 becomes 59.
				return (int)GetTimeHandle(Type.captureFramerate);
			}
			set
			{
				// Writes go to Unity even when reads are overridden, so the getter may not return
				// the value just set.
				UnityEngine.Time.captureFramerate = value;
			}
		}

		static public float deltaTime
		{
			get
			{
				if (!ControlTime(Type.deltaTime))
				{
					return UnityEngine.Time.deltaTime;
				}

				return GetTimeHandle(Type.deltaTime);
			}
		}

		static public float fixedDeltaTime
		{
			get
			{
				if (!ControlTime(Type.fixedDeltaTime))
				{
					return UnityEngine.Time.fixedDeltaTime;
				}

				return GetTimeHandle(Type.fixedDeltaTime);
			}

			set
			{
				UnityEngine.Time.fixedDeltaTime = value;
			}
		}

		static public float fixedTime
		{
			get
			{
				if (!ControlTime(Type.fixedTime))
				{
					return UnityEngine.Time.fixedTime;
				}

				return GetTimeHandle(Type.fixedTime);
			}
		}

		static public int frameCount
		{
			get
			{
				if (!ControlTime(Type.frameCount))
				{
					return UnityEngine.Time.frameCount;
				}

				return (int)GetTimeHandle(Type.frameCount);
			}
		}

		static public float maximumDeltaTime
		{
			get
			{
				if (!ControlTime(Type.maximumDeltaTime))
				{
					return UnityEngine.Time.maximumDeltaTime;
				}

				return GetTimeHandle(Type.maximumDeltaTime);
			}
			set
			{
				UnityEngine.Time.maximumDeltaTime = value;
			}
		}

		static public float realtimeSinceStartup
		{
			get
			{
				if (!ControlTime(Type.realtimeSinceStartup))
				{
					return UnityEngine.Time.realtimeSinceStartup;
				}

				return GetTimeHandle(Type.realtimeSinceStartup);
			}
		}

		static public int renderedFrameCount
		{
			get
			{
				if (!ControlTime(Type.renderedFrameCount))
				{
					return UnityEngine.Time.renderedFrameCount;
				}

				return (int)GetTimeHandle(Type.renderedFrameCount);
			}
		}

		static public float smoothDeltaTime
		{
			get
			{
				if (!ControlTime(Type.smoothDeltaTime))
				{
					return UnityEngine.Time.smoothDeltaTime;
				}

				return GetTimeHandle(Type.smoothDeltaTime);
			}
		}

		static public float time
		{
			get
			{
				if (!ControlTime(Type.time))
				{
					return UnityEngine.Time.time;
				}

				return GetTimeHandle(Type.time);
			}
		}

		static public float timeScale
		{
			get
			{
				if (!ControlTime(Type.timeScale))
				{
					return UnityEngine.Time.timeScale;
				}

				return GetTimeHandle(Type.timeScale);
			}
			set
			{
				UnityEngine.Time.timeScale = value;
			}
		}

		static public float timeSinceLevelLoad
		{
			get
			{
				if (!ControlTime(Type.timeSinceLevelLoad))
				{
					return UnityEngine.Time.timeSinceLevelLoad;
				}

				return GetTimeHandle(Type.timeSinceLevelLoad);
			}
		}

		static public float unscaledDeltaTime
		{
			get
			{
				// ActiveOtherComponet, DelayPlaySound, EffectSoundScript and the other timers here
				// read this property, so overriding it changes their delays.
				if (!ControlTime(Type.unscaledDeltaTime))
				{
					return UnityEngine.Time.unscaledDeltaTime;
				}

				return GetTimeHandle(Type.unscaledDeltaTime);
			}
		}

		static public float unscaledTime
		{
			get
			{
				if (!ControlTime(Type.unscaledTime))
				{
					return UnityEngine.Time.unscaledTime;
				}

				return GetTimeHandle(Type.unscaledTime);
			}
		}
	}
}
