/*
 * Locally controlled player. Awake adds a child point light and an InputMode that feeds the
 * command receiver and is registered with the ControlManager. The class tracks the current room
 * index, resets state around floor loads and the end game, shakes the camera on landed hits, and
 * plays collection feedback by drop type. On death it sends audio, game-event and tracking
 * reports, and a revive is started when the death completes.
 */
using UnityEngine;
using Rendavio;

namespace WelroLor
{
	public class HumanGamePlayer : GamePlayer {
		//-----------------------------------------------------------------
        // public members
        //-----------------------------------------------------------------
        #region public members
        public InputMode InputMode { get { return m_inputMode; } }
		public int CurrentRoomIndex { get { return m_currentRoomIndex; } }
        #endregion //public members

        //-----------------------------------------------------------------
        // protected and private members
        //-----------------------------------------------------------------
        #region protected and private members
        private InputMode   m_inputMode         = null;
		private int			m_currentRoomIndex	= 0;
        #endregion //protected and private members
        
        //-----------------------------------------------------------------
        // BEHAVIOR
        //-----------------------------------------------------------------
        #region behavior
        public override void Awake()
		{
			// Input is wired to m_commandsReceiver only after base.Awake has run.
			base.Awake();
			CreatePointLight();

			m_currentRoomIndex = 0;

			m_inputMode = new InputMode(m_commandsReceiver);
			Rendavio.ControlManager.Instance.AddControllable(m_inputMode);
		}
		
		private void CreatePointLight()
		{
			// The light sits at the player's origin with no shadows and no bounce, and is
			// published through MightyDataManager so other code can reach it.
			GameObject pointlight_go = new GameObject ("PointLight");
			pointlight_go.transform.SetParent(transform);
			pointlight_go.transform.localPosition = Vector3.zero;
			
			Light pointlight = pointlight_go.AddComponent<Light>();
			pointlight.type = LightType.Point;
			pointlight.shadows = LightShadows.None;
			pointlight.bounceIntensity = 0f;
			pointlight.intensity = 1f;
			pointlight_go.transform.localPosition = Vector3.zero;

			MightyDataManager.Instance.PointLight = pointlight;
		}
        #endregion //behavior
        
        //-----------------------------------------------------------------
        // ACTIONS MANAGEMENT
        //-----------------------------------------------------------------
        #region actions management
        public override void StartDeath(bool playDeathAnimation)
        {
            // Base death runs first; the reports below follow it.
            base.StartDeath(playDeathAnimation);

            MightyBaseGame mbg  = MightyBaseGame.Instance;
            mbg.DungeonAudio.PlayPlayerDeath(this);
            
            WelroLorSystem.Instance.GameEvent.OnPlayerDeath();
            
            // A main-hand weapon must be equipped; its gear type gives the playstyle sent with the
            // event.
            Gear weapon = EquipmentComponent.GearEquipment[GearSlot.MainHand];
            GearPlaystyle playstyle = GearSystemData.GetPlaystyleFromGearType(weapon.EquipmentType);

            MightyPlayerProfile profile = MightyGlobalData.Instance.PlayerProfile;
            // Both scores are truncated to int; the reduced one accounts for the current castle
            // element and its elemental reduction.
            int metascore = (int)profile.Metascore;
            int reducedMetascore = (int)profile.GetMetascore(mbg.CurrentLevel.CastleElement, mbg.CurrentLevel.CastleElementalReduction);

            // Sent with the quest, the next floor index, the playstyle, the game mode and HP
            // truncated to int.
            MightyTrackingManager.DeathEvent(mbg.CurrentLevel.QuestId, mbg.NextFloorIndexToLoad, playstyle, mbg.GameMode, (int)BaseStats.HP,
                                            metascore, reducedMetascore);
        }

        public override void DeathCompleteFunction()
        {
            // The revive is requested before the base completion runs.
            MightyBaseGame.Instance.StartRevive();

            base.DeathCompleteFunction();
        }
        #endregion //actions management

        //-----------------------------------------------------------------
        // CONTENTS MANAGEMENT
        //-----------------------------------------------------------------
        #region contents management

        public void ChangeRoomIndex(int index)
        {
            // The index is stored as given, with no bounds check, and reset to 0 on each floor
            // load.
            m_currentRoomIndex = index;
        }

        public void OnBeforeFloorLoaded()
        {
            // Buffs and shields are cleared before a floor loads; afflictions and stats are left
            // as they are.
            m_buffComponent.Reset();
            m_shieldComponent.Reset();
        }
        
		public void OnFloorLoaded(Vector3 startPosition)
		{
            // The visual reset is followed by reapplying the weapon's animator type, then the
            // player is placed at the start position.
            ResetAction();
			VisualComponent.Reset();
			VisualComponent.SetAnimatorWeaponType();			

			transform.position 	= startPosition;
			m_currentRoomIndex 	= 0;
		}
        #endregion //contents management
        
        //-----------------------------------------------------------------
        // COMBAT MANAGEMENT
        //-----------------------------------------------------------------
        #region combat management
        public override void OnHitLanded(int hitCount, bool isCritical, bool isOpponentDead, float shakeFactor)
        {
            // Only needed as the ref argument of IsBuffed; the remaining time is not used.
            float timeRemaining = -1f;
            bool isStrBuff = m_buffComponent.IsBuffed(GameStats.STR, ref timeRemaining);
            
            GameData gameData = MightyBaseGame.GameData;
            // Example: with a regular-hit base of 0.2, an STR boost of 1.5 and a shakeFactor of 2,
            // the shake intensity is 0.2 × 1.5 × 2 = 0.6.
            float camEffectIntensity = isCritical ? gameData.m_baseShakeFactorCriticalHit : gameData.m_baseShakeFactorRegularHit;
            camEffectIntensity *= isStrBuff ? gameData.m_boostFactorSTRBuff : 1.0f;

            CameraManager cameraManager = CameraManager.Instance;
            // A new shake starts only when none is running, so rapid hits do not restart it.
            if (!cameraManager.IsShaking())
            {
                CameraManager.Instance.StartCameraEffect(CameraEffectType.Shake, new ShakeEffectData(
                                                                                    camEffectIntensity * shakeFactor,
                                                                                    gameData.m_baseShakeDamping,
                                                                                    gameData.m_baseShakeDuration));
            }

            base.OnHitLanded(hitCount, isCritical, isOpponentDead, shakeFactor);
        }
        #endregion //combat management
        
        //-----------------------------------------------------------------
        // END GAME MANAGEMENT
        //-----------------------------------------------------------------
        #region end game management
        public void OnPrepareEndGame()
        {
            // Resets the character, then refills HP to the base maximum.
            OnReset();

            SetHP(m_baseStats.HP);
        }
        #endregion //end game

        //-----------------------------------------------------------------
        // DROPS MANAGEMENT
        //-----------------------------------------------------------------
        public void OnCollect(Drop drop)
        {
            // Gear and material play the loot animation, coins and shards play the gold one; other
            // types show nothing.
            switch (drop.GetDropType())
            {
                case DropType.Gear: //fall through
                case DropType.Material: VisualComponent.CollectLoot(); break;
                
                case DropType.Coins:    //fall through
                case DropType.Shards:   VisualComponent.CollectGold(); break;
                
                default: break;
            }
        }

        #region Tracking
        public override void TrackSkillUsed(int skillIndex)
        {
            var mgd = MightyGlobalData.Instance;
            // skillIndex is used as a slot in the profile's equipped skills, matching the slot
            // indices GamePlayer assigns.
            SkillData sd = mgd.PlayerProfile.EquippedSkills[skillIndex];

            var mbg = MightyBaseGame.Instance;
            EmptyMightyLevel ml = mbg.CurrentLevel;

            GearPlaystyle playstyle = GearSystemData.GetPlaystyleFromGearType(EquipmentComponent.GearEquipment[GearSlot.MainHand].EquipmentType);

            // Floor and quest come from the current level; the game mode comes from the current
            // level description.
            MightyTrackingManager.SkillUsedEvent(sd.Name, sd.m_level, ml.CurrentFloorIndex, ml.QuestId, playstyle, mgd.CurrentLevelDesc.GameMode);
        }
        #endregion //Tracking

        public override MightyActionTrackingSourceType ActionTrackingSourceType
        {
            get
            {
                // Overrides GamePlayer's Summon so the human player is tracked as Player.
                return MightyActionTrackingSourceType.Player;
            }
        }
	}
}
