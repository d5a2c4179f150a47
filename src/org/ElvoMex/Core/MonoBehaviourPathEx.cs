namespace org.ElvoMex.Core
{
    // Path, AddOne and AddLoop of MonoBehaviourTool, all driven from Update.
    public class MonoBehaviourPathEx : MonoBehaviourTool
    {
    }
}
