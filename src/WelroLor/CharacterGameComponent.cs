/*
 * Base for components of a GameCharacter; it keeps the character typed as GameCharacter alongside
 * the cached GameObject and Transform.
 */
namespace WelroLor
{
    public abstract class CharacterGameComponent : CharacterComponent
    {
        public GameCharacter character;
        public CharacterGameComponent(GameCharacter character) : base(character)
        {
            this.character = character;
        }
    }
}
