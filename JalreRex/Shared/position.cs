/*
 * Int-backed placement values covering the four sides, the center, and none.
 */
namespace JalreRex.Shared
{
    public enum position : int
    {
        top, bottom, left, right, center, none
    }
}
