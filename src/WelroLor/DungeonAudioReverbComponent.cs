/*
 * Blends reverb settings for the player's surroundings into an audio mixer every frame. It looks
 * up the room the player is in and the rooms one index before and after it, maps each room's shape
 * to one of four reverb presets, and weights each preset by the player's distance to that room's
 * position. Each of fourteen mixer parameters is then set to the weighted sum of the three
 * presets. The presets arrive from DungeonAudio through SetRoomAudioInfo after this component
 * registers itself in Start, and DungeonAudio's Update drives ManualUpdate.
 */
using Rendavio;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace WelroLor
{
    public class DungeonAudioReverbComponent : MonoBehaviourExtended
    {
        /// <summary>
        /// Names of exposed parameters on m_AudioMixer. Each must match a name exposed in the mixer
        /// asset, because AudioMixer.SetFloat returns false and sets nothing for an unknown name.
        /// </summary>
        private const string AUDIO_MIXER_REVERB_REFLECTIONS = "Reverb_Reflections";
        private const string AUDIO_MIXER_REVERB_DECAY_TIME = "Reverb_Decay_Time";
        private const string AUDIO_MIXER_REVERB_ROOM = "Reverb_Room";
        private const string AUDIO_MIXER_REVERB_REVERB = "Reverb_Reverb";
        private const string AUDIO_MIXER_REVERB_LF_REFERENCE = "Reverb_LF_Reference";
        private const string AUDIO_MIXER_REVERB_HF_REFERENCE = "Reverb_HF_Reference";
        private const string AUDIO_MIXER_REVERB_DIFFUSION = "Reverb_Diffusion";
        private const string AUDIO_MIXER_REVERB_DRY_LEVEL = "Reverb_Dry_Level";
        private const string AUDIO_MIXER_REVERB_REVERB_DELAY = "Reverb_Reverb_Delay";
        private const string AUDIO_MIXER_REVERB_HF_RATIO = "Reverb_Decay_HF_Ratio";
        private const string AUDIO_MIXER_REVERB_ROOM_LF = "Reverb_Room_LF";
        private const string AUDIO_MIXER_REVERB_ROOM_HF = "Reverb_Room_HF";
        private const string AUDIO_MIXER_REVERB_REFLECT_DELAY = "Reverb_Reflect_Delay";
        private const string AUDIO_MIXER_REVERB_DENSITY = "Reverb_Density";

        /// <summary>
        /// Slot positions in m_RoomAudioInfo; Count sizes both the array and the dictionary.
        /// </summary>
        private enum RoomAudioInfoIndex
        {
            /// <summary>
            /// Values double as array indices, so the preset table's order must match this order or
            /// shapes get the wrong preset.
            /// </summary>
            SmallWithoutWalls = 0,
            SmallWithWalls = 1,
            BigWithoutWalls = 2,
            BigWithWalls = 3,
            Count = 4,
        }

        /// <summary>
        /// Keys are RoomShapeType values cast to int; Null has no entry and is filtered out in
        /// GetRoomValues.
        /// </summary>
        private Dictionary<int, int> m_RoomShapeTypeToRoomAudioInfoIndex;

        /// <summary>
        /// Mixer whose exposed reverb parameters are rewritten every frame.
        /// </summary>
        [SerializeField]
        private AudioMixer m_AudioMixer;
        /// <summary>
        /// Four presets indexed by RoomAudioInfoIndex; the inspector values are overwritten slot by
        /// slot when DungeonAudio passes its preset table.
        /// </summary>
        [SerializeField]
        private RoomAudioInfo[] m_RoomAudioInfo = new RoomAudioInfo[(int)RoomAudioInfoIndex.Count];

        /// <summary>
        /// Built in Awake so the mapping exists before Start registers this component and updates
        /// begin.
        /// </summary>
        private void Awake()
        {
            m_RoomShapeTypeToRoomAudioInfoIndex = new Dictionary<int,int>((int)RoomAudioInfoIndex.Count);
            // Keys are size and walls flags ORed together, so a room shape must equal one of these
            // four combinations; any other non-Null value has no key and the lookup in
            // GetRoomValues throws KeyNotFoundException.
            m_RoomShapeTypeToRoomAudioInfoIndex.Add((int)(RoomInfo.RoomShapeType.Small | RoomInfo.RoomShapeType.WithoutWalls), (int)RoomAudioInfoIndex.SmallWithoutWalls);
            m_RoomShapeTypeToRoomAudioInfoIndex.Add((int)(RoomInfo.RoomShapeType.Small | RoomInfo.RoomShapeType.WithWalls), (int)RoomAudioInfoIndex.SmallWithWalls);
            m_RoomShapeTypeToRoomAudioInfoIndex.Add((int)(RoomInfo.RoomShapeType.Big | RoomInfo.RoomShapeType.WithoutWalls), (int)RoomAudioInfoIndex.BigWithoutWalls);
            m_RoomShapeTypeToRoomAudioInfoIndex.Add((int)(RoomInfo.RoomShapeType.Big | RoomInfo.RoomShapeType.WithWalls), (int)RoomAudioInfoIndex.BigWithWalls);
        }
        private void Start()
        {
            // Registering hands this component to DungeonAudio, which passes the preset table at
            // once and updates it from then on; DungeonAudio must already have its preset data
            // set.
            SingletonMonoBehaviour<MightyBaseGame>.Instance.DungeonAudio.RegisterAudioReverbComponent(this);
        }

        /// <summary>
        /// Assigns each element into the matching slot: a shorter array leaves later slots
        /// unchanged, and one longer than four throws IndexOutOfRangeException.
        /// </summary>
        public void SetRoomAudioInfo(RoomAudioInfo[] roomAudioInfo)
        {
            for (int j = 0; j < roomAudioInfo.Length; j++)
                m_RoomAudioInfo[j] = roomAudioInfo[j];
        }

        /// <summary>
        /// Called by DungeonAudio.Update each frame.
        /// </summary>
        public override void ManualUpdate()
        {
            SetAudioMixerReverb();
        }

        private void SetAudioMixerReverb()
        {
            // Reads the current level and the human player on every call, so both singletons must
            // exist.
            EmptyMightyLevel stage = SingletonMonoBehaviour<MightyBaseGame>.Instance.CurrentLevel;
            HumanGamePlayer humanGamePlayer = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.HumanPlayer;
            // Rooms are addressed by index, so the neighbours are simply this index minus one and
            // plus one.
            int roomIndex = humanGamePlayer.CurrentRoomIndex;
            Vector3 playerPosition = humanGamePlayer.transform.position;

            RoomAudioInfo roomAudioInfoCurrent;
            float roomAudioDistanceCurrent;

            RoomAudioInfo roomAudioInfoPrevious;
            float roomAudioDistancePrevious;

            RoomAudioInfo roomAudioInfoNext;
            float roomAudioDistanceNext;

            // The current room is looked up without a default, so a missing or Null-shaped room
            // leaves its preset null.
            GetRoomValues(stage, playerPosition, roomIndex, out roomAudioInfoCurrent, out roomAudioDistanceCurrent);
            // With no current room the mixer is not touched this frame and keeps the last values
            // set.
            if (roomAudioInfoCurrent == null)
                return;
            // Neighbours fall back to the current room's preset. When one is missing, its distance
            // stays at float.MaxValue and its factor becomes 0, while the fallback keeps the
            // property reads in the setters from hitting null.
            GetRoomValues(stage, playerPosition, roomIndex - 1, out roomAudioInfoPrevious, out roomAudioDistancePrevious, roomAudioInfoCurrent);
            GetRoomValues(stage, playerPosition, roomIndex + 1, out roomAudioInfoNext, out roomAudioDistanceNext, roomAudioInfoCurrent);

            float roomAudioFactorPrevious;
            float roomAudioFactorCurrent;
            float roomAudioFactorNext;
            // Factors add up to 1 across the rooms that exist, so each mixer value below is a
            // weighted average of the presets.
            ComputeRoomAudioFactors(roomAudioDistancePrevious, roomAudioDistanceCurrent, roomAudioDistanceNext,
                out roomAudioFactorPrevious, out roomAudioFactorCurrent, out roomAudioFactorNext);

            // Each call writes one parameter and reads only the presets and factors, so their
            // order does not change the result.
            SetAudioMixerReverbReflections(
                roomAudioInfoPrevious, roomAudioFactorPrevious,
                roomAudioInfoCurrent, roomAudioFactorCurrent,
                roomAudioInfoNext, roomAudioFactorNext);
            SetAudioMixerReverbDecayTime(
                roomAudioInfoPrevious, roomAudioFactorPrevious,
                roomAudioInfoCurrent, roomAudioFactorCurrent,
                roomAudioInfoNext, roomAudioFactorNext);
            SetAudioMixerReverbRoom(
                roomAudioInfoPrevious, roomAudioFactorPrevious,
                roomAudioInfoCurrent, roomAudioFactorCurrent,
                roomAudioInfoNext, roomAudioFactorNext);
            SetAudioMixerReverbReverb(
                roomAudioInfoPrevious, roomAudioFactorPrevious,
                roomAudioInfoCurrent, roomAudioFactorCurrent,
                roomAudioInfoNext, roomAudioFactorNext);
            SetAudioMixerReverbLFReference(
                roomAudioInfoPrevious, roomAudioFactorPrevious,
                roomAudioInfoCurrent, roomAudioFactorCurrent,
                roomAudioInfoNext, roomAudioFactorNext);
            SetAudioMixerReverbHFReference(
                roomAudioInfoPrevious, roomAudioFactorPrevious,
                roomAudioInfoCurrent, roomAudioFactorCurrent,
                roomAudioInfoNext, roomAudioFactorNext);
            SetAudioMixerReverbDiffusion(
                roomAudioInfoPrevious, roomAudioFactorPrevious,
                roomAudioInfoCurrent, roomAudioFactorCurrent,
                roomAudioInfoNext, roomAudioFactorNext);
            SetAudioMixerReverbDryLevel(
                roomAudioInfoPrevious, roomAudioFactorPrevious,
                roomAudioInfoCurrent, roomAudioFactorCurrent,
                roomAudioInfoNext, roomAudioFactorNext);
            SetAudioMixerReverbReverbDelay(
                roomAudioInfoPrevious, roomAudioFactorPrevious,
                roomAudioInfoCurrent, roomAudioFactorCurrent,
                roomAudioInfoNext, roomAudioFactorNext);
            SetAudioMixerReverbHFRatio(
                roomAudioInfoPrevious, roomAudioFactorPrevious,
                roomAudioInfoCurrent, roomAudioFactorCurrent,
                roomAudioInfoNext, roomAudioFactorNext);
            SetAudioMixerReverbRoomLF(
                roomAudioInfoPrevious, roomAudioFactorPrevious,
                roomAudioInfoCurrent, roomAudioFactorCurrent,
                roomAudioInfoNext, roomAudioFactorNext);
            SetAudioMixerReverbRoomHF(
                roomAudioInfoPrevious, roomAudioFactorPrevious,
                roomAudioInfoCurrent, roomAudioFactorCurrent,
                roomAudioInfoNext, roomAudioFactorNext);
            SetAudioMixerReverbReflectionDelay(
                roomAudioInfoPrevious, roomAudioFactorPrevious,
                roomAudioInfoCurrent, roomAudioFactorCurrent,
                roomAudioInfoNext, roomAudioFactorNext);
            SetAudioMixerReverbDensity(
                roomAudioInfoPrevious, roomAudioFactorPrevious,
                roomAudioInfoCurrent, roomAudioFactorCurrent,
                roomAudioInfoNext, roomAudioFactorNext);
        }

        /// <summary>
        /// Fills a room's preset and its distance to the player. A negative index, no room at that
        /// index, or a Null shape leaves the default preset with float.MaxValue, which later steps
        /// treat as no room.
        /// </summary>
        private void GetRoomValues(EmptyMightyLevel stage, Vector3 playerPosition, int roomIndex, out RoomAudioInfo roomAudioInfo, out float roomAudioDistance, RoomAudioInfo roomAudioInfoDefault = null)
        {
            roomAudioInfo = roomAudioInfoDefault;
            roomAudioDistance = System.Single.MaxValue;

            // Index -1 occurs when the player is in the first room.
            if (roomIndex < 0)
                return;

            MightyRoom room = stage.GetRoomByIndex(roomIndex);
            if (room == null) // No more rooms ahead in the stage.
                return;

            RoomInfo roomInfo = room.RoomInfo;
            RoomInfo.RoomShapeType eRoomShape = roomInfo.RoomShape;
            if (eRoomShape == RoomInfo.RoomShapeType.Null)
                return;
            // Shape to slot to preset; a shape outside the four mapped combinations throws
            // KeyNotFoundException here.
            roomAudioInfo = m_RoomAudioInfo[m_RoomShapeTypeToRoomAudioInfoIndex[(int)eRoomShape]];

            // Straight-line distance to the room object's position, not to the room's edge.
            roomAudioDistance = Vector3.Distance(room.transform.position, playerPosition);
        }

        /// <summary>
        /// Turns up to three distances into weights. Missing rooms marked by float.MaxValue are
        /// left out of the count and total, and the rest are weighted so nearer rooms get more.
        /// </summary>
        private void ComputeRoomAudioFactors(float roomAudioDistancePrevious, float roomAudioDistanceCurrent, float roomAudioDistanceNext,
            out float roomAudioFactorPrevious, out float roomAudioFactorCurrent, out float roomAudioFactorNext)
        {
            roomAudioFactorPrevious = 0.0f;
            roomAudioFactorCurrent = 0.0f;
            roomAudioFactorNext = 0.0f;

            // Distance weighting. The closer we are to a room, the more we 'hear' it.
            uint distanceCount = 0;
            // The total covers only existing rooms; the current room always exists once this runs,
            // so the count is at least 1.
            float distanceTotal = 0.0f;
            // Exact comparison is right here because GetRoomValues stores float.MaxValue itself as
            // the no-room marker.
            if (roomAudioDistancePrevious != System.Single.MaxValue)
            {
                ++distanceCount;
                distanceTotal += roomAudioDistancePrevious;
            }
            if (roomAudioDistanceCurrent != System.Single.MaxValue)
            {
                ++distanceCount;
                distanceTotal += roomAudioDistanceCurrent;
            }
            if (roomAudioDistanceNext != System.Single.MaxValue)
            {
                ++distanceCount;
                distanceTotal += roomAudioDistanceNext;
            }

            // Example with distances 2, 4 and 6: total 12, count 3, giving factors 5/12, 4/12 and
            // 3/12, about 0.417, 0.333 and 0.25.
            ComputeRoomAudioFactor(distanceCount, distanceTotal, roomAudioDistancePrevious, out roomAudioFactorPrevious);
            ComputeRoomAudioFactor(distanceCount, distanceTotal, roomAudioDistanceCurrent, out roomAudioFactorCurrent);
            ComputeRoomAudioFactor(distanceCount, distanceTotal, roomAudioDistanceNext, out roomAudioFactorNext);
        }
        /// <summary>
        /// The weight of one room is (1 - distance / total) / (count - 1). Over n rooms the
        /// numerators sum to n - 1, so the division makes the weights add up to 1.
        /// </summary>
        private void ComputeRoomAudioFactor(uint distanceCount, float distanceTotal, float roomAudioDistance, out float roomAudioFactor)
        {
            roomAudioFactor = 0.0f;

            // A missing room gets weight 0 whatever the other distances are.
            if (roomAudioDistance == System.Single.MaxValue)
                return;
            // A lone room gets the full weight, since the general formula would divide by zero.
            // With two rooms at 1 and 3 the total is 4 and the weights are 0.75 and 0.25.
            if (distanceCount == 1)
                roomAudioFactor = 1.0f;
            else
                roomAudioFactor = (1.0f - roomAudioDistance / distanceTotal) / (distanceCount - 1);
        }

        /// <summary>
        /// Example: Reflections of -1000, -500 and 0 with factors 0.25, 0.5 and 0.25 give -250 -
        /// 250 + 0 = -500.
        /// </summary>
        private void SetAudioMixerReverbReflections(
            RoomAudioInfo roomAudioInfoPrevious, float roomAudioFactorPrevious,
            RoomAudioInfo roomAudioInfoCurrent, float roomAudioFactorCurrent,
            RoomAudioInfo roomAudioInfoNext, float roomAudioFactorNext)
        {
            m_AudioMixer.SetFloat(AUDIO_MIXER_REVERB_REFLECTIONS, 
                roomAudioInfoPrevious.Reflections * roomAudioFactorPrevious + 
                roomAudioInfoCurrent.Reflections * roomAudioFactorCurrent + 
                roomAudioInfoNext.Reflections * roomAudioFactorNext);
        }
        /// <summary>
        /// A missing neighbour contributes nothing even though its fallback preset is read, because
        /// its factor is 0.
        /// </summary>
        private void SetAudioMixerReverbDecayTime(
            RoomAudioInfo roomAudioInfoPrevious, float roomAudioFactorPrevious,
            RoomAudioInfo roomAudioInfoCurrent, float roomAudioFactorCurrent,
            RoomAudioInfo roomAudioInfoNext, float roomAudioFactorNext)
        {
            m_AudioMixer.SetFloat(AUDIO_MIXER_REVERB_DECAY_TIME,
                roomAudioInfoPrevious.DecayTime * roomAudioFactorPrevious +
                roomAudioInfoCurrent.DecayTime * roomAudioFactorCurrent +
                roomAudioInfoNext.DecayTime * roomAudioFactorNext);
        }
        private void SetAudioMixerReverbRoom(
            RoomAudioInfo roomAudioInfoPrevious, float roomAudioFactorPrevious,
            RoomAudioInfo roomAudioInfoCurrent, float roomAudioFactorCurrent,
            RoomAudioInfo roomAudioInfoNext, float roomAudioFactorNext)
        {
            m_AudioMixer.SetFloat(AUDIO_MIXER_REVERB_ROOM,
                roomAudioInfoPrevious.Room * roomAudioFactorPrevious +
                roomAudioInfoCurrent.Room * roomAudioFactorCurrent +
                roomAudioInfoNext.Room * roomAudioFactorNext);
        }
        private void SetAudioMixerReverbReverb(
            RoomAudioInfo roomAudioInfoPrevious, float roomAudioFactorPrevious,
            RoomAudioInfo roomAudioInfoCurrent, float roomAudioFactorCurrent,
            RoomAudioInfo roomAudioInfoNext, float roomAudioFactorNext)
        {
            m_AudioMixer.SetFloat(AUDIO_MIXER_REVERB_REVERB,
                roomAudioInfoPrevious.Reverb * roomAudioFactorPrevious +
                roomAudioInfoCurrent.Reverb * roomAudioFactorCurrent +
                roomAudioInfoNext.Reverb * roomAudioFactorNext);
        }
        private void SetAudioMixerReverbLFReference(
            RoomAudioInfo roomAudioInfoPrevious, float roomAudioFactorPrevious,
            RoomAudioInfo roomAudioInfoCurrent, float roomAudioFactorCurrent,
            RoomAudioInfo roomAudioInfoNext, float roomAudioFactorNext)
        {
            m_AudioMixer.SetFloat(AUDIO_MIXER_REVERB_LF_REFERENCE,
                roomAudioInfoPrevious.LFReference * roomAudioFactorPrevious +
                roomAudioInfoCurrent.LFReference * roomAudioFactorCurrent +
                roomAudioInfoNext.LFReference * roomAudioFactorNext);
        }
        private void SetAudioMixerReverbHFReference(
            RoomAudioInfo roomAudioInfoPrevious, float roomAudioFactorPrevious,
            RoomAudioInfo roomAudioInfoCurrent, float roomAudioFactorCurrent,
            RoomAudioInfo roomAudioInfoNext, float roomAudioFactorNext)
        {
            m_AudioMixer.SetFloat(AUDIO_MIXER_REVERB_HF_REFERENCE,
                roomAudioInfoPrevious.HFReference * roomAudioFactorPrevious +
                roomAudioInfoCurrent.HFReference * roomAudioFactorCurrent +
                roomAudioInfoNext.HFReference * roomAudioFactorNext);
        }
        private void SetAudioMixerReverbDiffusion(
            RoomAudioInfo roomAudioInfoPrevious, float roomAudioFactorPrevious,
            RoomAudioInfo roomAudioInfoCurrent, float roomAudioFactorCurrent,
            RoomAudioInfo roomAudioInfoNext, float roomAudioFactorNext)
        {
            m_AudioMixer.SetFloat(AUDIO_MIXER_REVERB_DIFFUSION,
                roomAudioInfoPrevious.Diffusion * roomAudioFactorPrevious +
                roomAudioInfoCurrent.Diffusion * roomAudioFactorCurrent +
                roomAudioInfoNext.Diffusion * roomAudioFactorNext);
        }
        private void SetAudioMixerReverbDryLevel(
            RoomAudioInfo roomAudioInfoPrevious, float roomAudioFactorPrevious,
            RoomAudioInfo roomAudioInfoCurrent, float roomAudioFactorCurrent,
            RoomAudioInfo roomAudioInfoNext, float roomAudioFactorNext)
        {
            m_AudioMixer.SetFloat(AUDIO_MIXER_REVERB_DRY_LEVEL,
                roomAudioInfoPrevious.DryLevel * roomAudioFactorPrevious +
                roomAudioInfoCurrent.DryLevel * roomAudioFactorCurrent +
                roomAudioInfoNext.DryLevel * roomAudioFactorNext);
        }
        private void SetAudioMixerReverbReverbDelay(
            RoomAudioInfo roomAudioInfoPrevious, float roomAudioFactorPrevious,
            RoomAudioInfo roomAudioInfoCurrent, float roomAudioFactorCurrent,
            RoomAudioInfo roomAudioInfoNext, float roomAudioFactorNext)
        {
            m_AudioMixer.SetFloat(AUDIO_MIXER_REVERB_REVERB_DELAY,
                roomAudioInfoPrevious.ReverbDelay * roomAudioFactorPrevious +
                roomAudioInfoCurrent.ReverbDelay * roomAudioFactorCurrent +
                roomAudioInfoNext.ReverbDelay * roomAudioFactorNext);
        }
        private void SetAudioMixerReverbHFRatio(
            RoomAudioInfo roomAudioInfoPrevious, float roomAudioFactorPrevious,
            RoomAudioInfo roomAudioInfoCurrent, float roomAudioFactorCurrent,
            RoomAudioInfo roomAudioInfoNext, float roomAudioFactorNext)
        {
            // The DecayHFRatio field feeds the parameter exposed as Reverb_Decay_HF_Ratio.
            m_AudioMixer.SetFloat(AUDIO_MIXER_REVERB_HF_RATIO,
                roomAudioInfoPrevious.DecayHFRatio * roomAudioFactorPrevious +
                roomAudioInfoCurrent.DecayHFRatio * roomAudioFactorCurrent +
                roomAudioInfoNext.DecayHFRatio * roomAudioFactorNext);
        }
        private void SetAudioMixerReverbRoomLF(
            RoomAudioInfo roomAudioInfoPrevious, float roomAudioFactorPrevious,
            RoomAudioInfo roomAudioInfoCurrent, float roomAudioFactorCurrent,
            RoomAudioInfo roomAudioInfoNext, float roomAudioFactorNext)
        {
            m_AudioMixer.SetFloat(AUDIO_MIXER_REVERB_ROOM_LF,
                roomAudioInfoPrevious.RoomLF * roomAudioFactorPrevious +
                roomAudioInfoCurrent.RoomLF * roomAudioFactorCurrent +
                roomAudioInfoNext.RoomLF * roomAudioFactorNext);
        }
        private void SetAudioMixerReverbRoomHF(
            RoomAudioInfo roomAudioInfoPrevious, float roomAudioFactorPrevious,
            RoomAudioInfo roomAudioInfoCurrent, float roomAudioFactorCurrent,
            RoomAudioInfo roomAudioInfoNext, float roomAudioFactorNext)
        {
            m_AudioMixer.SetFloat(AUDIO_MIXER_REVERB_ROOM_HF,
                roomAudioInfoPrevious.RoomHF * roomAudioFactorPrevious +
                roomAudioInfoCurrent.RoomHF * roomAudioFactorCurrent +
                roomAudioInfoNext.RoomHF * roomAudioFactorNext);
        }
        private void SetAudioMixerReverbReflectionDelay(
            RoomAudioInfo roomAudioInfoPrevious, float roomAudioFactorPrevious,
            RoomAudioInfo roomAudioInfoCurrent, float roomAudioFactorCurrent,
            RoomAudioInfo roomAudioInfoNext, float roomAudioFactorNext)
        {
            // The ReflectionsDelay field feeds the parameter exposed as Reverb_Reflect_Delay.
            m_AudioMixer.SetFloat(AUDIO_MIXER_REVERB_REFLECT_DELAY,
                roomAudioInfoPrevious.ReflectionsDelay * roomAudioFactorPrevious +
                roomAudioInfoCurrent.ReflectionsDelay * roomAudioFactorCurrent +
                roomAudioInfoNext.ReflectionsDelay * roomAudioFactorNext);
        }
        private void SetAudioMixerReverbDensity(
            RoomAudioInfo roomAudioInfoPrevious, float roomAudioFactorPrevious,
            RoomAudioInfo roomAudioInfoCurrent, float roomAudioFactorCurrent,
            RoomAudioInfo roomAudioInfoNext, float roomAudioFactorNext)
        {
            m_AudioMixer.SetFloat(AUDIO_MIXER_REVERB_DENSITY,
                roomAudioInfoPrevious.Density * roomAudioFactorPrevious +
                roomAudioInfoCurrent.Density * roomAudioFactorCurrent +
                roomAudioInfoNext.Density * roomAudioFactorNext);
        }
    }
}
