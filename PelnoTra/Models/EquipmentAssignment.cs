namespace PelnoTra.Models
{
	/// <summary>
	/// Equipment as the assignment page edits it; its own type lets the outbox send it to the
	/// assignment script.
	/// </summary>
	public class EquipmentAssignment : Equipment
	{
	}
}
