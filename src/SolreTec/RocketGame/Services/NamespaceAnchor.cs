namespace SolreTec.RocketGame.Services
{
    // Named only by using directives; none of its types is in the repository.
    internal static class NamespaceAnchor
    {
    }
}
