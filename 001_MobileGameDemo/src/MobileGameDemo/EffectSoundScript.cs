/*
 * Plays each clip in SoundClip once, when the component's lifetime reaches the matching PlayTime
 * entry, using one AudioSource per clip added to this GameObject. CreateAudioSource rebuilds the
 * sources and played flags whenever the clip count changes. Update advances the lifetime with the
 * wrapped unscaled clock, and EditorUpdate does the same with a step the caller supplies. Reset
 * rewinds the lifetime, stops every source and rearms all clips.
 */
using System;
using UnityEngine;

namespace MobileGameDemo
{
    public class EffectSoundScript : MonoBehaviour 
    {
        public AudioClip[] SoundClip;
        /// <summary>
        /// Indexed in step with SoundClip; it must be at least as long, because the loops read
        /// PlayTime[i] for every clip.
        /// </summary>
        public float[] PlayTime;

        /// <summary>
        /// Starts empty and is resized to the clip count by CreateAudioSource.
        /// </summary>
        bool[] IsPlay = new bool[0];

        private AudioSource[] SoundSource = new AudioSource[0];

        private float mLifeTime;

        void Start()
        {
            mLifeTime = 0f;
            CreateAudioSource();
        }

        void Update()
        {
            mLifeTime += MobileGameDemo.Time.unscaledDeltaTime;

            int count = SoundClip.Length;
            for (int i = 0; i < count; i++)
            {
                if (IsPlay[i] == false && PlayTime[i] <= mLifeTime)
                {
                    SoundSource[i].Play();
                    IsPlay[i] = true;
                }
            }
        }

        /// <summary>
        /// 方便外部调用的更新
        /// </summary>
        /// <param name="deltaTime"></param>
        public void EditorUpdate(float deltaTime)
        {
            mLifeTime += deltaTime;

            int count = SoundClip.Length;
            for (int i = 0; i < count; i++)
            {
                if (IsPlay[i] == false && PlayTime[i] <= mLifeTime)
                {
                    SoundSource[i].Play();
                    IsPlay[i] = true;
                }
            }
        }

        public void Reset()
        {
            CreateAudioSource();

            mLifeTime = 0;

            int count = SoundClip.Length;
            for (int i = 0; i < count; i++)
            {
                IsPlay[i] = false;
                SoundSource[i].Stop();
            }
        }

        public void CreateAudioSource()
        {
            int count = SoundClip.Length;
            // A rebuild happens only when the count changes; swapping a clip while keeping the
            // count leaves the old sources with their old clips.
            if (SoundSource.Length != count)
            {
                for (int i = 0; i < SoundSource.Length; i++)
                {
                    DestroyImmediate(SoundSource[i]);
                }
                Array.Resize(ref IsPlay, count);
                Array.Resize(ref SoundSource, count);

                for (int i = 0; i < count; i++)
                {
                    var source = gameObject.AddComponent<AudioSource>();
                    source.clip = SoundClip[i];
                    source.rolloffMode = AudioRolloffMode.Linear;

                    SoundSource[i] = source;
                    IsPlay[i] = false;
                }
            }
        }
    }
}
