namespace RocketGame.ScreenEffect
{
    // Named only by using directives; none of its types is in the repository.
    internal static class NamespaceAnchor
    {
    }
}
