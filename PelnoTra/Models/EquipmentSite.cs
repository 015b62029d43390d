/*
 * Gives sites a distinct type with nothing beyond BaseListItemModel.
 */
namespace PelnoTra.Models
{
    public class EquipmentSite : BaseListItemModel
    {
    }
}
