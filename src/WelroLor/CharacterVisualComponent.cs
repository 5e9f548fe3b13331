/*
 * Manages a character's look. It holds the animator, a per-character copy of the character
 * material, the renderer list, and one GameObject per gear slot. Each slot is found as a child
 * transform named after the GearSlot enum value. Attachment slots get a fresh instance parented to
 * a hand bone. Armor slots swap the mesh on the skinned renderer already in the slot. Gear
 * renderers are added to and removed from m_renderers as gear changes, so later loops over that
 * list, such as enabling or fading, reach the current equipment.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace WelroLor
{
    public class CharacterVisualComponent : CharacterBaseComponent
    {
        /// <summary>
        /// Animator parameter names: WeaponType is a float parameter, Spawn is a trigger.
        /// </summary>
        protected static class CharacterTriggers
        {
            public static readonly string WeaponType = "WeaponType";
            public static readonly string Spawn = "Spawn";
        }

        protected Material m_material = null;

        protected Animator m_animator;
        protected List<Renderer> m_renderers;

        private static readonly string MAIN_HAND_BONE = "Bip001/Bip001 Prop1";
        private static readonly string OFF_HAND_BONE = "Bip001/Bip001 Prop2";

        protected int m_currentWeaponType;

        protected Dictionary<GearSlot, GameObject> m_visualEquipment;

        protected Transform m_mainHandTransform = null;

        public CharacterVisualComponent(BaseCharacter character) : base(character)
        {
            m_animator = character.GetComponentInChildren<Animator>();

            m_renderers = new List<Renderer>(character.GetComponentsInChildren<Renderer>());

            // new Material copies the character material, so setting this instance on renderers
            // does not change other characters that share the source.
            m_material = new Material(character.CharacterMaterial);

            m_mainHandTransform = m_animator.transform.Find(MAIN_HAND_BONE);

            m_visualEquipment = new Dictionary<GearSlot, GameObject>();
            // Every GearSlot value from 0 to 8 gets a key, even when no matching child exists.
            // ContainsKey in EquipStuff is therefore false only for values outside that range.
            for (int i = 0; i < 9; ++i)
            {
                GearSlot currentSlot = (GearSlot)i;
                Transform slotTransform = transform.Find(Enum.GetName(typeof(GearSlot), currentSlot));
                if (slotTransform != null)
                {
                    m_visualEquipment[currentSlot] = slotTransform.gameObject;
                }
                else
                {
                    m_visualEquipment[currentSlot] = null;
                }
            }
        }

        public Dictionary<GearSlot, GameObject> VisualEquipment
        {
            get { return m_visualEquipment; }
        }

        public Transform MainHandTransform
        {
            get { return m_mainHandTransform; }
        }

        /// <summary>
        /// Slots without a key are ignored silently. Known slots are sent to the attachment or
        /// armor path according to GearSystemData.
        /// </summary>
        public void EquipStuff(GearSlot slot, GameObject objectToEquip)
        {
            if (m_visualEquipment.ContainsKey(slot))
            {
                if (GearSystemData.IsAttachmentSlot(slot)) // If this is an attachment, it will be instantiated (to keep a reference on it)
                {
                    EquipAttachment(slot, objectToEquip);
                }
                else // If this is an armor piece, this visual is destroyed, and an other one is loaded
                {
                    EquipArmor(slot, objectToEquip);
                }
            }
        }


        /// <summary>
        /// The renderer is removed from the list before the object is destroyed, so later loops do
        /// not reach a destroyed renderer.
        /// </summary>
        public void UnEquipSlot(GearSlot gearSlot)
        {
            //we are detaching the attachment object from our visual component
            GameObject currentAttachment = m_visualEquipment[gearSlot];
            if (currentAttachment != null)
            {
                m_renderers.Remove(currentAttachment.GetComponent<Renderer>());
            }

            UnityEngine.Object.Destroy(currentAttachment);

            m_visualEquipment[gearSlot] = null;
        }

        /// <summary>
        /// Replaces whatever is in the slot. The old instance's renderer leaves m_renderers before
        /// the old instance is destroyed. The new instance is parented with worldPositionStays
        /// false and then placed at the bone origin.
        /// </summary>
        private void EquipAttachment(GearSlot slot, GameObject refObjectToEquip)
        {
            //Equipping attachment can forget the previous entry since a new one will replace it all the time
            GameObject oldGear = m_visualEquipment[slot];
            if (oldGear != null)
            {
                m_renderers.Remove(oldGear.GetComponent<Renderer>());
                UnityEngine.Object.Destroy(oldGear);
            }

            // Instantiate the new gear and put it on the right bone
            GameObject newGear = UnityEngine.Object.Instantiate(refObjectToEquip);

            Transform bone;
            // MainHand uses the bone cached in the constructor. Every other attachment slot goes
            // to the off hand bone.
            if (slot == GearSlot.MainHand)
            {
                bone = MainHandTransform;
            }
            else
            {
                // The off hand bone is looked up from the animator, like the main hand bone.
                bone = m_animator.transform.Find(OFF_HAND_BONE);
            }

            // The gear must have a Renderer at its root. It joins m_renderers so fades and
            // enabling apply to it too, and it is removed from the list when the gear is destroyed.
            Renderer newGearRenderer = newGear.GetComponent<Renderer>();
            newGearRenderer.sharedMaterial = m_material;
            m_renderers.Add(newGearRenderer);
            Transform newGearTransform = newGear.transform;
            newGearTransform.SetParent(bone, false);
            newGearTransform.localRotation = Quaternion.Euler(90, 0, 0);
            newGearTransform.localPosition = Vector3.zero;
            m_visualEquipment[slot] = newGear;
        }


        /// <summary>
        /// Keeps the slot's existing SkinnedMeshRenderer and swaps only its mesh and material, so
        /// the renderer's bone setup on the character stays in use. It throws if the reference is
        /// null, if the slot object is missing, or if either side lacks a skinned renderer.
        /// </summary>
        private void EquipArmor(GearSlot slot, GameObject refObjectToEquip)
        {
            if (null == refObjectToEquip)
            {
                throw new System.ArgumentNullException("refObjectToEquip", "refObjectToEquip is null for slot" + slot.ToString());
            }

            if (null == m_visualEquipment[slot])
            {
                throw new System.Exception("m_visualEquipment has a null element for slot" + slot.ToString());
            }

            SkinnedMeshRenderer currentSkinnedMeshRenderer = m_visualEquipment[slot].GetComponent<SkinnedMeshRenderer>();
            if (null == currentSkinnedMeshRenderer)
            {
                throw new System.Exception("No SkinnedMeshRenderer on  " + m_visualEquipment[slot].name);
            }

            SkinnedMeshRenderer refSkinnedMeshRenderer = refObjectToEquip.GetComponentInChildren<SkinnedMeshRenderer>();
            if (null == refSkinnedMeshRenderer)
            {
                throw new System.Exception("No SkinnedMeshRenderer on object " + refObjectToEquip.name);
            }

            currentSkinnedMeshRenderer.sharedMesh = refSkinnedMeshRenderer.sharedMesh;
            currentSkinnedMeshRenderer.sharedMaterial = m_material;
        }

        /// <summary>
        /// The gear type is mapped to a playstyle enum, and its integer value is sent to the
        /// animator as a float.
        /// </summary>
        public void SetWeaponType(GearType m_weaponType)
        {
            m_currentWeaponType = (int)GearSystemData.GetPlaystyleFromGearType(m_weaponType);
            SetAnimatorWeaponType();
        }

        public void SetAnimatorWeaponType()
        {
            m_animator.SetFloat(CharacterTriggers.WeaponType, m_currentWeaponType);
        }

        /// <summary>
        /// The weapon type is written again before the trigger, so the spawn animation starts with
        /// the current weapon type parameter.
        /// </summary>
        public void StartSpawn()
        {
            SetAnimatorWeaponType();
            m_animator.SetTrigger(CharacterTriggers.Spawn);
        }
    }
}
