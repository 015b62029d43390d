/*
 * Three modes valued 0 to 2; a default EditMode is VIEWING.
 */
namespace PelnoTra.ViewModels
{
    public enum EditMode
    {
        VIEWING,
        EDITING,
        READING
    }
}
