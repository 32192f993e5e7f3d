/*
 * Three highlight states; None is the default zero value.
 */
namespace ObjectState
{
    public enum Highlight
    {
        None,
        Available,

        Active,

    }
}
