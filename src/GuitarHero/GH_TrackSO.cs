/*
 * Holds serializable data for a playable track: the audio clip, timing and scoring settings, and
 * five lanes of notes. Each note keeps a time, a hammeron flag and a hit flag that is not saved.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace GuitarHero
{
    [Serializable]
    public class GH_TrackSO : ScriptableObject
    {
        public AudioClip clip;

        public string trackName = "track";
        public float speed = 5f;
        public float duration = 15f;
        public float startTime = 3f;
        public float endTime = 3f;
        public int bpm = 120;
        public float timeSubdivision = 4;
        public float marginOfError = 0.125f;
        
        public GH_Lane[] lanes = new GH_Lane[]{new GH_Lane(), new GH_Lane(), new GH_Lane(), new GH_Lane(), new GH_Lane()};

        /// <summary>
        /// Copies the clip and the scalar settings only. Lanes are not copied, so the new object
        /// keeps its five empty default lanes.
        /// </summary>
        public GH_TrackSO(GH_TrackSO t) {
            this.trackName = t.trackName;
            this.clip = t.clip;
            this.speed= t.speed;
            this.duration = t.duration;
            this.startTime = t.startTime;
            this.endTime = t.endTime;
            this.bpm = t.bpm;
            this.timeSubdivision = t.timeSubdivision;
            this.marginOfError = t.marginOfError;
        }

        public GH_TrackSO() {
        }
    }

    [Serializable]
    public class GH_Lane
    {
        [SerializeField]
        public List<GH_Note> notes = new List<GH_Note>();
    }

    [Serializable]
    public class GH_Note
    {
        public float time;
        public bool hammeron;

        /// <summary>
        /// NonSerialized keeps hit out of the stored track data.
        /// </summary>
        [NonSerialized]
        public bool hit;

        public GH_Note(float f)
        {
            time = f;
            hammeron = false;
            hit = false;
        }
        public GH_Note(float f, bool b)
        {
            time = f;
            hammeron = b;
            hit = false;
        }
    }
}
