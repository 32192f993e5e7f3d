// Stand-in for the audio toolkit's AudioObject: one playing instance of an audio item.
public class AudioObject
{
    public readonly AudioItem audioItem;
    public readonly float volume;
    public float pitch = 1f;

    internal AudioObject(AudioItem audioItem, float volume)
    {
        this.audioItem = audioItem;
        this.volume = volume;
    }

    public void Stop(float fadeOut)
    {
        AudioController.Stopped(this);
    }
}
