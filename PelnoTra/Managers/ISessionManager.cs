/*
 * Session state and server calls in one contract: it holds the current user, a previous user id
 * and app identity settings, and offers user lookup by username and password, logout, and account
 * and password operations. Most data calls return a UniversalModel, and many reads come as a
 * synchronous method plus a Task-returning Async twin with identical parameters. File records can
 * be downloaded, and a nullable status value can be queried per record.
 */
using System;
using System.Threading.Tasks;

using PelnoTra.Models;

namespace PelnoTra.Managers
{
    public interface ISessionManager
    {
        /// <summary>
        /// CurrentUser has only a getter here; the interface declares no way to assign it.
        /// </summary>
        User CurrentUser { get; }

        /// <summary>
        /// Nullable int, so callers must handle a missing previous id.
        /// </summary>
        int? PreviousUserID { get; }

        string AppName { get; }
        /// <summary>
        /// AppName, AppID and Home are read-only properties, each changed through an explicit Set
        /// method rather than a property setter.
        /// </summary>
        void SetAppName(string newAppName);

        string AppID { get; }
        void SetAppID(string newAppID);

        string Home { get; }
        void SetHome(string newHome);

        string HomeFull { get; }

        Task<bool> Logout();
        Task<User> GetUser(string username, string password);

        /// <summary>
        /// GetUsername is synchronous while GetPassword returns a Task, so callers must await the
        /// password.
        /// </summary>
        string GetUsername();
        Task<string> GetPassword();

        UniversalModel GetAllFormElements(FormResponse formResponse);

        Task<UniversalModel> GetAllFormElementsAsync(FormResponse formResponse);

        /// <summary>
        /// TransactionID defaults to null on every Put method here, and on
        /// SubmitSavedCheckFormResponse, so callers may omit it.
        /// </summary>
        Task<UniversalModel> PutFile(FileRecord fileRecord, string TransactionID = null);

        /// <summary>
        /// force defaults to false; this call returns a bool rather than a UniversalModel.
        /// </summary>
        Task<bool> DownloadFile(FileRecord fileRecord, bool force = false);

        /// <summary>
        /// Returns a nullable double per record, so null must be handled apart from any numeric
        /// value.
        /// </summary>
        double? DownloadFileStatus(FileRecord fileRecord);

        /// <summary>
        /// Ids in these calls are longs, unlike PreviousUserID, which is a nullable int.
        /// </summary>
        UniversalModel GetAllCustomerUsersList(long customer_id);
        Task<UniversalModel> GetAllCustomerUsersListAsync(long customer_id);

        UniversalModel GetAllEquipmentList(long user_customer_id);
        Task<UniversalModel> GetAllEquipmentListAsync(long user_customer_id);

        Task<UniversalModel> PutEquipmentTag(EquipmentTag equipmentTag, string TransactionID = null);

        /// <summary>
        /// All four ids are required longs with no defaults.
        /// </summary>
        UniversalModel GetEmptyServiceLog(long serviceLogType_id, long customer_id, long userCustomer_id, long equipment_id);
        Task<UniversalModel> GetEmptyServiceLogAsync(long serviceLogType_id, long customer_id, long userCustomer_id, long equipment_id);

        UniversalModel GetServiceLogType(long serviceLogType_id);
        Task<UniversalModel> GetServiceLogTypeAsync(long serviceLogType_id);

        Task<UniversalModel> PutServiceLog(ServiceLog serviceLog, string TransactionID = null);

        /// <summary>
        /// Delete methods take the whole model object rather than an id, and none declares a
        /// TransactionID.
        /// </summary>
        Task<UniversalModel> DeleteServiceLog(ServiceLog serviceLog);

        Task<UniversalModel> PutTask(TaskModel taskModel, string TransactionID = null);

        Task<UniversalModel> DeleteTaskModel(TaskModel taskModel);

        Task<UniversalModel> PutEquipmentNote(EquipmentNote equipmentNote, string TransactionID = null);

        Task<UniversalModel> PutEquipment(Equipment equipment, string TransactionID = null);

        Task<UniversalModel> PutEquipmentAssignment(EquipmentAssignment equipmentAssignment, string TransactionID = null);

        Task<UniversalModel> PutEquipmentSpecifications(EquipmentSpecifications equipmentSpecifications, string TransactionID = null);

        Task<UniversalModel> PutResource(ResourceModel resourceModel, string TransactionID = null);

        /// <summary>
        /// equipment_id is nullable here, so task types can be requested without an equipment id.
        /// </summary>
        UniversalModel GetAllTaskTypes(long userCustomer_id, long? equipment_id);
        Task<UniversalModel> GetAllTaskTypesAsync(long userCustomer_id, long? equipment_id);

        UniversalModel GetAllTaskResults(long userCustomer_id);
        Task<UniversalModel> GetAllTaskResultsAsync(long userCustomer_id);

        Task<UniversalModel> PutFormResponse(FormResponse formResponse, string TransactionID = null);

        /// <summary>
        /// Needs the form response, the specific response data item and the photo together, plus
        /// the optional TransactionID.
        /// </summary>
        Task<UniversalModel> PutCheckFormPhoto(FormResponse formResponse,
                                               FormResponseData formResponseData,
                                               PhotoRecord photoRecord,
                                               string TransactionID = null);

        /// <summary>
        /// Identifies the saved response by an int id, while DeleteSavedCheckFormResponse takes the
        /// FormResponse object itself.
        /// </summary>
        Task<UniversalModel> SubmitSavedCheckFormResponse(int formReponseID, string TransactionID = null);

        Task<UniversalModel> DeleteSavedCheckFormResponse(FormResponse formResponse);

        /// <summary>
        /// GetPageEntity takes a User, whereas the WithRedirects variants take only the URL and
        /// return a list of models.
        /// </summary>
        UniversalModel GetPageEntity(User user, string newPageUrl);

        Task<UniversalModel> GetPageEntityAsync(User user, string newPageUrl);

        System.Collections.Generic.List<UniversalModel> GetPageEntityWithRedirects(string newPageUrl);

        Task<System.Collections.Generic.List<UniversalModel>> GetPageEntityWithRedirectsAsync(string newPageUrl);

        Task<UniversalModel> ChangePassword(string currentPassword, string newPassword, string newPasswordRetyped);

        Task<UniversalModel> ResetPassword(string username);

        /// <summary>
        /// The new password is passed twice, as newPassword and retypePassword.
        /// </summary>
        Task<UniversalModel> CreateAccount(string firstName, string lastName, string newUsername, string newPassword, string retypePassword);

        /// <summary>
        /// currentVersion defaults to null, so callers may pass only the app name.
        /// </summary>
        Task<UniversalModel> GetAppVersion(string AppName, Version currentVersion = null);

        UniversalModel GetAllUserCustomers();
        Task<UniversalModel> GetAllUserCustomersAsync();

        UniversalModel GetAllPotentialCustomers();
        Task<UniversalModel> GetAllPotentialCustomersAsync();

        /// <summary>
        /// newCustomer defaults to null; the customers to assign come as a list of
        /// PotentialCustomer.
        /// </summary>
        Task<UniversalModel> AssignCustomersAsync(System.Collections.Generic.List<PotentialCustomer> assignCustomers, string newCustomer = null);

    }
}
