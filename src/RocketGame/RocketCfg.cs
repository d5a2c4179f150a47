/*
 * Shared timing constants and counter-duration lookups for the rocket game, kept static so no
 * instance is needed.
 */
namespace RocketGame
{
  public static class RocketCfg
  {
    public const float TimeManFly = 1.25f;
    public const float TimeManStay = 1.5f;

    public static float GetTimeCounterFromRate(float rate)
    {
      return 0.5f;
    }

    public static float GetTimeCounterFromValue(float value)
    {
      return 0.5f;
    }
  }
}
