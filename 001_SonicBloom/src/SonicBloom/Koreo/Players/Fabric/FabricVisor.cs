using System;
using UnityEngine;

namespace SonicBloom.Koreo.Players.Fabric
{
	/// <summary>
	/// A VisorBase implementation for reading sample time from Fabric AudioComponent instances.
	/// </summary>
	public class FabricVisor : VisorBase
	{	
		global::Fabric.AudioComponent audioCom;
		AudioClipID clipID;
		int audioBufferLen;


		public FabricVisor()
		{
			int _numBuffers;
			// Only the DSP buffer length is kept. GetDidAudioLoop uses it as the modulus.
			UnityEngine.AudioSettings.GetDSPBufferSize(out audioBufferLen, out _numBuffers);
		}
		
		
		public void Init(global::Fabric.AudioComponent _audioCom, Koreographer targetKoreographer = null)
		{
			audioCom = _audioCom;
			koreographerCom = targetKoreographer;
			
			// If we have not specified a Koreographer reference, use the singleton instance.
			if (koreographerCom == null)
			{
				koreographerCom = Koreographer.Instance;
			}
			
			// Null is rejected because most queries below dereference audioCom without a check.
			if (audioCom == null)
			{
				NullReferenceException e = new NullReferenceException("FabricVisor does not work with a null AudioComponent.");
				throw e;
			}

			// Seeds the starting sample time, which is 0 while the component has no AudioSource.
			sourceSampleTime = (audioCom.AudioSource == null ? 0 : GetAudioSampleTime());
		}
		
	
		/// <summary>
		/// Get the name of the current audio being played by the observed AudioSource.
		/// </summary>
		protected override string GetAudioName()
		{
			// Minor optimization to prevent string reference generation every frame.  The name is
			//	only updated when a new AudioClip is played <b>OR BEFORE</b> "Update" is called.
			int clipInstanceID = audioCom.AudioClip.GetInstanceID();
			// Instance IDs are compared instead of names, so the name string is fetched only when
			// the clip changes.
			if (clipInstanceID != clipID.instanceID)
			{
				clipID.instanceID = clipInstanceID;
				clipID.name = audioCom.AudioClip.name;
			}

			return clipID.name;
		}
		
		
		/// <summary>
		/// Query for if audio is playing on the observed AudioSource.
		/// </summary>
		protected override bool GetIsAudioPlaying()
		{
			// A component scheduled for a later DSP time counts as not playing until dspTime
			// reaches it. Both the Playing and Loop states count as playing.
			return (audioCom != null
				&& audioCom.DSPTimeTriggered <= UnityEngine.AudioSettings.dspTime
				&& (audioCom.CurrentState == global::Fabric.AudioComponentState.Playing || audioCom.CurrentState == global::Fabric.AudioComponentState.Loop));
		}
		
		
		/// <summary>
		/// Query if the observed AudioSource is looping (looping is on, not that it's actively looping... source
		/// may currently be in-between loops).
		/// </summary>
		protected override bool GetIsAudioLooping()
		{
		    return audioCom.IsLooped();
		}


		protected override bool GetDidAudioLoop()
		{
			// Check if the current time modded by the buffer length == 0, which means that we have just
			// finished transferring audio to the source without new audio.

			bool ret = false;
			
			// If we're looping.
			if (GetIsAudioLooping())
			{
				// Error correct for beginning playback in the middle.
				int projectedSampleTime = GetAudioSampleTime() + (GetAudioEndSampleExtent() - sourceSampleTime);
				// A loop is reported only when the shifted time is an exact multiple of the buffer
				// length. For example, with a 1024-sample buffer, 2048 counts and 2050 does not.
				ret = (projectedSampleTime % audioBufferLen) == 0;
			}
			
			return ret;
		}
		

		/// <summary>
		/// The time of the current audio.
		/// </summary>
		protected override int GetAudioSampleTime()
		{
			// Clip length minus GetTimeSamples. For example, a 44100-sample clip at 1000 yields
			// 43100.
			return (audioCom.AudioClip == null ? 0 : audioCom.AudioClip.samples - audioCom.GetTimeSamples());
		}
		
		
		/// <summary>
		/// Start and end samples are absolutely 0 and the "length" in samples for "standard" audio types
		/// (AudioClip).
		/// </summary>
		protected override int GetAudioStartSampleExtent() { return 0; }
		/// <summary>
		/// Requires an assigned AudioClip.
		/// </summary>
		protected override int GetAudioEndSampleExtent() { return audioCom.AudioClip.samples; }

		
		/// <summary>
		/// How many samples is "discretely" processed by the DSP every DSP call.
		/// VERY SENSITIVE IN WEBGL BUILDS!!!!!
		/// </summary>
		protected override int GetDeltaTimeInSamples()
		{
			// Frequency times pitch times frame time, truncated toward zero. For example, 48000 Hz
			// at pitch 1 over 0.02 s gives 960 samples.
			return (int)((double)audioCom.AudioClip.frequency * audioCom.Pitch * GetRawFrameTime());
		}
	}
}
