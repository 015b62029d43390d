/*
 * Declares four positions N, E, S, W, valued 0 to 3 in order.
 */
namespace PelnoTra.Helpers
{
    public enum CoordinatesPosition {
        N,E,S,W
    }
}
