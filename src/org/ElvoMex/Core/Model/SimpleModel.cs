/*
 * Declares a DynamicModel subclass that adds no members of its own.
 */
namespace org.ElvoMex.Core.Model
{
    public class SimpleModel : DynamicModel
    {
    }
}
