using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PelnoTra.Converters;
using PelnoTra.Interfaces;
using Xamarin.Essentials;

namespace PelnoTra.Models
{
	/// <summary>
	/// A QR tag attached to a piece of equipment, with a free comment and the position where it
	/// was last reported.
	/// </summary>
	public class EquipmentTag : EditableModel, IPositionTracked
	{
		private string _qrCode;
		[JsonProperty("QRCode")]
		public string QRCode
		{
			get { return _qrCode; }
			set { SetProperty(ref _qrCode, value, nameof(QRCode)); }
		}

		private string _equipmentNumberFullName;
		[JsonProperty("EquipmentNumberFullName")]
		public string EquipmentNumberFullName
		{
			get { return _equipmentNumberFullName; }
			set { SetProperty(ref _equipmentNumberFullName, value, nameof(EquipmentNumberFullName)); }
		}

		private string _comment;
		[JsonProperty("Comment")]
		public string Comment
		{
			get { return _comment; }
			set { SetProperty(ref _comment, value, nameof(Comment)); }
		}

		private double? _positionLatitude;
		[JsonProperty("PositionLatitude")]
		public double? PositionLatitude
		{
			get { return _positionLatitude; }
			set { SetProperty(ref _positionLatitude, value, nameof(PositionLatitude)); }
		}

		private double? _positionLongitude;
		[JsonProperty("PositionLongitude")]
		public double? PositionLongitude
		{
			get { return _positionLongitude; }
			set { SetProperty(ref _positionLongitude, value, nameof(PositionLongitude)); }
		}

		private DateTime? _positionDateTime;
		[JsonProperty("PositionDateTimeString")]
		[JsonConverter(typeof(CustomDateTimeConverter))]
		public DateTime? PositionDateTime
		{
			get { return _positionDateTime; }
			set { SetProperty(ref _positionDateTime, value, nameof(PositionDateTime)); }
		}

		private string _positionAddress;
		[JsonProperty("PositionAddress")]
		public string PositionAddress
		{
			get { return _positionAddress; }
			set { SetProperty(ref _positionAddress, value, nameof(PositionAddress)); }
		}

		private Task<string> _positionAddressTask;
		/// <summary>
		/// Set while an address for the position is being looked up; the page shows a spinner
		/// while it is not null.
		/// </summary>
		[JsonIgnore]
		public Task<string> positionAddressTask
		{
			get { return _positionAddressTask; }
			set { SetProperty(ref _positionAddressTask, value, nameof(positionAddressTask)); }
		}

		[JsonIgnore]
		public DateTimeOffset? PositionTimestamp
		{
			get { return PositionDateTime.HasValue ? new DateTimeOffset(PositionDateTime.Value) : (DateTimeOffset?)null; }
		}

		/// <summary>
		/// Takes a reported position; null clears the position.
		/// </summary>
		public void SetLocation(Location position)
		{
			if (position == null)
			{
				PositionLatitude = null;
				PositionLongitude = null;
				PositionDateTime = null;
				PositionAddress = null;
				return;
			}

			PositionLatitude = position.Latitude;
			PositionLongitude = position.Longitude;
			PositionDateTime = position.Timestamp.LocalDateTime;
			PositionAddress = null;
		}

		/// <summary>
		/// Marks the position as updated now, after the user typed a coordinate.
		/// </summary>
		public void UpdatePositionDateTime()
		{
			PositionDateTime = DateTime.Now;
			PositionAddress = null;
		}
	}
}
