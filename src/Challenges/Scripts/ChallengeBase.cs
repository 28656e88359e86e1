/*
 * Holds two plain data types for challenges: Sound pairs a named clip with playback parameters and
 * pushes them onto an assigned AudioSource when played, and ChallengeBase carries a challenge's
 * descriptive fields, set once in the constructor.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Challenges.Scripts
{
	[Serializable]
	public class Sound
	{
			[SerializeField] private string name = string.Empty;

			[SerializeField] private AudioClip clip;

			[SerializeField] private SoundParameters parameters;
			public string Name => name;
			public AudioClip Clip => clip;
			public SoundParameters Parameters => parameters;

			/// <summary>
			/// Kept out of the Inspector and must be assigned before Play or Stop are called;
			/// FormerlySerializedAs also maps serialized data stored under the name Source onto
			/// this field.
			/// </summary>
			[UnityEngine.Serialization.FormerlySerializedAs("Source")] [HideInInspector] public AudioSource source;

			/// <summary>
			/// Volume, pitch and loop are copied on every call, so a parameter change takes effect
			/// at the next Play.
			/// </summary>
			public void Play()
			{
					source.clip = Clip;
					source.volume = Parameters.volume;
					source.pitch = Parameters.pitch;
					source.loop = Parameters.loop;

					source.Play();
			}
			
			public void Stop()
			{
					source.Stop();
			}
	}
	
	public class ChallengeBase
	{
			#region Fields

			public string ChallengeName { get; protected set; }
			public string ChallengeId { get; protected set; }
			public string ChallengeIcon { get; protected set; }
			public string SceneName { get; protected set; }
			public string ScriptName { get; protected set; }
			public bool OnlyPC { get; protected set; }
			public string Desc { get; protected set; }
			public int Hearts { get; protected set; }
			public double Pix { get; protected set; }

			#endregion

			/// <summary>
			/// The setters are protected, so code outside the class and its subclasses can only
			/// read these values.
			/// </summary>
			public ChallengeBase(string challengeName, string challengeId, string challengeIcon, string sceneName, string scriptName, bool onlyPC, string desc, int hearts, double pix)
			{
					ChallengeName = challengeName;
					ChallengeId = challengeId;
					ChallengeIcon = challengeIcon;
					SceneName = sceneName;
					ScriptName = scriptName;
					OnlyPC = onlyPC;
					Desc = desc;
					Hearts = hearts;
					Pix = pix;
			}
	}
}
