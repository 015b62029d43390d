/*
 * Backs a page that creates, edits or shows a single service log. It narrows the base model
 * properties to ServiceLog and builds picker option lists from the model and from the customer's
 * users. It also exposes one visibility flag per form section, and re-raises all of these whenever
 * the editable model is replaced or raises its own change. Two Refresher objects load data. The
 * full refresh fetches the customer's users, and the service log type refresher fetches a template
 * log for the chosen type and merges it into the model. Each refresher pairs a sync and an async
 * getter that fill a keyed dictionary with an Update callback that reads it back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using Xamarin.Forms;

using Acr.UserDialogs;

using PelnoTra.Helpers;
using PelnoTra.Models;

namespace PelnoTra.ViewModels
{
    public class ServiceLogPageViewModel : EditablePageViewModel
    {
        #region Value Dictionary Keys
        /// <summary>
        /// These keys link each getter to its Update callback. The getters store results under
        /// them, and Update looks them up, so a mismatched key makes Update find nothing and return
        /// false.
        /// </summary>
        private string ServiceLogTypeKey = "ServiceLogType";
        private string EmptyServiceLogKey = "EmptyServiceLog";
        private string CustomerUsersListValueKey = "CustomerUsersListValue";
        #endregion

        #region models
        /// <summary>
        /// The base property is cast with as, so these views are null whenever the base holds no
        /// model or a model that is not a ServiceLog.
        /// </summary>
        public ServiceLog ReadOnlyModel
        {
            get => base.ReadOnlyModel as ServiceLog;
            set => base.ReadOnlyModel = value;
        }

        public ServiceLog EditedModel
        {
            get => base.EditedModel as ServiceLog;
            set => base.EditedModel = value;
        }

        public ServiceLog EditableModel
        {
            get => base.EditableModel as ServiceLog;
            set => base.EditableModel = value;
        }
        #endregion

        #region public string Title
        /// <summary>
        /// The customer's TaskGenus names the record, and blank or null falls back to "Service
        /// log". Submit is checked before save, so with genus "Job" and both buttons shown the
        /// result is "Create job". In read-only mode the genus is returned as is, without
        /// lowercasing.
        /// </summary>
        public string Title
        {
            get
            {
                var genus = UserCustomer?.TaskGenus;
                if (string.IsNullOrWhiteSpace(genus))
                    genus = "Service log";

                if (ShowSubmitButton)
                    return $"Create {genus.ToLower()}";
                if (ShowSaveButton)
                    return $"Edit {genus.ToLower()}";
                return genus;
            }
        }
        #endregion

        /// <summary>
        /// Returns null while there is no ServiceLog model. Otherwise it passes every known type
        /// plus the current type's ID and Name to GetListWithDefault as the default pair.
        /// </summary>
        public List<NotchValue> ServiceLogTypeOptionNotches
        {
            get
            {
                if (EditableModel is ServiceLog m)
                    return NotchValue.GetListWithDefault( m.AllServiceLogTypes.ToList(),
                            m.ServiceLogType?.ID, m.ServiceLogType?.Name);
                else return null;
            }
        }
        /// <summary>
        /// Works like the type list but uses the subtype ID and subtype name held directly on the
        /// model.
        /// </summary>
        public List<NotchValue> ServiceLogSubTypeOptionNotches
        {
            get
            {
                if (EditableModel is ServiceLog m)
                    return NotchValue.GetListWithDefault( m.AllServiceLogSubTypes.ToList(),
                            m.ServiceLogSubTypeID, m.ServiceLogSubType);
                else return null;
            }
        }

        #region CustomerUsersList
        private List<UserCustomer> _customerUsersList;
        public List<UserCustomer> CustomerUsersList
        {
            get => _customerUsersList;
            set => SetProperty( ref _customerUsersList, value);
        }

        /// <summary>
        /// Each customer user becomes a NotchValue whose IntValue is the userID and whose
        /// DisplayValue is the Name. A null user list gives an empty list before the default is
        /// applied. Without a ServiceLog model the result is null even when users are loaded.
        /// </summary>
        public List<NotchValue> BodyUserValueNotches
        {
            get
            {
                var notchValueList = new List<NotchValue>();
                if (CustomerUsersList != null)
                    foreach (var userCustomer in CustomerUsersList)
                        notchValueList.Add( new NotchValue() { IntValue = userCustomer.userID, DisplayValue = userCustomer.Name });

                if (EditableModel is ServiceLog m)
                    return NotchValue.GetListWithDefault( notchValueList,
                            m.BodyUserValue, m.BodyUserName);
                else return null;
            }
        }
        #endregion

        public Command UpdateServiceLogTypeCommand { get; private set; }
        public Refresher ServiceLogTypeRefresher { get; private set; }

        /// <summary>
        /// SetupRefresh must run before the command is built, because the command's body awaits
        /// ServiceLogTypeRefresher, which SetupRefresh creates. The success messages hold a {0}
        /// slot for a reference value.
        /// </summary>
        public ServiceLogPageViewModel(INavigation navigationService) : base(navigationService)
        {
            SubmitConfirmTitle = "Submit service log?";
            SubmitConfirmMessage = "Press OK to submit this service log";
            SubmitSuccessMessage = "Service log submission was successful.\n(Ref: {0})";
            SubmitOfflineMessage = "Service log has been submitted offline and will be sent when data service is restored";

            SaveConfirmTitle = "Save service log?";
            SaveConfirmMessage = "Press OK to save this service log";
            SaveSuccessMessage = "Service log save was successful.\n(Ref: {0})";
            SaveOfflineMessage = "Service log has been saved offline and will be sent when data service is restored";

            Navigation = navigationService;
            SetupRefresh();

            UpdateServiceLogTypeCommand = new Command( async () =>
                {
                    await ServiceLogTypeRefresher.RefreshDelayAsync( true, false, false);
                });
        }

        /// <summary>
        /// The type command's CanExecute is re-evaluated along with the base commands, so controls
        /// bound to it follow the same state changes.
        /// </summary>
        protected override void UpdateCanExecute()
        {
            base.UpdateCanExecute();
            UpdateServiceLogTypeCommand.ChangeCanExecute();
        }

        /// <summary>
        /// Every Show… flag below follows one rule. A section appears when its field already holds
        /// a value, so read-only views still show filled data. It also appears when the selected
        /// type (or the default type) marks the field as displayed and editing is enabled. Example:
        /// an empty DateValue with DateValueDisplayed true shows only while EditEnabled.
        /// </summary>
        public bool ShowLogSubtypeSection
        {
            get
            {
                if (EditableModel is ServiceLog m)
                {
                    if (m.ServiceLogSubTypeID.HasValue)
                        return true;
                    if (m.ServiceLogTypeOrDefault.SubTypeDisplayed && EditEnabled)
                        return true;
                }
                return false;
            }
        }

        public bool ShowBodyUserValueSection
        {
            get
            {
                if (EditableModel is ServiceLog m)
                {
                    if (m.BodyUserValue.HasValue)
                        return true;
                    if (m.ServiceLogTypeOrDefault.BodyUserValueDisplayed && EditEnabled)
                        return true;
                }
                return false;
            }
        }

        public bool ShowBodyStringValueSection
        {
            get
            {
                if (EditableModel is ServiceLog m)
                {
                    if (!String.IsNullOrEmpty(m.BodyStringValue))
                        return true;
                    if (m.ServiceLogTypeOrDefault.BodyStringValueDisplayed && EditEnabled)
                        return true;
                }
                return false;
            }
        }

        public bool ShowDateValueSection
        {
            get
            {
                if (EditableModel is ServiceLog m)
                {
                    if (m.DateValue.HasValue)
                        return true;
                    if (m.ServiceLogTypeOrDefault.DateValueDisplayed && EditEnabled)
                        return true;
                }
                return false;
            }
        }

        public bool ShowTimeValueSection
        {
            get
            {
                if (EditableModel is ServiceLog m)
                {
                    if (m.TimeValue.HasValue)
                        return true;
                    if (m.ServiceLogTypeOrDefault.TimeValueDisplayed && EditEnabled)
                        return true;
                }
                return false;
            }
        }

        public bool ShowScheduledDateValueSection
        {
            get
            {
                if (EditableModel is ServiceLog m)
                {
                    if (m.ScheduledDateValue.HasValue)
                        return true;
                    if (m.ServiceLogTypeOrDefault.ScheduledDateValueDisplayed && EditEnabled)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// This flag needs more than the type flag. It shows when the log is already hushed, or
        /// when hushing is enabled on the model, the type is hushable and editing is on.
        /// </summary>
        public bool ShowIsHushableSection
        {
            get
            {
                if (EditableModel is ServiceLog m)
                {
                    if (m.IsHushed)
                        return true;
                    if (m.HushEnabled && m.ServiceLogTypeOrDefault.IsHushable && EditEnabled)
                        return true;
                }
                return false;
            }
        }

        public bool ShowNumericValueSection
        {
            get
            {
                if (EditableModel is ServiceLog m)
                {
                    if (m.NumericValue.HasValue)
                        return true;
                    if (m.ServiceLogTypeOrDefault.NumericValueDisplayed && EditEnabled)
                        return true;
                }
                return false;
            }
        }

        public bool ShowStringValueSection
        {
            get
            {
                if (EditableModel is ServiceLog m)
                {
                    if (!String.IsNullOrEmpty(m.StringValue))
                        return true;
                    if (m.ServiceLogTypeOrDefault.StringValueDisplayed && EditEnabled)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// This flag ignores the type's settings. Any null entry or any reading with a value shows
        /// the section. Otherwise it shows only while editing and when at least one reading exists,
        /// so an empty reading list always hides it.
        /// </summary>
        public bool ShowServiceLogReadingSection
        {
            get
            {
                if (EditableModel is ServiceLog m)
                {
                    foreach (var reading in m.AllReadings)
                    {
                        if (reading == null)
                            return true;
                        if (reading.HasValue)
                            return true;
                    }

                    if (m.AllReadings.Any() && EditEnabled)
                        return true;
                }
                return false;
            }
        }

        public bool ShowTextValueSection
        {
            get
            {
                if (EditableModel is ServiceLog m)
                {
                    if (!String.IsNullOrEmpty(m.TextValue))
                        return true;
                    if (m.ServiceLogTypeOrDefault.TextValueDisplayed && EditEnabled)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// This flag uses the actual ServiceLogType, not the default. Attached records show it in
        /// any mode, while an empty record set shows it only once a type is chosen and editing is
        /// enabled.
        /// </summary>
        public bool ShowAllFileRecordsSection
        {
            get
            {
                if (EditableModel is ServiceLog m)
                {
                    if (m.AllFileRecords != null && m.AllFileRecords.Any())
                        return true;
                    if (m.ServiceLogType != null && EditEnabled)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Fans one change out to every property derived from it. The nested calls pass names that
        /// match neither branch, so the recursion stops after one level.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(CustomerUsersList))
            {
                OnPropertyChanged( nameof( BodyUserValueNotches));
            }
            
            if (propertyName == nameof(EditableModel))
            {
                OnPropertyChanged( nameof( ServiceLogTypeOptionNotches));
                OnPropertyChanged( nameof( ServiceLogSubTypeOptionNotches));
                OnPropertyChanged( nameof( BodyUserValueNotches));

                OnPropertyChanged( nameof( ShowLogSubtypeSection));
                OnPropertyChanged( nameof( ShowBodyUserValueSection));
                OnPropertyChanged( nameof( ShowBodyStringValueSection));
                OnPropertyChanged( nameof( ShowDateValueSection));
                OnPropertyChanged( nameof( ShowTimeValueSection));
                OnPropertyChanged( nameof( ShowScheduledDateValueSection));
                OnPropertyChanged( nameof( ShowIsHushableSection));
                OnPropertyChanged( nameof( ShowNumericValueSection));
                OnPropertyChanged( nameof( ShowStringValueSection));
                OnPropertyChanged( nameof( ShowServiceLogReadingSection));
                OnPropertyChanged( nameof( ShowTextValueSection));
                OnPropertyChanged( nameof( ShowAllFileRecordsSection));

                // The handler moves from the last model to the new one, so each model holds one
                // subscription at most.
                if (subscribedModel != null)
                    subscribedModel.PropertyChanged -= subscribedModelChanged;
                // The old handler is removed above before these fields are overwritten. That order
                // matters, because removal needs the exact delegate instance that was added.
                subscribedModel = this.EditableModel;
                // The handler ignores which model property changed and re-raises every derived
                // property. Picking a new type, for example, re-evaluates all section flags at
                // once.
                subscribedModelChanged = ( sender, e) => {
                    OnPropertyChanged( nameof( ServiceLogTypeOptionNotches));
                    OnPropertyChanged( nameof( ServiceLogSubTypeOptionNotches));
                    OnPropertyChanged( nameof( BodyUserValueNotches));

                    OnPropertyChanged( nameof( ShowLogSubtypeSection));
                    OnPropertyChanged( nameof( ShowBodyUserValueSection));
                    OnPropertyChanged( nameof( ShowBodyStringValueSection));
                    OnPropertyChanged( nameof( ShowDateValueSection));
                    OnPropertyChanged( nameof( ShowTimeValueSection));
                    OnPropertyChanged( nameof( ShowScheduledDateValueSection));
                    OnPropertyChanged( nameof( ShowIsHushableSection));
                    OnPropertyChanged( nameof( ShowNumericValueSection));
                    OnPropertyChanged( nameof( ShowStringValueSection));
                    OnPropertyChanged( nameof( ShowServiceLogReadingSection));
                    OnPropertyChanged( nameof( ShowTextValueSection));
                    OnPropertyChanged( nameof( ShowAllFileRecordsSection));
                };
                // EditableModel is null when nothing is loaded or the base model is not a
                // ServiceLog, and then no handler is attached.
                if (subscribedModel != null)
                    subscribedModel.PropertyChanged += subscribedModelChanged;
            }
        }

        /// <summary>
        /// These fields remember the model and delegate that are currently subscribed, so the next
        /// model swap can unsubscribe them.
        /// </summary>
        EditableModel subscribedModel;
        System.ComponentModel.PropertyChangedEventHandler subscribedModelChanged;

        /// <summary>
        /// Sends the deletion through the session manager and returns the response's Error. A null
        /// response, or a model that is not a ServiceLog, yields an UNKNOWN error instead.
        /// </summary>
        protected async override Task<Error> DeleteModel()
        {
            if (EditableModel is ServiceLog m)
            {
                UniversalModel response = await App.SessionManager.DeleteServiceLog(m);
                return response != null ? response.Error : ErrorHelper.GenerateError( ErrorType.UNKNOWN, null);
            }
            return ErrorHelper.GenerateError( ErrorType.UNKNOWN, null);
        }

        private void SetupRefresh()
        {
            // Clearing the user list goes through the CustomerUsersList setter, which also
            // refreshes BodyUserValueNotches.
            FullRefresh = new Refresher( this)
            {
                Clear = () =>
                {
                    CustomerUsersList = null;
                },

                Update = UpdateCustomerUsersListValue,
                Get = GetCustomerUsersListValue,
                GetAsync = GetCustomerUsersListAsync,
            };

            // This refresher is triggered by UpdateServiceLogTypeCommand. It reloads
            // type-dependent data after the user changes the type.
            ServiceLogTypeRefresher = new Refresher( this)
            {
                Clear = () => { EditableModel.ServiceLogType = null; },
                Update = UpdateServiceLogTypeValue,
                Get = GetServiceLogTypeValue,
                GetAsync = GetServiceLogTypeValueAsync, 
            };
        }
        /// <summary>
        /// Fetches data only when the type, customer and equipment IDs are all set. Otherwise it
        /// returns an empty dictionary, and UpdateServiceLogTypeValue then returns false. The
        /// template request also passes the editing user's ID, and the two calls run one after the
        /// other.
        /// </summary>
        protected async Task<BaseAPIModelDict> GetServiceLogTypeValueAsync()
        {
            var valueDict = new BaseAPIModelDict();
            
            if (EditableModel is ServiceLog serviceLog)
            {
                if (serviceLog.ServiceLogTypeID.HasValue && serviceLog.CustomerID.HasValue && serviceLog.EquipmentID.HasValue)
                {
                    UniversalModel serviceLogTypeModel = await App.SessionManager.GetServiceLogTypeAsync( serviceLog.ServiceLogTypeID.Value);
                    valueDict.Add( ServiceLogTypeKey, serviceLogTypeModel);
                    
                    UniversalModel emptyServiceLogModel = await App.SessionManager.GetEmptyServiceLogAsync( serviceLog.ServiceLogTypeID.Value,
                            serviceLog.CustomerID.Value, serviceLog.EditingUserCustomer.ID.Value, serviceLog.EquipmentID.Value);
                    valueDict.Add( EmptyServiceLogKey, emptyServiceLogModel);
                }
            }
            
            return valueDict;
        }
        /// <summary>
        /// Blocking twin of the async getter. It keeps the same three-ID condition and the same
        /// keys, so Update handles either result the same way.
        /// </summary>
        protected BaseAPIModelDict GetServiceLogTypeValue()
        {
            var valueDict = new BaseAPIModelDict();

            if (EditableModel is ServiceLog serviceLog)
            {
                if (serviceLog.ServiceLogTypeID.HasValue && serviceLog.CustomerID.HasValue && serviceLog.EquipmentID.HasValue)
                {
                    UniversalModel serviceLogTypeModel = App.SessionManager.GetServiceLogType( serviceLog.ServiceLogTypeID.Value);
                    valueDict.Add( ServiceLogTypeKey, serviceLogTypeModel);

                    UniversalModel emptyServiceLogModel = App.SessionManager.GetEmptyServiceLog( serviceLog.ServiceLogTypeID.Value,
                            serviceLog.CustomerID.Value, serviceLog.EditingUserCustomer.ID.Value, serviceLog.EquipmentID.Value);
                    valueDict.Add( EmptyServiceLogKey, emptyServiceLogModel);
                }
            }

            return valueDict;
        }
        /// <summary>
        /// A missing key leaves value null, the pattern test fails and the method returns false. A
        /// template with no ServiceLog leaves the model untouched but still returns true. The
        /// subtype list is raised by hand because the template can change which subtypes are
        /// available.
        /// </summary>
        protected bool UpdateServiceLogTypeValue(BaseAPIModelDict newModel)
        {
            newModel.TryGetValue( EmptyServiceLogKey, out BaseAPIModel value);
            if (!(value is UniversalModel emptyServiceLogModel))
                return false;

            if (EditableModel is ServiceLog serviceLog)
            {
                if (emptyServiceLogModel.ServiceLog != null)
                    serviceLog.Update( emptyServiceLogModel.ServiceLog);
            }
            OnPropertyChanged( nameof( ServiceLogSubTypeOptionNotches));
            return true;
        }

        /// <summary>
        /// Loads users only when the model has a CustomerID. Without one the empty dictionary makes
        /// UpdateCustomerUsersListValue return false and leaves the current list unchanged.
        /// </summary>
        protected async Task<BaseAPIModelDict> GetCustomerUsersListAsync()
        {
            var valueDict = new BaseAPIModelDict();

            if (EditableModel.CustomerID.HasValue)
            {
                UniversalModel customerUsersModel = await App.SessionManager.GetAllCustomerUsersListAsync( EditableModel.CustomerID.Value);
                valueDict.Add( CustomerUsersListValueKey, customerUsersModel);
            }

            return valueDict;
        }
        /// <summary>
        /// Blocking twin of the async user loader. It uses the same CustomerID condition and the
        /// same key.
        /// </summary>
        protected BaseAPIModelDict GetCustomerUsersListValue()
        {
            var valueDict = new BaseAPIModelDict();

            if (EditableModel.CustomerID.HasValue)
            {
                UniversalModel customerUsersModel = App.SessionManager.GetAllCustomerUsersList( EditableModel.CustomerID.Value);
                valueDict.Add( CustomerUsersListValueKey, customerUsersModel);
            }

            return valueDict;
        }
        /// <summary>
        /// Assigning CustomerUsersList goes through SetProperty, and the resulting change
        /// notification rebuilds BodyUserValueNotches for the body-user picker.
        /// </summary>
        protected bool UpdateCustomerUsersListValue(BaseAPIModelDict newModel)
        {
            newModel.TryGetValue( CustomerUsersListValueKey, out BaseAPIModel value);
            if (!(value is UniversalModel customerUsersModel))
                return false;

            CustomerUsersList = customerUsersModel.AllCustomerUsers;
            return true;
        }
    }
}
