/*
 * The choice of server list for the best-server search: Main or Test.
 */
namespace SolreTec.Common.Internal.Client
{
    public enum UrlType
    {
        Main,
        Test
    }
}
