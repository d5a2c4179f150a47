namespace org.ElvoMex.Tools
{
    // Blend: SetValues(f) with f going 0 -> 1 over Time when played.
    public abstract class AxAnimBlend : Anims.AnimCore.AxAnim
    {
    }
}
