/*
 * Declares an AxAnim subclass that adds nothing, so its SetValues does nothing.
 */
namespace org.ElvoMex.Tools.Anims
{
    public class AxScriptableAnim : AnimCore.AxAnim
    {
    }
}
