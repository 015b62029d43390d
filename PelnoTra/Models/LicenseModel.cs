namespace PelnoTra.Models
{
    /// <summary>
    /// One row of the licences page. It has the texts and icons of a list entry, so it adds no
    /// members to DynamicEntity.
    /// </summary>
    public class LicenseModel : DynamicEntity
    {
    }
}
