namespace PelnoTra.Models
{
	/// <summary>
	/// Equipment as the specifications page edits it; its own type lets the outbox send it to the
	/// specifications script.
	/// </summary>
	public class EquipmentSpecifications : Equipment
	{
	}
}
