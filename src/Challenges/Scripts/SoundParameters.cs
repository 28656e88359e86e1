/*
 * Holds serializable playback settings for one sound; Range bounds the inspector sliders, and
 * FormerlySerializedAs keeps values saved under the capitalized field names.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace Challenges.Scripts
{
    #region Helper Classes

    [Serializable]
    public struct SoundParameters
    {
        [FormerlySerializedAs("Volume"), Range(0.0f, 1.0f)]
        public float volume;

        [FormerlySerializedAs("Pitch"), Range(-3.0f, 3.0f)]
        public float pitch;

        [FormerlySerializedAs("Loop")] public bool loop;
    }

    #endregion
}
