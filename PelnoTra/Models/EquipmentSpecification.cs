using Newtonsoft.Json;

namespace PelnoTra.Models
{
	/// <summary>
	/// One specification of a piece of equipment: its type and value.
	/// </summary>
	public class EquipmentSpecification : BaseAPIModel
	{
		private string _specificationType;
		[JsonProperty("SpecificationType")]
		public string SpecificationType
		{
			get { return _specificationType; }
			set { SetProperty(ref _specificationType, value, nameof(SpecificationType)); }
		}

		private string _stringValue;
		[JsonProperty("StringValue")]
		public string StringValue
		{
			get { return _stringValue; }
			set { SetProperty(ref _stringValue, value, nameof(StringValue)); }
		}

		private bool _editSpecificationType;
		/// <summary>
		/// True only for rows added on the device, whose type the user still chooses.
		/// </summary>
		[JsonIgnore]
		public bool EditSpecificationType
		{
			get { return _editSpecificationType; }
			set { SetProperty(ref _editSpecificationType, value, nameof(EditSpecificationType)); }
		}
	}
}
