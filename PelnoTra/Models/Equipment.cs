/*
 * Maps the server's equipment record to bindable properties. Each assignable attribute comes as a
 * group: a nullable ID, the chosen item (or, for the association genus, its name) and an option
 * list of NotchValue for a picker; this covers make, class, state, site, operator, parent
 * equipment and association genus. Each setter raises only its own change through SetProperty, so
 * the members of a group are not kept in step, and changing an ID leaves the matching object as it
 * was. Specifications are held in an ObservableCollection, so adding or removing rows raises
 * collection events.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using PelnoTra.Converters;

namespace PelnoTra.Models
{
	/// <summary>
	/// One piece of customer equipment: its number, make, model and registration, where it is
	/// assigned (site, state, operator, parent equipment) and its specifications, with the option
	/// lists the server offers for each picker. The same object is sent for the equipment,
	/// assignment and specifications pages.
	/// </summary>
	public class Equipment : EditableModel
	{
		/// <summary>
		/// These text fields are plain strings mapped one to one from JSON keys of the same name.
		/// Null stays null, and nothing is trimmed or checked here.
		/// </summary>
		private string _number;
		[JsonProperty("Number")]
		public string Number
		{
			get { return _number; }
			set { SetProperty(ref _number, value, nameof(Number)); }
		}

		private string _genus;
		[JsonProperty("Genus")]
		public string Genus
		{
			get { return _genus; }
			set { SetProperty(ref _genus, value, nameof(Genus)); }
		}

		private string _model;
		[JsonProperty("Model")]
		public string Model
		{
			get { return _model; }
			set { SetProperty(ref _model, value, nameof(Model)); }
		}

		private string _modelExtension;
		[JsonProperty("ModelExtension")]
		public string ModelExtension
		{
			get { return _modelExtension; }
			set { SetProperty(ref _modelExtension, value, nameof(ModelExtension)); }
		}

		private string _suffix;
		[JsonProperty("Suffix")]
		public string Suffix
		{
			get { return _suffix; }
			set { SetProperty(ref _suffix, value, nameof(Suffix)); }
		}

		private string _rego;
		[JsonProperty("Rego")]
		public string Rego
		{
			get { return _rego; }
			set { SetProperty(ref _rego, value, nameof(Rego)); }
		}

		private string _serial;
		[JsonProperty("Serial")]
		public string Serial
		{
			get { return _serial; }
			set { SetProperty(ref _serial, value, nameof(Serial)); }
		}

		private bool _showSerial;
		/// <summary>
		/// ShowSerial and IsHidden follow the pattern of the EditableModel flags: when absent from
		/// the JSON they are set to false, and present values pass through IntToBoolJsonConverter.
		/// </summary>
		[JsonProperty("ShowSerial", DefaultValueHandling = DefaultValueHandling.Populate)]
		[System.ComponentModel.DefaultValue(false)]
		[JsonConverter(typeof(IntToBoolJsonConverter))]
		public bool ShowSerial
		{
			get { return _showSerial; }
			set { SetProperty(ref _showSerial, value, nameof(ShowSerial)); }
		}

		private bool _isHidden;
		[JsonProperty("isHidden", DefaultValueHandling = DefaultValueHandling.Populate)]
		[System.ComponentModel.DefaultValue(false)]
		[JsonConverter(typeof(IntToBoolJsonConverter))]
		public bool IsHidden
		{
			get { return _isHidden; }
			set { SetProperty(ref _isHidden, value, nameof(IsHidden)); }
		}

		private string _annotation;
		[JsonProperty("Annotation")]
		public string Annotation
		{
			get { return _annotation; }
			set { SetProperty(ref _annotation, value, nameof(Annotation)); }
		}

		private string _unambiguousName;
		[JsonProperty("UnambiguousName")]
		public string UnambiguousName
		{
			get { return _unambiguousName; }
			set { SetProperty(ref _unambiguousName, value, nameof(UnambiguousName)); }
		}

		/// <summary>
		/// EquipmentMakeID and EquipmentMake are separate JSON keys with independent setters. The
		/// ID can therefore change while EquipmentMake still holds what the server sent.
		/// </summary>
		private long? _equipmentMakeID;
		[JsonProperty("equipmentMakeID")]
		public long? EquipmentMakeID
		{
			get { return _equipmentMakeID; }
			set { SetProperty(ref _equipmentMakeID, value, nameof(EquipmentMakeID)); }
		}

		/// <summary>
		/// Typed as BaseListItemModel, so the make carries only the base list-item data. The same
		/// holds for class, state, operator and parent equipment.
		/// </summary>
		private BaseListItemModel _equipmentMake;
		[JsonProperty("EquipmentMake")]
		public BaseListItemModel EquipmentMake
		{
			get { return _equipmentMake; }
			set { SetProperty(ref _equipmentMake, value, nameof(EquipmentMake)); }
		}

		/// <summary>
		/// Unlike AllEquipmentSpecifications, the option lists have no fallback. A response without
		/// allEquipmentMakes leaves this null, and the same is true of every other All list here.
		/// </summary>
		private List<NotchValue> _allEquipmentMakes;
		[JsonProperty("allEquipmentMakes")]
		public List<NotchValue> AllEquipmentMakes
		{
			get { return _allEquipmentMakes; }
			set { SetProperty(ref _allEquipmentMakes, value, nameof(AllEquipmentMakes)); }
		}

		private long? _equipmentClassID;
		[JsonProperty("equipmentClassID")]
		public long? EquipmentClassID
		{
			get { return _equipmentClassID; }
			set { SetProperty(ref _equipmentClassID, value, nameof(EquipmentClassID)); }
		}

		private BaseListItemModel _equipmentClass;
		[JsonProperty("EquipmentClass")]
		public BaseListItemModel EquipmentClass
		{
			get { return _equipmentClass; }
			set { SetProperty(ref _equipmentClass, value, nameof(EquipmentClass)); }
		}

		private List<NotchValue> _allEquipmentClasses;
		[JsonProperty("allEquipmentClasses")]
		public List<NotchValue> AllEquipmentClasses
		{
			get { return _allEquipmentClasses; }
			set { SetProperty(ref _allEquipmentClasses, value, nameof(AllEquipmentClasses)); }
		}

		private long? _equipmentStateID;
		[JsonProperty("equipmentStateID")]
		public long? EquipmentStateID
		{
			get { return _equipmentStateID; }
			set { SetProperty(ref _equipmentStateID, value, nameof(EquipmentStateID)); }
		}

		private BaseListItemModel _equipmentState;
		[JsonProperty("EquipmentState")]
		public BaseListItemModel EquipmentState
		{
			get { return _equipmentState; }
			set { SetProperty(ref _equipmentState, value, nameof(EquipmentState)); }
		}

		private List<NotchValue> _allEquipmentStates;
		[JsonProperty("allEquipmentStates")]
		public List<NotchValue> AllEquipmentStates
		{
			get { return _allEquipmentStates; }
			set { SetProperty(ref _allEquipmentStates, value, nameof(AllEquipmentStates)); }
		}

		private long? _equipmentSiteID;
		[JsonProperty("equipmentSiteID")]
		public long? EquipmentSiteID
		{
			get { return _equipmentSiteID; }
			set { SetProperty(ref _equipmentSiteID, value, nameof(EquipmentSiteID)); }
		}

		/// <summary>
		/// EquipmentSite adds no members to BaseListItemModel, so the site carries the same data as
		/// the other picked items but has a type of its own.
		/// </summary>
		private EquipmentSite _equipmentSite;
		[JsonProperty("EquipmentSite")]
		public EquipmentSite EquipmentSite
		{
			get { return _equipmentSite; }
			set { SetProperty(ref _equipmentSite, value, nameof(EquipmentSite)); }
		}

		private List<NotchValue> _allEquipmentSites;
		[JsonProperty("allEquipmentSites")]
		public List<NotchValue> AllEquipmentSites
		{
			get { return _allEquipmentSites; }
			set { SetProperty(ref _allEquipmentSites, value, nameof(AllEquipmentSites)); }
		}

		private long? _equipmentOperatorID;
		[JsonProperty("equipmentOperatorID")]
		public long? EquipmentOperatorID
		{
			get { return _equipmentOperatorID; }
			set { SetProperty(ref _equipmentOperatorID, value, nameof(EquipmentOperatorID)); }
		}

		private BaseListItemModel _equipmentOperator;
		[JsonProperty("EquipmentOperator")]
		public BaseListItemModel EquipmentOperator
		{
			get { return _equipmentOperator; }
			set { SetProperty(ref _equipmentOperator, value, nameof(EquipmentOperator)); }
		}

		private List<NotchValue> _allEquipmentOperators;
		[JsonProperty("allEquipmentOperators")]
		public List<NotchValue> AllEquipmentOperators
		{
			get { return _allEquipmentOperators; }
			set { SetProperty(ref _allEquipmentOperators, value, nameof(AllEquipmentOperators)); }
		}

		/// <summary>
		/// Links to another equipment record, with AllParentEquipment holding the choices the
		/// server offers.
		/// </summary>
		private long? _parentEquipmentID;
		[JsonProperty("parentEquipmentID")]
		public long? ParentEquipmentID
		{
			get { return _parentEquipmentID; }
			set { SetProperty(ref _parentEquipmentID, value, nameof(ParentEquipmentID)); }
		}

		private BaseListItemModel _parentEquipment;
		[JsonProperty("ParentEquipment")]
		public BaseListItemModel ParentEquipment
		{
			get { return _parentEquipment; }
			set { SetProperty(ref _parentEquipment, value, nameof(ParentEquipment)); }
		}

		private List<NotchValue> _allParentEquipment;
		[JsonProperty("allParentEquipment")]
		public List<NotchValue> AllParentEquipment
		{
			get { return _allParentEquipment; }
			set { SetProperty(ref _allParentEquipment, value, nameof(AllParentEquipment)); }
		}

		private long? _associationGenusID;
		[JsonProperty("associationGenusID")]
		public long? AssociationGenusID
		{
			get { return _associationGenusID; }
			set { SetProperty(ref _associationGenusID, value, nameof(AssociationGenusID)); }
		}

		/// <summary>
		/// Unlike the other picked items, the association genus is kept as a plain string next to
		/// its ID rather than as a BaseListItemModel.
		/// </summary>
		private string _associationGenus;
		[JsonProperty("AssociationGenus")]
		public string AssociationGenus
		{
			get { return _associationGenus; }
			set { SetProperty(ref _associationGenus, value, nameof(AssociationGenus)); }
		}

		private List<NotchValue> _allEquipmentAssociationGenus;
		[JsonProperty("allEquipmentAssociationGenus")]
		public List<NotchValue> AllEquipmentAssociationGenus
		{
			get { return _allEquipmentAssociationGenus; }
			set { SetProperty(ref _allEquipmentAssociationGenus, value, nameof(AllEquipmentAssociationGenus)); }
		}

		/// <summary>
		/// The field can be null until the getter first runs, so code in this class that reads the
		/// field instead of the property can still see null.
		/// </summary>
		private ObservableCollection<EquipmentSpecification> _allEquipmentSpecifications;
		/// <summary>
		/// Never null when read, so rows can be added to it directly.
		/// </summary>
		[JsonProperty("allEquipmentSpecifications")]
		public ObservableCollection<EquipmentSpecification> AllEquipmentSpecifications
		{
			// The collection is created inside the getter. A response without specifications, or a
			// setter call with null, therefore still yields an empty collection on the next read.
			// Creating it here raises no property change, while replacing it through the setter
			// does.
			get
			{
				if (_allEquipmentSpecifications == null)
				{
					_allEquipmentSpecifications = new ObservableCollection<EquipmentSpecification>();
				}
				return _allEquipmentSpecifications;
			}
			set { SetProperty(ref _allEquipmentSpecifications, value, nameof(AllEquipmentSpecifications)); }
		}
	}
}
