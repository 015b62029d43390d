namespace PelnoTra.Cells
{
    /// <summary>
    /// A question answered by photos: the base cell's photo buttons and thumbnails are its input,
    /// so they show whatever ShowPhotoButton says.
    /// </summary>
    public class PhotoFieldCell : BaseLabelCell
    {
        protected override bool AlwaysShowPhotos => true;
    }
}
