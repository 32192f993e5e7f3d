/// <summary>
/// Exposes whether an instance is the designated singleton object.
/// </summary>
internal interface ISingletonMonoBehaviour
{
	bool isSingletonObject { get; }
}
