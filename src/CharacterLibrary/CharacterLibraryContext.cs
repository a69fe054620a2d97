/*
 * Named contexts in which the character library is opened.
 */
namespace ELLEDEX.CharacterCreation.CharacterLibrary
{
    public enum CharacterLibraryContext
    {
        TestScene,
        MainMenu,
        CoopStarter
    }
}
