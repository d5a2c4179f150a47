/*
 * Static state shared across the process: a model and a global model, both starting as new
 * SimpleModels and both replaceable, and the main FSM; Invoke raises the event through Model's
 * event manager, not through GlobalModel's.
 */
using org.ElvoMex.Core.FiniteStateMachine;
using org.ElvoMex.Core.Model;

namespace org.ElvoMex.Core
{
    public static class Settings
    {
        public static DynamicModel Model { get; set; } = new SimpleModel();
        public static DynamicModel GlobalModel { get; set; } = new SimpleModel();
        public static FSM Fsm { get; set; }

        public static void Invoke(string eventName, params object[] args)
        {
            Model.EventManager.Invoke(eventName, args);
        }
    }
}
