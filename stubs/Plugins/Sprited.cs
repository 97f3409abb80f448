// Stand-in for the sprited plug-in: only its namespace is named by the game (LevelButton.cs), nothing in it is used.
namespace sprited
{
    internal static class SpritedNamespace
    {
    }
}
