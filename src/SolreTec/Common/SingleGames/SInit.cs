using org.ElvoMex.Core.Model;

namespace SolreTec.Common.SingleGames
{
    // Requests the game info (again after a failure) and goes to "Ready" once it is applied and the game is ready.
    public abstract class SInit : AMainState
    {
        private readonly DynamicModel _model;

        protected SInit(DynamicModel model)
        {
            _model = model;
            AddEnter(() => InfoRequested = InfoApplied = false);
            AddLoop(CheckInfo, 0.5f);
        }

        public override string StateName => "Init";

        protected override DynamicModel Model => _model;

        protected bool InfoApplied { get; set; }

        protected bool InfoRequested { get; set; }

        public abstract void RequestGameInfo();

        public abstract bool CheckGameReady();

        private void CheckInfo()
        {
            if (!InfoRequested)
            {
                InfoRequested = true;
                RequestGameInfo();
            }
            else if (InfoApplied && CheckGameReady())
            {
                Parent.Change("Ready");
            }
        }
    }
}
