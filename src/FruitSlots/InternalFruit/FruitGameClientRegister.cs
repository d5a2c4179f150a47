/*
 * Start stores a new FruitGameClient in the global model under "GameClientHandler", as an object
 * separate from FruitGameClient.Instance.
 */
using UnityEngine;
using org.ElvoMex.Core;

// ReSharper disable IdentifierTypo
// ReSharper disable InconsistentNaming
namespace FruitSlots.InternalFruit
{
    public class FruitGameClientRegister : MonoBehaviour
    {
        void Start()
        {
            Settings.GlobalModel.Set("GameClientHandler", new FruitGameClient());
        }
    }
}
