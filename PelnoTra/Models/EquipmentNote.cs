/*
 * Adds to EditableModel the two text fields of an equipment note, the equipment's full name and
 * the note text, each mapped from the JSON key of the same name.
 */
using Newtonsoft.Json;

namespace PelnoTra.Models
{
	/// <summary>
	/// A note written against a piece of equipment.
	/// </summary>
	public class EquipmentNote : EditableModel
	{
		private string _numberFullName;
		[JsonProperty("NumberFullName")]
		public string NumberFullName
		{
			get { return _numberFullName; }
			set { SetProperty(ref _numberFullName, value, nameof(NumberFullName)); }
		}

		private string _notes;
		[JsonProperty("Notes")]
		public string Notes
		{
			get { return _notes; }
			set { SetProperty(ref _notes, value, nameof(Notes)); }
		}
	}
}
