/*
 * Builds a character's look and, optionally, its equipment record from gear descriptions. Awake
 * creates the visual component through an overridable hook, and creates the equipment component
 * only when HasEquipment is true. Equipping loads a StuffVisual asset by the gear's visual GUID.
 * It puts its mesh on the visual component in the slot the asset names, sets the weapon type for
 * main-hand items, and mirrors the change into the equipment component when there is one.
 */
using Rendavio;

namespace WelroLor
{
    public abstract class BaseCharacter : MonoBehaviourExtended
    {
        protected CharacterVisualComponent m_characterVisual;
        protected CharacterEquipmentComponent m_characterEquipment;

        public abstract bool HasShadow { get; }
        public abstract bool HasEquipment { get; }
        public abstract UnityEngine.Material CharacterMaterial { get; }


        public CharacterVisualComponent VisualComponent { get { return m_characterVisual; } }
        public CharacterEquipmentComponent EquipmentComponent { get { return m_characterEquipment; } }

        public virtual void Awake()
        {
            // Runs before the HasEquipment check, so overrides of CreateVisualComponent cannot
            // rely on m_characterEquipment existing yet.
            CreateVisualComponent();

            if( HasEquipment )
            {
                m_characterEquipment = new CharacterEquipmentComponent( this );
            }
        }

        protected virtual void CreateVisualComponent()
        {
            m_characterVisual = new CharacterVisualComponent( this );
        }

        /// <summary>
        /// A gear with a null or empty visual GUID is skipped entirely: no mesh is shown and no
        /// equipment entry is recorded.
        /// </summary>
        public void EquipStuff( Gear desc )
        {
            var visualGUID = desc.VisualGUID;

            if( null == visualGUID || visualGUID == string.Empty )
            {
                return;
            }

            var stuffVisual = StuffVisual.LoadStuffVisual( visualGUID );

            // The slot comes from the loaded visual asset, not from the gear itself.
            var slot = stuffVisual.m_gearSlot;
            EquipStuff( slot, stuffVisual.m_mesh );

            if( GearSlot.MainHand == slot )
            {
                OnWeaponEquipped( stuffVisual );
            }

            if( HasEquipment )
            {
                m_characterEquipment.EquipStuff( slot, desc );
            }
        }

        /// <summary>
        /// Array index i stands for slot i + 1, so index 0 is the first slot after value 0. A null
        /// entry clears that slot instead of leaving its previous item.
        /// </summary>
        public void EquipStuff( Gear[] descs )
        {
            for( int i = 0; i < descs.Length; ++i )
            {
                if( descs[i] != null )
                {
                    EquipStuff( descs[i] );
                }
                else
                {
                    UnEquipSlot( (GearSlot)( i + 1 ) );
                }
            }
        }

        public virtual void UnEquipSlot( GearSlot gearSlot )
        {
            VisualComponent.UnEquipSlot( gearSlot );

            if( HasEquipment )
            {
                m_characterEquipment.UnEquipSlot( gearSlot );
            }
        }

        public virtual void EquipStuff( GearSlot slot, UnityEngine.GameObject stuff )
        {
            VisualComponent.EquipStuff( slot, stuff );
        }

        protected virtual void OnWeaponEquipped( StuffVisual visual )
        {
            VisualComponent.SetWeaponType( visual.m_gearType );
        }
    }
}
