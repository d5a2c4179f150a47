using org.ElvoMex.Core;
using ZalmeNo.Internal.Proto.Stellar;

namespace SolreTec.Common.GameComponents
{
    // A restart game event makes the main FSM start over after the round (CommonUtils.GetReloadStateName).
    public class RestartEventController : Binder
    {
        protected override void BindOnStart()
        {
            base.BindOnStart();
            AutoBind<PGameEvent>("OnGameEvent", OnGameEvent);
        }

        private void OnGameEvent(PGameEvent ev)
        {
            if (ev.Restart != null)
            {
                CommonUtils.RequestReload();
            }
        }
    }
}
