/*
 * Declares a rocket-game subtype of the shared restart controller with no added members or
 * overrides.
 */
using org.ElvoMex.Core.Path;
using static org.ElvoMex.Core.Settings;
using SolreTec.Common.GameComponents;
using UnityEngine;

namespace RocketGame
{
  public class RocketRestartEventController : SolreTec.Common.GameComponents.RestartEventController
  {
  }
}
