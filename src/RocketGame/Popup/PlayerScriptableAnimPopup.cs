/*
 * Shows a player's jackpot popup and closes it on a timer. Show plays the open animation, sets the
 * model flag P{index}JackpotShow and makes the panel opaque. After timeAnim it plays the close
 * animation, clears the flag and starts a fade, and timeDisable later it deactivates the object.
 */
using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;


namespace RocketGame.Popup
{
  public class PlayerScriptableAnimPopup : SolreTec.Common.GameComponents.GameEvent.Popup.APlayerPopup
  {
    [UnityEngine.SerializeField] private org.ElvoMex.Tools.Anims.AnimCore.AxAnim openAnim;
    [UnityEngine.SerializeField] private org.ElvoMex.Tools.Anims.AnimCore.AxAnim closeAnim;
    [UnityEngine.SerializeField] private UnityEngine.CanvasGroup alphaEffect;
    [UnityEngine.SerializeField] private float timeAnim;
    [UnityEngine.SerializeField] private float timeDisable;

    [UnityEngine.Space]
    [UnityEngine.SerializeField] private UnityEngine.GameObject _globalJPObjects;
    [UnityEngine.SerializeField] private UnityEngine.GameObject _regularJPObjects;

    public override void Show(string title, string value, int playerIndex)
    {
      base.Show(title, value, playerIndex);
      openAnim.Play();

      Settings.Model.Set($"P{playerIndex}JackpotShow", true);

      alphaEffect.alpha = 1;
      Path = CPath.Create().Wait(timeAnim).Action(() =>
      {
        closeAnim.Play();

        Settings.Model.Set($"P{playerIndex}JackpotShow", false);

        // The fade runs on its own path over 0.75 of timeDisable, so with timeDisable 2 the alpha
        // reaches 0 after 1.5, ahead of deactivation at 2.
        CreateNewPath(false).EasingLinear(timeDisable * 0.75f, 1, 0, (f) =>
        {
          alphaEffect.alpha = f;
        });
      }).Wait(timeDisable).Action(() =>
      {
        gameObject.SetActive(false);
      });
    }
  }
}
