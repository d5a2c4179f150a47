using UnityEngine;
using UnityEngine.UI;
using TMPro;
using org.ElvoMex.Core;
using org.ElvoMex.Tools.Anims;
using AnimCore = org.ElvoMex.Tools.Anims.AnimCore;
using org.ElvoMex.Core.Path;
using static org.ElvoMex.Core.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using static SolreTec.GameUtils;

namespace RocketGame
{
  /// <summary>
  /// UFO reward run. It flies in, passes active seats in order, dips over each paid player's
  /// anchor, counts the shown total down, then flies out and deactivates.
  /// </summary>
  public class UFODrop : MonoBehaviourTool
  {
    [SerializeField] private RectTransform _UFOTransform;

    [Space]
    [SerializeField] private bool _addLastPos = false;
    public float SOD_FrequencyOfResponse = 1.25f;
    public float SOD_Damping = 0.5f;
    public float SOD_TimeBeforeReaction = 2.0f;
    [Header("Second Order Dynamics")]
    private SecondOrderDynamics SOD;

    [Header("Animation Options")]
    [SerializeField] private bool _startPosFromRectTransform;
    [SerializeField] private RectTransform _startPosTransform;
    public Vector3 StartPos;
    /// <summary>
    /// In RectTransform mode the referenced transforms must be assigned. Otherwise the serialized
    /// vectors are used.
    /// </summary>
    private Vector3 StartPosCorrect => _startPosFromRectTransform ? _startPosTransform.localPosition : StartPos;
    /// <summary>
    /// In vector mode StartPos is used as both the local and the world position.
    /// </summary>
    private Vector3 StartPosGlobalCorrect => _startPosFromRectTransform ? _startPosTransform.position : StartPos;

    [SerializeField] private RectTransform _startDropPosTransform;
    public Vector3 StartDropPos;
    private Vector3 StartDropPosTransform => _startPosFromRectTransform ? _startDropPosTransform.localPosition : StartDropPos;

    [Space(5)]
    public bool MoveToCenter = true;
    public float InCenterTime = 1.5f;

    [Space(5)]
    public float InTime = 0.8f;

    public AnimationCurve BetweenPlayerCurve;
    public float GivePlayersTime = 3.7f;
    public float OutTime = 0.5f;
    public float UFODipTime = 0.3f;

    [Space(5)]
    public float RayFlashTime = 0.2f;

    [Space(5)]
    public float AnchorOffsetY = 0.8f;
    public float AnchorOffsetYDip = 0.4f;

    [Header("Ray")]
    public float RayHiddenY = 0.3f;
    public float RayGlowY = 1.0f;
    [SerializeField] private float _rayMaterialStartGlow;
    [SerializeField] private float _rayMaterialEndGlow = 35f;

    public Vector3 CenterPos;
    [SerializeField] private RectTransform _centerPosTransform;
    private Vector3 CenterPosTransform => _startPosFromRectTransform ? _centerPosTransform.localPosition : CenterPos;
    [Header("References")]
    public TextMeshProUGUI ValueText;
    [SerializeField] private bool _showZeroValue = false;
    [SerializeField] private float _valueScaleOnShow = 2f;
    public Transform ValueTextContainer;
    public AnimCore.AxAnim TextFlareAnim;
    [SerializeField] private AnimCore.AxAnim _showTextAnim;
    [SerializeField] private AnimCore.AxAnim _hideTextAnim;

    [Space]
    public Image RayImage;
    public Coffee.UIExtensions.UIParticle StarsPS;
    public Coffee.UIExtensions.UIParticle CoinsPS;
    public UFOVFXPool VFXPool;

    private Transform _mainTr;
    private CPath _rewardAnimationPath;
    private CPath _flashRayPath;

    [Serializable]
    public struct UFOPlData
    {
      public uint PlayerID;
      public long Amount;

      public override string ToString()
      {
        return $"{nameof(PlayerID)}: {PlayerID}, {nameof(Amount)}: {Amount}";
      }
    }

    public UFODrop()
    {
      AddAwake(AwakeThis);
    }

    private void AwakeThis()
    {
      _mainTr = transform;
      // Falls back to the first child, so at least one child must exist.
      if (!_UFOTransform)
      {
        _UFOTransform = _mainTr.GetChild(0).GetComponent<RectTransform>();
      }
    }

    public void Init(UFOPlData[] data)
    {
      // Sorts the caller's array in place. Visit order follows PlayerID.
      Array.Sort(data, (a, b) => a.PlayerID.CompareTo(b.PlayerID));

      Log.Info("Init UFO " + string.Join("\n", data));

      // Stops a leftover count-down so it cannot overwrite the new total.
      _rewardAnimationPath?.StopPath();
      _rewardAnimationPath = null;

      Path?.StopPath();
      transform.localScale = Vector3.zero;
      gameObject.SetActive(true);
      _mainTr.localPosition = StartPosCorrect;

      // LateUpdate feeds _mainTr's world position into SOD, which drives _UFOTransform with lag
      // and tilt. Only x and y are used.
      SOD = new SecondOrderDynamics(SOD_FrequencyOfResponse, SOD_Damping, SOD_TimeBeforeReaction, _mainTr.position);
      SOD.target = _UFOTransform;

      // Coins keep their world position and draw behind siblings while detached. LateUpdate keeps
      // them on the UFO, and the exit step reparents them.
      CoinsPS.transform.SetParent(transform.parent, true);
      CoinsPS.transform.SetAsFirstSibling();

      // Only visited players' amounts are subtracted. The amount of a skipped player (inactive or
      // without an anchor) remains and is counted down at exit.
      long rewardRemainingForPlayers = data.Sum(a => a.Amount);

      SetValueText(rewardRemainingForPlayers);
      TextFlareAnim.ResetThis();

      Model.EventManager.Invoke("OnSoundManagerPlay","ufo_in");
      Path = CPath.Create();

      if (MoveToCenter)
      {
        AddMoveToCenterAnimation();
      }
      else
      {
        AddShowOnDropPositionAnimation();
      }

      Path.Wait(0.5f);

      List<int> playerIndices = Model.Get<List<int>>("ActivePlayerIndexes") ?? new List<int>();
      playerIndices.Sort();
      int totalActivePlayers = playerIndices.Count;

      // Time is per seat, not per paid player. With 3.7 s and 4 seats, each seat takes 0.925 s,
      // and a first move to seat 2 from -1 takes 2.775 s.
      float timePerPlayer = GivePlayersTime / Math.Max(totalActivePlayers, 1);
      // The dip time is split over all entries. With 0.3 s and 2 entries, the down and up moves
      // take 0.075 s each.
      float halfDipTimePerPlayer = UFODipTime * 0.5f / data.Length;

      // Starting at -1 makes the first move span playerIndex + 1 seat slots.
      int lastMovedPlayerIndex = -1;

      foreach (UFOPlData playerData in data)
      {
        int playerIndex = (int)playerData.PlayerID;
        if (!playerIndices.Contains(playerIndex)) continue;

        Transform anchor = Model.Get<Transform>(string.Format("P{0}Anchor", playerData.PlayerID));
        if (anchor == null) continue;

        int playerIndexInTotalPlayers = playerIndices.IndexOf(playerIndex);
        AddMoveToPlayerAnimation(playerData, anchor, timePerPlayer, halfDipTimePerPlayer, playerIndexInTotalPlayers, lastMovedPlayerIndex, rewardRemainingForPlayers);
        rewardRemainingForPlayers -= playerData.Amount;

        lastMovedPlayerIndex = playerIndexInTotalPlayers;
      }

      int lastPlayerIndexInTotalPlayers = totalActivePlayers - 1;

      // If the last paid seat is not the last active seat, the UFO continues on to the last seat.
      if (totalActivePlayers > 0 && lastMovedPlayerIndex < lastPlayerIndexInTotalPlayers)
      {
        int lastPlayerIndexInGame = playerIndices[lastPlayerIndexInTotalPlayers];

        Transform anchor = Model.Get<Transform>(string.Format("P{0}Anchor", lastPlayerIndexInGame));
        if (anchor)
        {
          AddMoveToLastPlayerAnimation(anchor, timePerPlayer, lastPlayerIndexInTotalPlayers, lastMovedPlayerIndex);
        }
      }

      // This leg's duration uses the same seat span as the last-player leg, so with both it takes
      // that time again.
      if (_addLastPos)
      {
        AddLastPositionAnimation(timePerPlayer, lastPlayerIndexInTotalPlayers, lastMovedPlayerIndex);
      }

      AddExitAnimation(rewardRemainingForPlayers);
    }

    private void AddMoveToCenterAnimation()
    {
      Path.EasingLinear(InTime, 0, 1f, t =>
      {
        _mainTr.localScale = new Vector3(t, t, t);
        StarsPS.scale = t;
        _mainTr.localPosition = Vector3.Lerp(StartPosCorrect, CenterPosTransform, t);
      })
      .Action(() =>
      {
        Model.EventManager.Invoke("OnSoundManagerLoop", "ufo_idle");
        TextFlareAnim.Play();
      })
        .EasingCubicEaseOut(InCenterTime * 0.6f, 0, 1f, t =>
            {
              float currentScale = Mathf.Lerp(1f, _valueScaleOnShow, t);
              ValueTextContainer.localScale = new Vector3(currentScale, currentScale, currentScale);
            })
            .Action(() =>
            {
              Model.EventManager.Invoke("OnSoundManagerPlay", "ufo_ready");
            })
            .EasingCubicEaseIn(InCenterTime * 0.4f, 0, 1f, t =>
            {
              float currentScale = Mathf.Lerp(_valueScaleOnShow, 1f, t);
              ValueTextContainer.localScale = new Vector3(currentScale, currentScale, currentScale);
            })
            .EasingLinear(InTime * 0.7f, 0, 1f, t =>
      {
        _mainTr.localPosition = Vector3.Lerp(CenterPosTransform, StartDropPosTransform, t);
      });
    }

    private void AddShowOnDropPositionAnimation()
    {
      Path.EasingLinear(InTime, 0, 1f, t =>
          {
            _mainTr.localScale = new Vector3(t, t, t);
            StarsPS.scale = t;
            _mainTr.localPosition = Vector3.Lerp(StartPosCorrect, StartDropPosTransform, t);
          })
      .Action(() =>
      {
        Model.EventManager.Invoke("OnSoundManagerLoop", "ufo_idle");
      });
    }

    /// <summary>
    /// Positions are read inside Actions, so anchors are sampled when each step runs, not when the
    /// path is built.
    /// </summary>
    private void AddMoveToPlayerAnimation(UFOPlData playerData, Transform anchor, float timePerPlayer, float dipTime, int playerIndex, int lastMovedPlayerIndex, long rewardRemainingForPlayers)
    {
      Vector3 startLerpPos = Vector3.zero;
      Vector3 endLerpPos = Vector3.zero;

      Path
      .Action(() =>
      {
        startLerpPos = _mainTr.position;
        Vector3 anchorPosition = anchor.position;
        endLerpPos = new Vector3(anchorPosition.x, anchorPosition.y + AnchorOffsetY, anchorPosition.z);
      })
      .EasingLinear(timePerPlayer * (playerIndex - lastMovedPlayerIndex), 0, 1f, t =>
      {
        float ct = BetweenPlayerCurve.Evaluate(t);
        _mainTr.position = Vector3.Lerp(startLerpPos, endLerpPos, ct);
      })
      .Action(() =>
      {
        startLerpPos = endLerpPos;
        Vector3 anchorPosition = anchor.position;
        endLerpPos = new Vector3(anchorPosition.x, anchorPosition.y + AnchorOffsetYDip, anchorPosition.z);

        CoinsPS.Play();
        ShowFlashRayAnimation(RayFlashTime);

        UFODropVFX vfx = VFXPool.GetItem();
        vfx.transform.position = anchorPosition;
        vfx.Init(playerData.PlayerID, "+" + GetFormattedValueString(playerData.Amount));
      })
      .EasingCubicEaseOut(dipTime, 0, 1f, t =>
      {
        _mainTr.position = Vector3.Lerp(startLerpPos, endLerpPos, t);
      })
      .Action(() =>
      {
        startLerpPos = endLerpPos;
        Vector3 anchorPosition = anchor.position;
        endLerpPos = new Vector3(anchorPosition.x, anchorPosition.y + AnchorOffsetY, anchorPosition.z);
      })
      .EasingCubicEaseIn(dipTime, 0, 1f, t =>
      {
        _mainTr.position = Vector3.Lerp(startLerpPos, endLerpPos, t);
      })
      .Action(() =>
      {
        // The count-down runs on its own path over timePerPlayer while the main path moves on.
        AddRewardAnimation(timePerPlayer, rewardRemainingForPlayers, rewardRemainingForPlayers - playerData.Amount);
      });
    }

    private void AddRewardAnimation(float time, long from, long to)
    {
      // Only one count-down runs at a time. Starting one stops the previous before it reaches its
      // end value.
      _rewardAnimationPath?.StopPath();
      _rewardAnimationPath = CreateNewPath(false).EasingLinear(time, from, to, progress =>
      {
        // Floors the interpolated value. Counting 1000 to 600, halfway shows 800.
        long currentValue = (long)Mathf.Floor(progress);
        SetValueText(currentValue);
      });
    }

    private void AddMoveToLastPlayerAnimation(Transform anchor, float timePerPlayer, int lastPlayerIndex, int lastMovedPlayerIndex)
    {
      Vector3 startLerpPos = Vector3.zero;
      Vector3 endLerpPos = Vector3.zero;

      Path
      .Action(() =>
      {
        startLerpPos = _mainTr.position;
        Vector3 anchorPosition = anchor.position;
        endLerpPos = new Vector3(anchorPosition.x, anchorPosition.y + AnchorOffsetY, anchorPosition.z);
      })
      .EasingLinear(timePerPlayer * (lastPlayerIndex - lastMovedPlayerIndex), 0, 1f, t =>
      {
        _mainTr.position = Vector3.Lerp(startLerpPos, endLerpPos, t);
      });
    }

    private void AddLastPositionAnimation(float timePerPlayer, int lastPlayerIndex, int lastMovedPlayerIndex)
    {
      // Captured when the path is built, not when the step runs.
      Vector3 anchor = StartPosGlobalCorrect;
      Vector3 startLerpPos = Vector3.zero;
      Vector3 endLerpPos = Vector3.zero;

      Path
      .Action(() =>
      {
        startLerpPos = _mainTr.position;
        endLerpPos = new Vector3(anchor.x, anchor.y + AnchorOffsetY, anchor.z);
      })
      .EasingLinear(timePerPlayer * (lastPlayerIndex - lastMovedPlayerIndex), 0, 1f, t =>
      {
        _mainTr.position = Vector3.Lerp(startLerpPos, endLerpPos, t);
      });
    }

    private void AddExitAnimation(long rewardRemainingForPlayers)
    {
      Vector3 lastPos = Vector3.zero;
      Path
      .Action(() =>
      {
        Model.EventManager.Invoke("OnSoundManagerStop", "ufo_idle");
        Model.EventManager.Invoke("OnSoundManagerPlay", "ufo_out");
        lastPos = _mainTr.localPosition;
      })
      .EasingLinear(OutTime, 0, 1f, t =>
      {
        _mainTr.localPosition = Vector3.Lerp(lastPos, StartPosCorrect, t);
        float star_sizes = 1.0f - t;
        StarsPS.scale = star_sizes;
        _mainTr.localScale = new Vector3(star_sizes, star_sizes, star_sizes);

        // The multiplier 2 takes the text to 0 at t = 0.5. For 500, t = 0.25 shows 250.
        if (rewardRemainingForPlayers > 0)
        {
          const float hideValueTextMultiplier = 2;
          long currentValue = (long)Mathf.Floor(rewardRemainingForPlayers * Mathf.Clamp01(1 - t * hideValueTextMultiplier));
          SetValueText(currentValue);
        }
      })
      .Wait(2f)
      .Action(() =>
      {
        _rewardAnimationPath?.StopPath();
        _rewardAnimationPath = null;

        // Reparents the coins back under the UFO before the object is deactivated.
        CoinsPS.transform.SetParent(_UFOTransform);
        gameObject.SetActive(false);
      });
    }

    private void ShowFlashRayAnimation(float flashTime)
    {
      float halfOfFlashTime = flashTime * 0.5f;
      _flashRayPath?.StopPath();
      _flashRayPath =
      CreateNewPath(false)
      .Action(()=>
      {
        Model.EventManager.Invoke("OnSoundManagerPlay","ufo_shot");
        
      }).EasingLinear(halfOfFlashTime, 0, 1f, progress =>
      {
        // Quintic ease-out. A progress of 0.5 gives 0.969, so the ray flares almost at once.
        float squarifyProgress = 1.0f - Mathf.Pow(1.0f - progress, 5);
        RayImage.material.SetFloat("_Glow", Mathf.Lerp(_rayMaterialStartGlow, _rayMaterialEndGlow, squarifyProgress));
        RayImage.transform.localScale = new Vector3(1f, Mathf.Lerp(RayHiddenY, RayGlowY, squarifyProgress), 1f);
      })
      .EasingLinear(halfOfFlashTime, 0, 1f, progress =>
      {
        // Cubic ease-in. A progress of 0.5 gives 0.125, so the ray stays bright and then drops.
        float cubicProgress = Mathf.Pow(progress, 3);
        RayImage.material.SetFloat("_Glow", Mathf.Lerp(_rayMaterialEndGlow, _rayMaterialStartGlow, cubicProgress));
        RayImage.transform.localScale = new Vector3(1f, Mathf.Lerp(RayGlowY, RayHiddenY, cubicProgress), 1f);
      });
    }

    private bool _isValueShowing;

    private void SetValueText(long value)
    {
      // Values of 0 or below count as hidden for the animations. With _showZeroValue the number is
      // still written.
      bool isShouldShow = value > 0;

      ValueText.text = (isShouldShow || _showZeroValue) ? SolreTec.GameUtils.GetFormattedValueString(value) : string.Empty;

      // Animations fire only on transitions. _isValueShowing starts false, so the first positive
      // value plays the show animation.
      if (_isValueShowing != isShouldShow)
      {
        _isValueShowing = isShouldShow;

        if (_isValueShowing)
        {
          if (_hideTextAnim)
          {
            _hideTextAnim.Stop();
          }

          if (_showTextAnim)
          {
            _showTextAnim.Play();
          }
        }
        else
        {
          if (_showTextAnim)
          {
            _showTextAnim.Stop();
          }

          if (_hideTextAnim)
          {
            _hideTextAnim.Play();
          }
        }
      }
    }

    private void LateUpdate()
    {
      // SOD is created in Init.
      CoinsPS.transform.position = _UFOTransform.position;
      SOD.Update(Time.deltaTime, _mainTr.position);
    }
  }

  /// <summary>
  /// Drives y toward x as y + k1*y' + k2*y'' = x + k3*x'. F is the frequency, Z the damping and R
  /// the initial response.
  /// </summary>
  public class SecondOrderDynamics
  {
    /// <summary>
    /// Constants are recomputed only when the value actually changes.
    /// </summary>
    public float F { get { return _f; } set { if (_f != value) { _f = value; ReCompConstants(); } } }
    public float Z { get { return _z; } set { if (_z != value) { _z = value; ReCompConstants(); } } }
    public float R { get { return _r; } set { if (_r != value) { _r = value; ReCompConstants(); } } }
    public Transform target;
    private float _f;
    private float _z;
    private float _r;

    private Vector2 xp;
    private Vector2 y;
    private Vector2 yd;
    private float k1;
    private float k2;
    private float k3;

    void ReCompConstants()
    {
      float pi_F = Mathf.PI * _f;
      float pi_F_2 = 2 * pi_F;
      k1 = Z / (pi_F);
      // With f = 1.25 and z = 0.5: k1 ≈ 0.127, k2 ≈ 0.0162, and with r = 2, k3 ≈ 0.127.
      k2 = 1 / (pi_F_2 * pi_F_2);
      k3 = R * Z / (pi_F_2);
    }

    public SecondOrderDynamics(float f, float z, float r, Vector2 x0)
    {
      _f = f;
      _z = z;
      _r = r;

      ReCompConstants();

      xp = x0;
      y = x0;
      yd = Vector2.zero;
    }

    public void Update(float T, Vector2 x, Vector2? xd = null)
    {
      // A zero step is skipped, since velocity is estimated by dividing by T.
      if (T == 0f)
      {
        return;
      }

      if (xd == null)
      {
        // Velocity comes from the finite difference, and xp advances only on this branch.
        xd = (x - xp) / T;
        xp = x;
      }
      // Raises k2 enough to keep the Euler step stable for large T. With T = 0.1 and k1 = 0.127,
      // the bounds are about 0.011 and 0.013, so k2 = 0.0162 stays.
      float k2_stable = Mathf.Max(k2, T * T / 2 + T * k1 / 2, T * k1);
      // Position advances with the old velocity before the velocity update; keep this order.
      y += T * yd;
      yd += T * (x + k3 * (Vector2)xd - y - k1 * yd) / k2_stable;

      if (target)
      {
        // Tilt in degrees is minus the x velocity, so moving right at 10 units/s tilts -10°. The z
        // position becomes 0.
        target.SetPositionAndRotation(y, Quaternion.Euler(0f,0f,-Vector2.Dot(yd, Vector2.right)));
      }
    }
  }
}
