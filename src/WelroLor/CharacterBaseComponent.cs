namespace WelroLor {
    /// <summary>
    /// A component adding the data required to work with a base character
    /// </summary>
    public abstract class CharacterBaseComponent : CharacterComponent {
        /// <summary>
        /// This holds the same object passed to the base constructor, typed as BaseCharacter.
        /// </summary>
        public BaseCharacter character;

        public CharacterBaseComponent(BaseCharacter character)
            : base(character) {
            this.character = character;
        }
    }
}
