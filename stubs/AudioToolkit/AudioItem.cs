// Stand-in for the audio toolkit's AudioItem: the settings of one audio id. None is set up here:
// full volume, no looping.
public class AudioItem
{
    public enum LoopMode { DoNotLoop }

    public readonly string Name;
    public float Volume = 1f;
    public LoopMode Loop = LoopMode.DoNotLoop;

    internal AudioItem(string name)
    {
        Name = name;
    }
}
