/*
 * On scene start, registers one RocketGameClient in the global model under GameClientHandler,
 * built from the global model and the GameClient singleton, unless one is already stored there.
 */
using System;
using SolreTec.Common.Internal.Client;
using static org.ElvoMex.Core.Settings;
using SolreTec.RocketGame.InternalRocket;
using UnityEngine;

namespace SolreTec.RocketGame.InternalRocket
{
public class RocketGameClientRegister : MonoBehaviour {

    void Start()
    {
        try
        {
            var handler = GlobalModel.Get<RocketGameClient>("GameClientHandler", null);
            if (handler != null)
                return;            
        }
        catch(Exception e)
        {
            Debug.LogError(e);
        }

        GlobalModel.Set("GameClientHandler", new RocketGameClient(org.ElvoMex.Core.Settings.Model, GameClient.Instance));
    }
}
}
