/*
 * Tracks the SoundPlayer instances started through it, all attached under one Transform, so sounds
 * can later be found, stopped, detached or reset by their SoundData. Play gets a player from the
 * SoundData's player data and a provider, hooks OnSoundPlayerStopped so the player leaves the list
 * when it completes, then attaches, starts and records it.
 */
using System.Collections.Generic;
using Rendavio;
using UnityEngine;

namespace WelroLor
{
	public class AudioComponent
	{
		/// <summary>
		/// Only the starting capacity; the list grows past it.
		/// </summary>
		private const int SOUND_PLAYER_COUNT_DEFAULT = 3;

		private List<SoundPlayer> m_soundPlayers;

		private Transform m_soundPlayersAttach;

		public AudioComponent( Transform soundPlayersAttach )
		{
			m_soundPlayers = new List<SoundPlayer>( SOUND_PLAYER_COUNT_DEFAULT );
			m_soundPlayersAttach = soundPlayersAttach;
		}

		public SoundPlayer Play( SoundData soundData )
		{
			// The WelroLorEntitiesManager singleton is the default player provider.
			return Play(soundData, SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance);
		}

		public SoundPlayer Play( SoundData soundData, ISoundPlayerProvider soundPlayerProvider )
		{
			SoundPlayer soundPlayer = FindSoundPlayer( soundData );
			soundPlayer = soundData.m_SoundPlayerData.GetInstance(soundData, soundPlayerProvider);
			soundPlayer.SetCompletionCallback( OnSoundPlayerStopped );
			soundPlayer.Attach( m_soundPlayersAttach );
			soundPlayer.Play();
			// Each call adds an entry even if one for the same SoundData exists, and
			// FindSoundPlayer then returns the oldest.
			m_soundPlayers.Add( soundPlayer );

			return soundPlayer;
		}

		public void Stop( SoundData soundData )
		{
			SoundPlayer soundPlayer = FindSoundPlayer( soundData );
			if ( soundPlayer == null ) return;
			// The list is left unchanged here; entries leave only through OnSoundPlayerStopped or
			// Detach.
			soundPlayer.Stop();
		}

	    public void StopSoft(SoundData soundData)
	    {
	        SoundPlayer soundPlayer = FindSoundPlayer(soundData);
	        if (soundPlayer == null) return;
	        soundPlayer.StopSoft();
	    }

		public void Detach( SoundData soundData )
		{
			SoundPlayer soundPlayer = FindSoundPlayer( soundData );
			if ( soundPlayer == null ) return;
			soundPlayer.Detach( m_soundPlayersAttach );
			// Removed from tracking without being stopped.
			m_soundPlayers.Remove( soundPlayer );
		}

		public void Reset()
		{
			int soundPlayerCount = m_soundPlayers.Count;
			// Walking backwards keeps the remaining indices valid if a stop triggers
			// OnSoundPlayerStopped and removes entries.
			for ( int i = soundPlayerCount - 1; i >= 0; i-- ) {
				SoundPlayer soundPlayer = m_soundPlayers[i];
				soundPlayer.Stop();
			}
		}

		public SoundPlayer FindSoundPlayer( SoundData soundData )
		{
			int soundPlayerCount = m_soundPlayers.Count;
			for ( int i = 0; i < soundPlayerCount; i++ ) {
				SoundPlayer soundPlayer = m_soundPlayers[i];
				if ( soundPlayer.HasSameSoundData( soundData ) ) {
					return soundPlayer;
				}
			}
			return null;
		}

		public bool IsPlaying( SoundData soundData )
		{
			SoundPlayer soundPlayer = FindSoundPlayer( soundData );
			// False when no tracked player matches.
			return soundPlayer != null && soundPlayer.IsPlaying();
		}

		private void OnSoundPlayerStopped( SoundPlayer soundPlayer )
		{
			m_soundPlayers.Remove( soundPlayer );
		}
	}
}
