/*
 * Tracks a character's afflictions in one CharacterAfflictionManager per AfflictionType, found by
 * casting the type to an array index. Afflict checks liability first. It then hands the data to
 * the manager for its type, which either reuses a matching IAffliction or generates a new one,
 * attaches the component's registered alteration watchers to a new one, and starts it.
 * ManualUpdate clears every fetter on the shared MightyActionFettersComponent, then updates each
 * manager, which drops instances that report inactive. IsAfflicted and AfflictionTimeFactor only
 * ask whether a type's list is non-empty, so an instance counts as running until an update pass
 * removes it.
 */
namespace WelroLor {
    using System.Collections.Generic;

    public class CharacterAfflictionComponent : CharacterGameComponent {
        /// <summary>
        /// Sets the number of manager slots, and the range of types that
        /// InitializeAfflictionLiabilities copies (indexes 0 to 7 cast to AfflictionType). Any
        /// AfflictionType passed to IsAfflicted or Afflict must stay below this count, since it
        /// indexes m_afflictionManagers directly.
        /// </summary>
        private const int AfflictionTypeCount = 8;

        /// <summary>
        /// Slot i holds the live instances of AfflictionType i.
        /// </summary>
        private CharacterAfflictionManager[] m_afflictionManagers;

        /// <summary>
        /// IsImmunized reads this table. A type the character is not liable to counts as immune.
        /// </summary>
        private AfflictionLiabilitiesComponent m_afflictionLiabilitiesComponent;

        /// <summary>
        /// ManualUpdate clears every fetter here before the managers update.
        /// </summary>
        protected MightyActionFettersComponent m_afflictionActionFettersComponent;
		public MightyActionFettersComponent AfflictionActionFettersComponent {
			get{ return m_afflictionActionFettersComponent; }
		}

		/// <summary>
		/// A manager copies these lists into each IAffliction when it creates the instance.
		/// Duplicates are not filtered, so a watcher registered twice is attached twice.
		/// </summary>
		private List<OnAlterationStarted> m_AlterationStartedWatchers = new List<OnAlterationStarted>();
		private List<OnAlterationStopped> m_AlterationStoppedWatchers = new List<OnAlterationStopped>();

        /// <summary>
        /// Gives 0 while a Stun or Hook instance is still in its list, and 1 otherwise. For
        /// example, a character with one live Stun gets 0 even when no Hook is present.
        /// </summary>
        public float AfflictionTimeFactor {
            get {
                return (IsAfflicted(AfflictionType.Stun) || IsAfflicted(AfflictionType.Hook)) ? 0 : 1;
            }
        }

        #region CTor

        public CharacterAfflictionComponent(GameCharacter character) : base(character) {
            // The managers keep a reference back to this component so they can read the watcher
            // lists when they create instances.
            InitializeAfflictionManagers();

            m_afflictionLiabilitiesComponent = new AfflictionLiabilitiesComponent();
            m_afflictionActionFettersComponent = new MightyActionFettersComponent();
        }
        #endregion CTor

        #region Public

        /// <summary>
        /// Calls Reset on every instance but leaves them in their lists. Only a manager's Update
        /// removes an instance, and only when IsActive is false.
        /// </summary>
        public void Reset() {
            for (int i = 0; i < m_afflictionManagers.Length; i++) {
                m_afflictionManagers[i].Reset();
            }
        }

        private void InitializeAfflictionManagers() {
            int count = AfflictionTypeCount;
            m_afflictionManagers = new CharacterAfflictionManager[count];

            for (int i = 0; i < count; i++) {
                m_afflictionManagers[i] = new CharacterAfflictionManager(this);
            }
        }

        /// <summary>
        /// Copies the liability of each of the eight types from the given component into this
        /// component's own table. The argument is only read, so later changes to it are not seen
        /// here.
        /// </summary>
        public void InitializeAfflictionLiabilities(AfflictionLiabilitiesComponent afflictionLiabilitiesComponent) {
            int count = AfflictionTypeCount;
            for (int i = 0; i < count; ++i) {
                AfflictionType afflictionType = (AfflictionType)i;
                m_afflictionLiabilitiesComponent.SetAfflictionLiability(afflictionType, afflictionLiabilitiesComponent.IsLiableTo(afflictionType));
            }
        }

        /// <summary>
        /// Because the fetters are cleared first, a fetter is still set after this call only if
        /// something sets it again during the manager updates.
        /// </summary>
        public void ManualUpdate() {
            AfflictionActionFettersComponent.SetAllActionFetter(false);
            for (int i = 0; i < m_afflictionManagers.Length; i++) {
                m_afflictionManagers[i].Update(this.character);
            }
        }

        public bool IsAfflicted(AfflictionType afflictionType) {
            return m_afflictionManagers[(int)afflictionType].HasRunningAffliction();
        }

        /// <summary>
        /// Returns immune if the data's own type is immune. When the data has more than one effect,
        /// it also returns immune if any effect's type is immune. Example: effects [Stun, Slow] on
        /// a character not liable to Slow gives true, so the whole data is refused. With a single
        /// effect, only the data's own type is checked.
        /// </summary>
        public bool IsImmunized(AfflictionData afflictionData) {
            
            if (IsImmunized(afflictionData.GetAfflictionType())) {
				return true;
			}
            
            int afflictionsSize = afflictionData.m_EffectsData.Count;
            if (afflictionsSize > 1) {
				for(int i = 0; i < afflictionsSize; ++i) {
                    AfflictionType afflictionType = afflictionData.m_EffectsData[i].GetAfflictionType();
                    if (IsImmunized(afflictionType)) {
                        return true;
                    }
                }
			}
            
			return false;
        }

        public bool IsImmunized(AfflictionType afflictionType) {
            return !m_afflictionLiabilitiesComponent.IsLiableTo(afflictionType);
        }

        public void Afflict(AfflictionData afflictionData, StatsComponent sourceStats, ActionFormReport sourceActionFormReport, MightyActionTrackingMarkers sourceActionTrackingMarkers, ushort sourceId) {
            if (IsImmunized(afflictionData)) {
                return;
            }

            // The data goes to the manager for its own type, not the types of its individual
            // effects.
            m_afflictionManagers[(int) afflictionData.GetAfflictionType()].StartAffliction(this.character, afflictionData, sourceStats, sourceActionFormReport, sourceActionTrackingMarkers, sourceId);
        }
        
        /// <summary>
        /// Sends the data to the manager for the chosen effect's type, not the data's own type. No
        /// immunity check is made on this path. It returns the started instance.
        /// afflictionEffectDataIndex must be a valid index into m_EffectsData.
        /// </summary>
        public IAffliction Afflict(AfflictionData afflictionData, StatsComponent sourceStats, ActionFormReport sourceActionFormReport, MightyActionTrackingMarkers sourceActionTrackingMarkers, ushort sourceId, int afflictionEffectDataIndex) {
			AfflictionEffectData afflictionEffectData = afflictionData.m_EffectsData[afflictionEffectDataIndex];
			return m_afflictionManagers[(int) afflictionEffectData.GetAfflictionType()].StartAffliction(this.character, afflictionData, sourceStats, sourceActionFormReport, sourceActionTrackingMarkers, sourceId, afflictionEffectDataIndex);
		}

        /// <summary>
        /// Only the cosmetics are stopped. Instances stay in their lists.
        /// </summary>
        public void StopAfflictionCosmetics() {
            for (int i = 0; i < m_afflictionManagers.Length; i++) {
                m_afflictionManagers[i].StopCosmetics(this.character);
            }
        }

        /// <summary>
        /// Only instances created after this call receive the watcher.
        /// </summary>
        public void RegisterAlterationStartedWatcher(OnAlterationStarted watcher) {
            this.m_AlterationStartedWatchers.Add(watcher);
        }
		
		public void RegisterAlterationStoppedWatcher(OnAlterationStopped watcher) {
            this.m_AlterationStoppedWatchers.Add(watcher);
        }
        #endregion Public

        #region Internal
        /// <summary>
        /// Owns the instance list for one AfflictionType slot, and reads the watcher lists of the
        /// component that created it.
        /// </summary>
        private sealed class CharacterAfflictionManager {
			
            private List<IAffliction> m_Afflictions = new List<IAffliction>();
			
			private CharacterAfflictionComponent m_AfflictionComponentRef;

        	#region Ctor
			public CharacterAfflictionManager(CharacterAfflictionComponent afflictionComponentRef) {
				this.m_AfflictionComponentRef = afflictionComponentRef;
			}
        	#endregion Ctor
			
            /// <summary>
            /// Start is called in both cases, so a matching instance is started again with the new
            /// source arguments rather than duplicated.
            /// </summary>
            public IAffliction StartAffliction(GameCharacter character, AfflictionData afflictionData, StatsComponent sourceStats, ActionFormReport sourceActionFormReport, MightyActionTrackingMarkers sourceActionTrackingMarkers, ushort sourceId) {
                IAffliction affliction = FindAfflictionInstance(afflictionData, sourceId);

                if (affliction == null) {
                    affliction = afflictionData.GenerateAffliction();
                    m_Afflictions.Add(affliction);
					// Watchers are attached only when the instance is created, so watchers
					// registered afterwards never reach existing afflictions. The indexed overload
					// below attaches watchers the same way.
					RegisterAfflictionWatcher(affliction);
                }

                affliction.Start(character, sourceStats, sourceActionFormReport, sourceActionTrackingMarkers, sourceId);
                return affliction;
            }
            
            public IAffliction StartAffliction(GameCharacter character, AfflictionData afflictionData, StatsComponent sourceStats, ActionFormReport sourceActionFormReport, MightyActionTrackingMarkers sourceActionTrackingMarkers, ushort sourceId, int afflictionEffectDataIndex) {
                IAffliction affliction = FindAfflictionInstance(afflictionData, sourceId, afflictionEffectDataIndex);
                if (affliction == null) {
					AfflictionEffectData afflictionEffectData = afflictionData.m_EffectsData[afflictionEffectDataIndex];
					affliction = afflictionEffectData.GenerateAffliction(afflictionData);
					m_Afflictions.Add(affliction);
					RegisterAfflictionWatcher(affliction);
				}

                affliction.Start(character, sourceStats, sourceActionFormReport, sourceActionTrackingMarkers, sourceId);
                return affliction;
            }

            /// <summary>
            /// An instance matches only if it shares the same data. For composed data, the first
            /// such instance matches whatever the source is. Otherwise the first effect decides: if
            /// it is source-specific, the source must also match. Example: a source-specific effect
            /// applied by sources 3 and 5 yields two instances; a non-specific one yields a single
            /// shared instance.
            /// </summary>
            public IAffliction FindAfflictionInstance(AfflictionData afflictionData, ushort sourceId) {
                int size = m_Afflictions.Count;
                for (int i = 0; i < size; ++i) {
                    IAffliction affliction = m_Afflictions[i];
                    
                    if (!affliction.IsSharingSameData(afflictionData)) {
                        continue;
                    }
                    
					if (afflictionData.IsComposedAffliction()) {
						return affliction;
					} else {
						AfflictionEffectData afflictionEffectData = afflictionData.m_EffectsData[0];
						if (!afflictionEffectData.m_IsSourceSpecific || affliction.IsSharingSameSource(sourceId)) {
							return affliction;
						}
					}
                }

                return null;
            }

			/// <summary>
			/// Unlike the overload above, this one reads source-specificity from the given effect
			/// index and has no composed-data shortcut.
			/// </summary>
			public IAffliction FindAfflictionInstance(AfflictionData afflictionData, ushort sourceId, int afflictionEffectDataIndex) {
                int size = m_Afflictions.Count;
                for (int i = 0; i < size; ++i) {
                    IAffliction affliction = m_Afflictions[i];
                    
                    if (!affliction.IsSharingSameData(afflictionData)) {
                        continue;
                    }
                    
                    AfflictionEffectData afflictionEffectData = afflictionData.m_EffectsData[afflictionEffectDataIndex];
                    if (!afflictionEffectData.m_IsSourceSpecific || affliction.IsSharingSameSource(sourceId)) {
                        return affliction;
                    }
                }

                return null;
            }

            public void Reset() {
                int size = m_Afflictions.Count;
                for (int i = 0; i < size; ++i) {
                    IAffliction affliction = m_Afflictions[i];
                    affliction.Reset();
                }
            }

            /// <summary>
            /// Walks the list backwards so that RemoveAt does not shift entries not yet visited.
            /// Each instance is updated and then checked, so it is removed in the same pass in
            /// which it becomes inactive.
            /// </summary>
            public void Update(GameCharacter character) {
                int size = m_Afflictions.Count;
                for (int i = size - 1; i >= 0; --i) {
                    IAffliction affliction = m_Afflictions[i];
                    affliction.Update(character);

                    if (!affliction.IsActive()) {
                        m_Afflictions.RemoveAt(i);
                    }
                }
            }

            public void StopCosmetics(GameCharacter character) {
                int size = m_Afflictions.Count;
                for (int i = 0; i < size; i++) {
                    m_Afflictions[i].StopCosmetics(character);
                }
            }

            /// <summary>
            /// The list being non-empty is enough, even for an instance that has been started but
            /// not yet updated.
            /// </summary>
            public bool HasRunningAffliction() {
                return m_Afflictions.Count > 0;
            }
			
			/// <summary>
			/// Copies the component's current watcher lists into the instance, started watchers
			/// first and then stopped watchers.
			/// </summary>
			private void RegisterAfflictionWatcher(IAffliction affliction) {
				int size = this.m_AfflictionComponentRef.m_AlterationStartedWatchers.Count;
				for(int i = 0; i < size; i++) {
					affliction.RegisterAlterationStartedWatcher(this.m_AfflictionComponentRef.m_AlterationStartedWatchers[i]);
				}
				size = this.m_AfflictionComponentRef.m_AlterationStoppedWatchers.Count;
				for(int i = 0; i < size; i++) {
					affliction.RegisterAlterationStoppedWatcher(this.m_AfflictionComponentRef.m_AlterationStoppedWatchers[i]);
				}
			}
		}
		#endregion Internal
    }
}
