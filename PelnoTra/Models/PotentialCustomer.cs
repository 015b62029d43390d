/*
 * A selectable list item whose IsSelected flag is read from JSON through IntToBoolJsonConverter
 * and starts out false.
 */
using Newtonsoft.Json;
using PelnoTra.Converters;
using System.Collections.Generic;

namespace PelnoTra.Models
{
    public class PotentialCustomer : BaseListItemModel
    {

		private bool _IsSelected;
		[JsonProperty("IsSelected")]
		[JsonConverter(typeof(IntToBoolJsonConverter))]
		public bool IsSelected
		{
			get { return _IsSelected; }
			set { SetProperty(ref _IsSelected, value, nameof(IsSelected)); }
		}



		public PotentialCustomer()
		{
			IsSelected = false;

		}


		/// <summary>
		/// Wraps an error in a one-item list so that a caller expecting a list of customers can
		/// still receive the failure.
		/// </summary>
		public static List<PotentialCustomer> ListWithError(Error error)
		{
			return new List<PotentialCustomer>
			{
				new PotentialCustomer { Error = error }
			};
		}

	}
}
