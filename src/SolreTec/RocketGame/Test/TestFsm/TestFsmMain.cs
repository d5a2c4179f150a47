/*
 * Runs a three-state machine that moves from State1 to State2 to State3 and back to State1 at
 * random. Start builds it into the shared Settings.Fsm and starts it in State1, and Update ticks
 * it with the frame time. Each state gets two loops. One comes from StateBase, is registered with
 * 0.2, and changes state on a 50% draw. The other is the state's own, is registered with 0.1, and
 * changes state on a 30% draw.
 */
using org.ElvoMex.Core;
using org.ElvoMex.Core.FiniteStateMachine;
using UnityEngine;
using FSM = org.ElvoMex.Core.FiniteStateMachine.FSM;

namespace SolreTec.RocketGame.Test.TestFsm
{
    public class TestFsmMain : MonoBehaviour
    {
        private void Start()
        {
            Settings.Fsm = new FSM();

            Settings.Fsm.Add(new State1());
            Settings.Fsm.Add(new State2());
            Settings.Fsm.Add(new State3());

            // The name passed here must match the StateName of an added state, which each class
            // builds with nameof, so all three states are added first.
            Settings.Fsm.Start(nameof(State1));
        }

        private void Update()
        {
            // The null-conditional call skips ticking while Settings.Fsm is unset.
            Settings.Fsm?.DoUpdate(Time.deltaTime);
        }
    }

    public abstract class StateBase : FSMState
    {
        protected  StateBase()
        {
            AddLoop(Loop, 0.2f);
        }

        private void Loop()
        {
            // Random.Range with int arguments excludes the upper bound, so it yields 0 to 99, and
            // the 50 values below 50 give a 50% chance.
            ApplyLoop(Random.Range(0, 100) < 50);
        }

        protected abstract void ApplyLoop(bool changeState);
    }
    
    public class State1 : StateBase
    {
        public override string StateName => nameof(State1);

        public State1()
        {
            AddLoop(TryChangeState, 0.1f);
        }

        protected override void ApplyLoop(bool changeState)
        {
            if (changeState)
            {
                Parent.Change(nameof(State2));
            }
        }
        
        private void TryChangeState()
        {
            // Draws 0 to 99, and the 30 values below 30 give a 30% chance of moving on.
            if(Random.Range(0, 100) < 30)
                Parent.Change(nameof(State2));
        }
    }
    
    public class State2 : StateBase
    {
        public override string StateName => nameof(State2);
        
        public State2()
        {
            AddLoop(TryChangeState, 0.1f);
        }
        
        protected override void ApplyLoop(bool changeState)
        {
            if (changeState)
            {
                Parent.Change(nameof(State3));
            }
        }
        
        private void TryChangeState()
        {
            if(Random.Range(0, 100) < 30)
                Parent.Change(nameof(State3));
        }
    }
    
    public class State3 : StateBase
    {
        public override string StateName => nameof(State3);
        
        public State3()
        {
            AddLoop(TryChangeState, 0.1f);
        }
        
        protected override void ApplyLoop(bool changeState)
        {
            if (changeState)
            {
                Parent.Change(nameof(State1));
            }
        }

        private void TryChangeState()
        {
            if(Random.Range(0, 100) < 30)
                Parent.Change(nameof(State1));
        }
    }
}
