/*
 * Base for character components; it copies the character's GameObject and Transform when it is
 * built, so subclasses can use them directly.
 */
using UnityEngine;

namespace WelroLor
{
    public abstract class CharacterComponent
    {
        public GameObject gameObject;
        public Transform transform;

        public CharacterComponent(BaseCharacter character)
        {
            gameObject = character.gameObject;
            transform = character.transform;
        }


    }

}
