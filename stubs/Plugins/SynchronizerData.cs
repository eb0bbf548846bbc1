// Replacement of the beat synchronizer plug-in, written from its callers: the synchronizer starts the song's
// clock and tells listeners; an observer marks the frames on which an on-beat or an off-beat falls.
using System;
using UnityEngine;

namespace SynchronizerData
{
    [Flags]
    public enum BeatType { None = 0, OnBeat = 1, OffBeat = 2 }

    public class BeatSynchronizer : MonoBehaviour
    {
        public float bpm = 120f;
        public float startDelay;
        public static event Action<double> OnAudioStart;

        void Start()
        {
            Invoke("StartAudio", startDelay);
        }

        void StartAudio()
        {
            OnAudioStart?.Invoke(Time.time);
        }
    }

    public class BeatObserver : MonoBehaviour
    {
        public BeatSynchronizer synchronizer;
        public BeatType beatMask;
        double songStart = -1;

        void Start()
        {
            BeatSynchronizer.OnAudioStart += AudioStart;
        }

        void OnDisable()
        {
            BeatSynchronizer.OnAudioStart -= AudioStart;
        }

        void AudioStart(double startTime)
        {
            songStart = startTime;
        }

        void Update()
        {
            beatMask = BeatType.None;
            if (songStart < 0) return;
            double beats = (Time.time - songStart) * synchronizer.bpm / 60.0, previous = beats - Time.deltaTime * synchronizer.bpm / 60.0;
            if (Math.Floor(beats) != Math.Floor(previous)) beatMask |= BeatType.OnBeat;
            if (Math.Floor(beats - 0.5) != Math.Floor(previous - 0.5)) beatMask |= BeatType.OffBeat;
        }
    }
}
