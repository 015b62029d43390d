/*
 * Three layout modes numbered from 1, so a default zero matches none.
 */
namespace PelnoTra.Layouts
{
    public enum WrapLayoutOrientation
    {
        HorizontalWrap = 1,
        VerticalWrap = 2,
        Vertical = 3
    }
}
