/*
 * Keeps a per-user queue of objects waiting to be uploaded, as Realm records that hold each object
 * as JSON with its type name, a stage number and the last server reply. CreateOutboxModel queues
 * an object and calls StartAutoSync, which runs a one-minute timer that sends a
 * StartSyncTaskMessage while unfinished records remain. RunOutboxSync gathers the unfinished
 * record IDs and passes each one in turn to SyncModel. SyncModel picks an upload flow by the
 * stored type name and calls App.SessionManager, saving the reply, the updated object and any new
 * stage after every call, so a failed run resumes from the last completed step. Static semaphores
 * let only one SyncModel and one timer run at a time.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using PelnoTra.Models;
using PelnoTra.Helpers;
using System.Linq;
using Realms;
using System.Linq.Expressions;

using System.Threading.Tasks;
using Xamarin.Forms;
using System.Threading;
using Newtonsoft.Json;

using Newtonsoft.Json.Linq;


namespace PelnoTra.Managers
{
    /// <summary>
    /// The instance query and write methods use the Realm opened in the constructor, while
    /// SyncModel and the static helpers open their own instances, because a Realm instance is tied
    /// to the thread that opened it.
    /// </summary>
    public class OutboxManager
    {
        
        Realm realmDatabase;
        public OutboxManager()
        {
            // Opens the default Realm on the constructing thread, so the methods that use this
            // field work only on the thread that built the manager.
            realmDatabase = Realm.GetInstance();
        }

        /// <summary>
        /// Looks the record up by primary key alone. The user is only tested for null and is never
        /// compared with the record's User_ID; a null user or an unknown ID gives null.
        /// </summary>
        public OutboxModel GetModel(User user, string ID)
        {
            if (user != null)
            {
                return realmDatabase.Find<OutboxModel>(ID);
            }
            return null;
        }
        /// <summary>
        /// Returns the user's records, at any stage, whose converted type name equals the full type
        /// name from modelType.ToString(). A null user gives null here, not the empty list that the
        /// two methods below return.
        /// </summary>
        public List<OutboxModel> GetOfflineModels(User user, Type modelType)
        {
            if (user != null)
            {
                var modelTypeString = modelType.ToString();
                return realmDatabase.All<OutboxModel>().Where(c => c.User_ID == user.ID).Where(c => c.OutboxObjectTypeConverted == modelTypeString).ToList();
            }
            return null;

        }

        /// <summary>
        /// Lists records not yet at the finished stage. The user argument only gates the call, and
        /// the filter uses App.SessionManager.CurrentUser.ID, so the result follows the session
        /// user. RunOutboxSync and OutboxSyncRequired depend on this list, and a null user gives an
        /// empty list, which reads as nothing to sync.
        /// </summary>
        public List<OutboxModel> GetOutgoingModels(User user)
        {
            if (user != null)
            {
                return realmDatabase.All<OutboxModel>().Where(c => c.User_ID == App.SessionManager.CurrentUser.ID).Where(c => c.CurrentStage != (int)OutboxStage.FINISHED).ToList();
            }
            return new List<OutboxModel>();
        }

        /// <summary>
        /// Counterpart of GetOutgoingModels: records at the finished stage for the session user, so
        /// the two lists together cover every record of that user.
        /// </summary>
        public List<OutboxModel> GetSentModels(User user)
        {
            if (user != null)
            {
                return realmDatabase.All<OutboxModel>().Where(c => c.User_ID == App.SessionManager.CurrentUser.ID).Where(c => c.CurrentStage == (int)OutboxStage.FINISHED).ToList();
            }
            return new List<OutboxModel>();
        }

        /// <summary>
        /// Queues newObject for upload. Its runtime type name and its JSON are stored so that
        /// SyncModel can later choose a flow by type and rebuild the object, and the stage is left
        /// at the model's default. A null user gives null and stores nothing.
        /// </summary>
        public OutboxModel CreateOutboxModel(User user, object newObject)
        {
            if (user != null)
            {
                OutboxModel offlineItem = new OutboxModel();
                realmDatabase.Write(() =>
                {
                    offlineItem.User_ID = user.ID;
                    offlineItem.DateAdded = DateTime.UtcNow;
                    // A null newObject throws here, before Add, so no record is stored.
                    offlineItem.OutboxObjectType = newObject.GetType().ToString();
                    offlineItem.OutboxObject = JsonConvert.SerializeObject(newObject);
                    realmDatabase.Add(offlineItem);
                });
                // Sent after Write has committed, so listeners that query the outbox see the new
                // record. StartAutoSync then makes sure a timer will ask for a sync.
                MessagingCenter.Send(this, "OutboxChanged");
                StartAutoSync();
                return offlineItem;
            }
            return null;
        }

        /// <summary>
        /// Removes one record, and the user argument is unused. A null record removes nothing, yet
        /// the change message is still sent and true is returned, as on every path that does not
        /// throw.
        /// </summary>
        public bool DeleteOutboxModel(User user, OutboxModel modelToDelete)
        {
            if (modelToDelete != null)
            {//Ignore cascades because we're not really storing the objects individually
                realmDatabase.Write(() =>
                {
                    realmDatabase.Remove(modelToDelete);
                });
            }
            MessagingCenter.Send(this, "OutboxChanged");

            return true;
        }

        /// <summary>
        /// Shared by every OutboxManager instance. SyncModel holds it for its whole run, so syncs
        /// of different records never interleave, even when separate managers or threads start
        /// them.
        /// </summary>
        static SemaphoreSlim syncLock = new SemaphoreSlim(1);
        /// <summary>
        /// Held by the running auto-sync timer from its start until it stops, so at most one timer
        /// exists. StartAutoSync takes it without waiting.
        /// </summary>
        static SemaphoreSlim autoSyncLock = new SemaphoreSlim(1);

        /// <summary>
        /// Moves one record as far through its upload flow as the server allows. Returns false when
        /// a step fails or the record is missing or already finished. Returns true otherwise, which
        /// includes unknown types, objects that fail to load and a form still waiting on photos.
        /// Exceptions from SessionManager propagate after the lock is released.
        /// </summary>
        public async Task<bool> SyncModel(string modelToSyncID)
        {
            // Waits instead of skipping, so a second call queues behind the current one.
            await syncLock.WaitAsync();

            try
            {
                OutboxModel model = Realm.GetInstance().Find<OutboxModel>(modelToSyncID);

                // Stage 3 marks a record as fully sent; it returns false here, although no upload
                // failed. A record deleted since the sync list was gathered returns false too.
                if (model == null || model.CurrentStage == (int)OutboxStage.FINISHED) { return false; } //Bail out if it's already synced



                // Form flow
                if (model.OutboxObjectTypeConverted == typeof(Form).ToString())
                {
                    // If LoadedObject is null or not a Form, this whole flow is skipped and the
                    // call ends with true.
                    var form = model.LoadedObject as Form;
                    if (form != null)
                    {
                        // The three stage checks are separate ifs, not else-ifs, so one call can
                        // run from the first stage to the finished one. Example: a form with two
                        // unsent local photos, with every call succeeding, gets its response ID,
                        // uploads both photos, reaches the photos stage and is submitted, all in a
                        // single call.
                        if (model.CurrentStage == (int)OutboxStage.NOT_STARTED)
                        {
                            // Set only on the in-memory form. It reaches storage only with the
                            // success write below, so a failed call leaves the stored JSON
                            // unchanged.
                            form.FormResponse.IsUploading = true;
                            var response = await App.SessionManager.PutFormResponse(form.FormResponse, model.ID);
                            //While we have done the local database write, the code execution doesn't resume on the same thread, so we need to re-grab the realm instance
                            model = Realm.GetInstance().Find<OutboxModel>(modelToSyncID);
                            // The raw reply is saved before it is checked, so the record keeps the
                            // latest server reply whether or not the call succeeded.
                            model.Realm.Write(() =>
                            {
                                model.Response = JsonConvert.SerializeObject(response);
                            });
                            // Success needs a reply, no error and a nonzero response ID. The ID is
                            // copied into the form response and into every data item, and the
                            // stage advances in the same transaction as the re-serialized form, so
                            // the new stage is never stored without the IDs.
                            if (response != null && response.Error == null && response.FormResponseID != 0)
                            { // successful, we need to store the data.
                                form.FormResponse.ID = response.FormResponseID;
                                foreach (FormResponseData data in form.FormResponse.ResponseData)
                                {
                                    data.FormResponseID = response.FormResponseID;
                                }
                                model.Realm.Write(() =>
                                {
                                    model.OutboxObject = JsonConvert.SerializeObject(form);
                                    model.CurrentStage = (int)OutboxStage.FORM_RESPONSE_DATA;
                                });
                            }
                            // Sent on success and on failure alike, so listeners refresh after
                            // every server call.
                            MessagingCenter.Send<OutboxManager>(this, "OutboxChanged");
                            // Exact negation of the success test above. Any failure stops here
                            // with the stage unchanged, so the next call retries the form
                            // response.
                            if (response == null || response.Error != null || response.FormResponseID == 0)
                            {
                                return false;
                            }
                        }

                        // Upload photos
                        if (model.CurrentStage == (int)OutboxStage.FORM_RESPONSE_DATA)
                        {
                            // Photos that are already Submitted, not local, or flagged for
                            // deletion are skipped, so after a failure a retry sends only the
                            // remaining ones.
                            foreach (FormResponseData data in form.FormResponse.ResponseData)
                            {
                                if (data == null)
                                {
                                    continue;
                                }
                                foreach (PhotoRecord photo in data.MediaFilePaths)
                                {
                                    if (photo.IsLocal && !photo.Submitted && !photo.Delete)
                                    {
                                        var response = await App.SessionManager.PutCheckFormPhoto(form.FormResponse, data, photo, model.ID);

                                        //While we have done the local database write, the code execution doesn't resume on the same thread, so we need to re-grab the realm instance
                                        model = Realm.GetInstance().Find<OutboxModel>(modelToSyncID);
                                        model.Realm.Write(() =>
                                        {
                                            model.Response = JsonConvert.SerializeObject(response);
                                        });
                                        if (response != null && response.Success && response.Error == null)
                                        {
                                            // Marked and saved one photo at a time. Example: with
                                            // three photos where the third fails, the first two
                                            // are stored as Submitted, the call returns false, and
                                            // the next call uploads only the third.
                                            photo.Submitted = true; // If they are successfully submitted
                                            model.Realm.Write(() =>
                                            {
                                                model.OutboxObject = JsonConvert.SerializeObject(form);
                                            });
                                        }
                                        MessagingCenter.Send<OutboxManager>(this, "OutboxChanged");
                                        if (response == null || !response.Success || response.Error != null)
                                        {
                                            return false;
                                        }
                                    }
                                }
                            }
                            // Both counts come from the form itself. If they differ, the stage
                            // stays where it is, the submit block below is skipped and the call
                            // still returns true.
                            int numPhotos = form.NumLocalPhotos();
                            int numSuccessful = form.NumLocalPhotosSubmitted();
                            if (numPhotos == numSuccessful) // This includes the case 0==0
                            { //We've synced everything, and we're ready for submission
                                model.Realm.Write(() =>
                                {
                                    model.CurrentStage = (int)OutboxStage.PHOTOS;
                                });
                            }
                        }


                        // Reached in the same call right after the photos, or on a later call if
                        // an earlier submission failed.
                        if (model.CurrentStage == (int)OutboxStage.PHOTOS)
                        {
                            var response = await App.SessionManager.SubmitSavedCheckFormResponse((int)form.FormResponse.ID, model.ID);
                            //While we have done the local database write, the code execution doesn't resume on the same thread, so we need to re-grab the realm instance
                            model = Realm.GetInstance().Find<OutboxModel>(modelToSyncID);
                            model.Realm.Write(() =>
                            {
                                model.Response = JsonConvert.SerializeObject(response);
                            });
                            // CANNOT_FINISH_FINISHED_FORM - this is an error, but one that requires us to still proceed with the writes etc below.
                            if (response != null && ((response.Success && response.Error == null) || (response.Error != null && response.Error.ID == ErrorType.CANNOT_FINISH_FINISHED_FORM)))
                            {
                                // Cleared before the final serialization, so the stored finished
                                // form no longer shows as uploading.
                                form.FormResponse.IsUploading = false;
                                model.Realm.Write(() =>
                                {
                                    model.OutboxObject = JsonConvert.SerializeObject(form);
                                    model.CurrentStage = (int)OutboxStage.FINISHED;
                                    // Local time, unlike DateAdded, which is stored in UTC.
                                    model.DateSubmitted = DateTime.Now;
                                });
                            }

                            MessagingCenter.Send<OutboxManager>(this, "OutboxChanged");
                            // Exact negation of the finishing test. A reply that is neither a
                            // success nor the already-finished error leaves the stage at photos,
                            // so the next call submits again.
                            if (response == null || ((!response.Success || response.Error != null) && (response.Error == null || response.Error.ID != ErrorType.CANNOT_FINISH_FINISHED_FORM)))
                            {
                                return false;
                            }
                        }
                    }
                }
                else if (model.OutboxObjectTypeConverted == typeof(ServiceLog).ToString())
                {
                    // No stage is checked in this flow. Progress lives in the object itself: each
                    // uploaded file's new ID is saved into the stored JSON, and files that already
                    // have an ID are skipped next time.
                    var serviceLog = model.LoadedObject as ServiceLog;
                    if (serviceLog != null)
                    {
                        bool shouldUploadServiceLog = true;
                        foreach (FileRecord file in serviceLog.AllFileRecords)
                        {
                            // Only files that have no server ID and are not dynamic are uploaded.
                            // Dynamic files and files already sent pass straight through.
                            if (file.ID == null && !file.IsDynamic)
                            {
                                var response = await App.SessionManager.PutFile(file, model.ID);
                                model = Realm.GetInstance().Find<OutboxModel>(modelToSyncID);
                                model.Realm.Write(() =>
                                {
                                    model.Response = JsonConvert.SerializeObject(response);
                                });
                                // A file counts as sent only if the reply carries a FileRecord
                                // with an ID. That ID is copied onto the local file before the
                                // whole log is re-serialized.
                                if (response != null && response.Error == null && response.FileRecord?.ID != null)
                                { // successful, we need to store the data.
                                    file.ID = response.FileRecord.ID;
                                    model.Realm.Write(() =>
                                    {
                                        model.OutboxObject = JsonConvert.SerializeObject(serviceLog);
                                    });
                                }
                                MessagingCenter.Send<OutboxManager>(this, "OutboxChanged");
                                // Any file failure ends the call here, so the log itself is not
                                // sent in this call.
                                if  (response == null || response.Error != null || response.FileRecord?.ID == null)
                                {
                                    return false;
                                }
                                shouldUploadServiceLog = shouldUploadServiceLog && file.ID != null;
                            }
                        }

                        if (shouldUploadServiceLog)
                        {
                            var response = await App.SessionManager.PutServiceLog(serviceLog, model.ID);
                            model = Realm.GetInstance().Find<OutboxModel>(modelToSyncID);
                            model.Realm.Write(() =>
                            {
                                model.Response = JsonConvert.SerializeObject(response);
                            });
                            // Success needs a nonzero ServiceLogID, which becomes the local log's
                            // ID. The stage then jumps straight to finished, because this flow has
                            // no middle stage.
                            if (response != null && response.Error == null && response.ServiceLogID != 0)
                            { // successful, we need to store the data.
                                serviceLog.ID = response.ServiceLogID;
                                model.Realm.Write(() =>
                                {
                                    model.OutboxObject = JsonConvert.SerializeObject(serviceLog);
                                    model.CurrentStage = (int)OutboxStage.FINISHED;
                                });
                            }
                            MessagingCenter.Send<OutboxManager>(this, "OutboxChanged");
                            if (response == null || response.Error != null || response.ServiceLogID == 0)
                            {
                                return false;
                            }

                        }

                    }
                }
                else if (model.OutboxObjectTypeConverted == typeof(TaskModel).ToString())
                {
                    // Same two-step flow as the service log. Files without an ID go first, each
                    // saved as it succeeds, then the task itself is sent, and a nonzero TaskID
                    // marks success and sets the finished stage.
                    var taskModel = model.LoadedObject as TaskModel;
                    if (taskModel != null)
                    {
                        bool shouldUploadTask = true;
                        foreach (FileRecord file in taskModel.AllFileRecords)
                        {
                            if (file.ID == null && !file.IsDynamic)
                            {
                                var response = await App.SessionManager.PutFile(file, model.ID);
                                model = Realm.GetInstance().Find<OutboxModel>(modelToSyncID);
                                model.Realm.Write(() =>
                                {
                                    model.Response = JsonConvert.SerializeObject(response);
                                });
                                if (response != null && response.Error == null && response.FileRecord?.ID != null)
                                { // successful, we need to store the data.
                                    file.ID = response.FileRecord.ID;
                                    model.Realm.Write(() =>
                                    {
                                        model.OutboxObject = JsonConvert.SerializeObject(taskModel);
                                    });
                                }
                                MessagingCenter.Send<OutboxManager>(this, "OutboxChanged");
                                if (response == null || response.Error != null || response.FileRecord?.ID == null)
                                {
                                    return false;
                                }
                                shouldUploadTask = shouldUploadTask && file.ID != null;
                            }
                        }

                        if (shouldUploadTask)
                        {
                            var response = await App.SessionManager.PutTask(taskModel, model.ID);
                            model = Realm.GetInstance().Find<OutboxModel>(modelToSyncID);
                            model.Realm.Write(() =>
                            {
                                model.Response = JsonConvert.SerializeObject(response);
                            });
                            if (response != null && response.Error == null && response.TaskID != 0)
                            { // successful, we need to store the data.
                                taskModel.ID = response.TaskID;
                                model.Realm.Write(() =>
                                {
                                    model.OutboxObject = JsonConvert.SerializeObject(taskModel);
                                    model.CurrentStage = (int)OutboxStage.FINISHED;
                                });
                            }
                            MessagingCenter.Send<OutboxManager>(this, "OutboxChanged");
                            if (response == null || response.Error != null || response.TaskID == 0)
                            {
                                return false;
                            }

                        }

                    }
                }

                else if (model.OutboxObjectTypeConverted == typeof(FormResponse).ToString())
                {
                    // Same three-stage flow as the Form branch, run on a bare form response rather
                    // than one held inside a form, so a record queued as a FormResponse resumes in
                    // the same way.
                    var formResponse = model.LoadedObject as FormResponse;
                    if (formResponse != null)
                    {
                        if (model.CurrentStage == (int)OutboxStage.NOT_STARTED)
                        {
                            formResponse.IsUploading = true;
                            var response = await App.SessionManager.PutFormResponse(formResponse, model.ID);
                            //While we have done the local database write, the code execution doesn't resume on the same thread, so we need to re-grab the realm instance
                            model = Realm.GetInstance().Find<OutboxModel>(modelToSyncID);
                            model.Realm.Write(() =>
                            {
                                model.Response = JsonConvert.SerializeObject(response);
                            });
                            if (response != null && response.Error == null && response.FormResponseID != 0)
                            { // successful, we need to store the data.
                                formResponse.ID = response.FormResponseID;
                                foreach (FormResponseData data in formResponse.ResponseData)
                                {
                                    data.FormResponseID = response.FormResponseID;
                                }
                                model.Realm.Write(() =>
                                {
                                    model.OutboxObject = JsonConvert.SerializeObject(formResponse);
                                    model.CurrentStage = (int)OutboxStage.FORM_RESPONSE_DATA;
                                });
                            }
                            MessagingCenter.Send<OutboxManager>(this, "OutboxChanged");
                            if (response == null || response.Error != null || response.FormResponseID == 0)
                            {
                                return false;
                            }
                        }

                        // Upload photos
                        if (model.CurrentStage == (int)OutboxStage.FORM_RESPONSE_DATA)
                        {
                            foreach (FormResponseData data in formResponse.ResponseData)
                            {
                                foreach (PhotoRecord photo in data.MediaFilePaths)
                                {
                                    if (photo.IsLocal && !photo.Submitted && !photo.Delete)
                                    {
                                        var response = await App.SessionManager.PutCheckFormPhoto(formResponse, data, photo, model.ID);
                                        //While we have done the local database write, the code execution doesn't resume on the same thread, so we need to re-grab the realm instance
                                        model = Realm.GetInstance().Find<OutboxModel>(modelToSyncID);
                                        model.Realm.Write(() =>
                                        {
                                            model.Response = JsonConvert.SerializeObject(response);
                                        });
                                        if (response != null && response.Success && response.Error == null)
                                        {
                                            // Saved per photo, as in the Form branch, so a later
                                            // failure does not lose the photos already sent.
                                            photo.Submitted = true; // If they are successfully submitted
                                            model.Realm.Write(() =>
                                            {
                                                model.OutboxObject = JsonConvert.SerializeObject(formResponse);
                                            });
                                        }
                                        MessagingCenter.Send<OutboxManager>(this, "OutboxChanged");
                                        if (response == null || !response.Success || response.Error != null)
                                        {
                                            return false;
                                        }
                                    }
                                }
                            }
                            int numPhotos = formResponse.NumLocalPhotos();
                            int numSuccessful = formResponse.NumLocalPhotosSubmitted();
                            if (numPhotos == numSuccessful) // This includes the case 0==0
                            { //We've synced everything, and we're ready for submission
                                model.Realm.Write(() =>
                                {
                                    model.CurrentStage = (int)OutboxStage.PHOTOS;
                                });
                            }
                        }


                        if (model.CurrentStage == (int)OutboxStage.PHOTOS)
                        {
                            // The response ID stored in the first stage is what identifies the
                            // saved response to submit.
                            var response = await App.SessionManager.SubmitSavedCheckFormResponse((int)formResponse.ID, model.ID);
                            //While we have done the local database write, the code execution doesn't resume on the same thread, so we need to re-grab the realm instance
                            model = Realm.GetInstance().Find<OutboxModel>(modelToSyncID);
                            model.Realm.Write(() =>
                            {
                                model.Response = JsonConvert.SerializeObject(response);
                            });
                            // CANNOT_FINISH_FINISHED_FORM - this is an error, but one that requires us to still proceed with the writes etc below.
                            if (response != null && ((response.Success && response.Error == null) || (response.Error != null && response.Error.ID == ErrorType.CANNOT_FINISH_FINISHED_FORM)))
                            {
                                formResponse.IsUploading = false;
                                model.Realm.Write(() =>
                                {
                                    model.OutboxObject = JsonConvert.SerializeObject(formResponse);
                                    model.CurrentStage = (int)OutboxStage.FINISHED;
                                    model.DateSubmitted = DateTime.Now;
                                });
                            }

                            MessagingCenter.Send<OutboxManager>(this, "OutboxChanged");
                            if (response == null || ((!response.Success || response.Error != null) && (response.Error == null || response.Error.ID != ErrorType.CANNOT_FINISH_FINISHED_FORM)))
                            {
                                return false;
                            }
                        }
                    }
                }
                else if (model.OutboxObjectTypeConverted == typeof(EquipmentNote).ToString())
                {
                    // A single call. Success needs Success with no error, and the stage then goes
                    // straight to finished; a failure leaves the stage untouched, so the next call
                    // sends the whole note again.
                    var equipmentNote = model.LoadedObject as EquipmentNote;

                    if (equipmentNote != null)
                    {
                        var response = await App.SessionManager.PutEquipmentNote(equipmentNote, model.ID);
                        //While we have done the local database write, the code execution doesn't resume on the same thread, so we need to re-grab the realm instance
                        model = Realm.GetInstance().Find<OutboxModel>(modelToSyncID);
                        model.Realm.Write(() =>
                        {
                            model.Response = JsonConvert.SerializeObject(response);
                        });
                        if (response != null && response.Success && response.Error == null)
                        {
                            model.Realm.Write(() =>
                            {
                                model.OutboxObject = JsonConvert.SerializeObject(equipmentNote);
                                model.CurrentStage = (int)OutboxStage.FINISHED;
                            });
                        }
                        MessagingCenter.Send<OutboxManager>(this, "OutboxChanged");
                        if (response == null || !response.Success || response.Error != null)
                        {
                            return false;
                        }
                    }
                }
                else if (model.OutboxObjectTypeConverted == typeof(EquipmentTag).ToString())
                {
                    // Same single-call flow as equipment notes.
                    var equipmentTag = model.LoadedObject as EquipmentTag;

                    if (equipmentTag != null)
                    {
                        var response = await App.SessionManager.PutEquipmentTag(equipmentTag, model.ID);
                        //While we have done the local database write, the code execution doesn't resume on the same thread, so we need to re-grab the realm instance
                        model = Realm.GetInstance().Find<OutboxModel>(modelToSyncID);
                        model.Realm.Write(() =>
                        {
                            model.Response = JsonConvert.SerializeObject(response);
                        });
                        if (response != null && response.Success && response.Error == null)
                        {
                            model.Realm.Write(() =>
                            {
                                model.OutboxObject = JsonConvert.SerializeObject(equipmentTag);
                                model.CurrentStage = (int)OutboxStage.FINISHED;
                            });
                        }
                        MessagingCenter.Send<OutboxManager>(this, "OutboxChanged");
                        if (response == null || !response.Success || response.Error != null)
                        {
                            return false;
                        }
                    }
                }
                else if (model.OutboxObjectTypeConverted == typeof(Equipment).ToString() ||
                    model.OutboxObjectTypeConverted == typeof(EquipmentAssignment).ToString() ||
                    model.OutboxObjectTypeConverted == typeof(EquipmentSpecifications).ToString())
                {
                    // Equipment details, assignment and specifications are each sent in one call,
                    // to the script of the page that queued them.
                    var equipment = model.LoadedObject as Equipment;

                    if (equipment != null)
                    {
                        // The loaded object's runtime type picks the call. EquipmentAssignment is
                        // tested first, then EquipmentSpecifications, and anything else goes to
                        // PutEquipment.
                        var response = equipment is EquipmentAssignment equipmentAssignment ? await App.SessionManager.PutEquipmentAssignment(equipmentAssignment, model.ID)
                            : equipment is EquipmentSpecifications equipmentSpecifications ? await App.SessionManager.PutEquipmentSpecifications(equipmentSpecifications, model.ID)
                            : await App.SessionManager.PutEquipment(equipment, model.ID);
                        //While we have done the local database write, the code execution doesn't resume on the same thread, so we need to re-grab the realm instance
                        model = Realm.GetInstance().Find<OutboxModel>(modelToSyncID);
                        model.Realm.Write(() =>
                        {
                            model.Response = JsonConvert.SerializeObject(response);
                        });
                        if (response != null && response.Success && response.Error == null)
                        {
                            model.Realm.Write(() =>
                            {
                                model.OutboxObject = JsonConvert.SerializeObject(equipment);
                                model.CurrentStage = (int)OutboxStage.FINISHED;
                            });
                        }
                        MessagingCenter.Send<OutboxManager>(this, "OutboxChanged");
                        if (response == null || !response.Success || response.Error != null)
                        {
                            return false;
                        }
                    }
                }
                else if (model.OutboxObjectTypeConverted == typeof(ResourceModel).ToString())
                {
                    var resourceModel = model.LoadedObject as ResourceModel;
                    if (resourceModel != null)
                    {
                        // Resources follow the task flow: upload each file without an ID, then
                        // send the resource, and only full success sets stage 3.
                        bool shouldUploadResource = true;
                        foreach (FileRecord file in resourceModel.AllFileRecords)
                        {
                            if (file.ID == null && !file.IsDynamic)
                            {
                                var response = await App.SessionManager.PutFile(file, model.ID);
                                model = Realm.GetInstance().Find<OutboxModel>(modelToSyncID);
                                model.Realm.Write(() =>
                                {
                                    model.Response = JsonConvert.SerializeObject(response);
                                });
                                if (response != null && response.Error == null && response.FileRecord?.ID != null)
                                { // successful, we need to store the data.
                                    file.ID = response.FileRecord.ID;
                                    model.Realm.Write(() =>
                                    {
                                        model.OutboxObject = JsonConvert.SerializeObject(resourceModel);
                                    });
                                }
                                MessagingCenter.Send<OutboxManager>(this, "OutboxChanged");
                                if (response == null || response.Error != null || response.FileRecord?.ID == null)
                                {
                                    return false;
                                }
                                shouldUploadResource = shouldUploadResource && file.ID != null;
                            }
                        }

                        if (shouldUploadResource)
                        {
                            var response = await App.SessionManager.PutResource(resourceModel, model.ID);
                            model = Realm.GetInstance().Find<OutboxModel>(modelToSyncID);
                            model.Realm.Write(() =>
                            {
                                model.Response = JsonConvert.SerializeObject(response);
                            });
                            // Unlike the task flow, success is judged by Success with no error
                            // rather than by a nonzero ID. The reply's ID is copied onto the
                            // resource whatever its value.
                            if (response != null && response.Success && response.Error == null)
                            { // successful, we need to store the data.
                                resourceModel.ID = response.ID;
                                model.Realm.Write(() =>
                                {
                                    model.OutboxObject = JsonConvert.SerializeObject(resourceModel);
                                    model.CurrentStage = (int)OutboxStage.FINISHED;
                                });
                            }
                            MessagingCenter.Send<OutboxManager>(this, "OutboxChanged");
                            if (response == null || !response.Success || response.Error != null)
                            {
                                return false;
                            }
                        }
                    }
                }

                // Reached only when no step returned false. After a successful step this is a
                // second change message in the same call.
                MessagingCenter.Send<OutboxManager>(this, "OutboxChanged");
            }
            finally
            {
                // Runs on every return and on exceptions, so a failed upload cannot leave later
                // syncs blocked.
                syncLock.Release();
            }
            
            return true;
        }


        //Convenience functions for autosyncing
        public static bool OutboxSyncRequired()
        {
            // A new manager opens a Realm on the calling thread, so the timer callback can query
            // from whatever thread it runs on. The result is true when the session user has any
            // record short of the finished stage; with no session user the list is empty and the
            // result is false.
            OutboxManager outboxManager = new OutboxManager();

            return outboxManager.GetOutgoingModels(App.SessionManager.CurrentUser).Count > 0;
        }

        /// <summary>
        /// Starts the one-minute sync timer unless one is already running. It always returns true
        /// at once, before the timer is even scheduled, so the caller cannot tell whether a timer
        /// was started.
        /// </summary>
        public static bool StartAutoSync()
        {
            Task.Run(async () =>
            {
                TimeSpan timerlength = TimeSpan.FromMinutes(1);

                // A zero timeout tries the semaphore without waiting. If a timer already holds it,
                // this call does nothing, and the running timer sees new records on its next tick.
                if (await autoSyncLock.WaitAsync(0))
                {
                    // Device.StartTimer repeats while the callback returns true, and its first
                    // tick comes one interval after the start, not at once.
                    Device.StartTimer(timerlength, () =>
                    {
                        bool recurring = true;
                        try
                        {
                            // Nothing is left to send, so the timer stops. Setting recurring first
                            // lets the finally block release the lock, so a later StartAutoSync
                            // can start a fresh timer.
                            if (!OutboxSyncRequired())
                            {
                                recurring = false;
                                return false;
                            }
                            else
                            {
                                // The timer only asks for a sync; the sync itself is left to
                                // whoever subscribes to this message.
                                MessagingCenter.Send(new StartSyncTaskMessage(), "StartSyncTaskMessage");
                            }
                            // Checked again after the request. The requested sync need not have
                            // finished yet, so the timer may keep running and stop on a later
                            // tick. Example: a record that finishes at 90 s keeps the timer alive
                            // at the 60 s tick and ends it at the 120 s tick.
                            recurring = OutboxSyncRequired();
                            return recurring;
                        }
                        finally
                        {
                            // Released only when the timer stops, so the semaphore stays held
                            // across every tick while the timer lives.
                            if (!recurring)
                            {
                                autoSyncLock.Release();
                            }
                        }
                    });
                }
            });
            return true;
        }

        /// <summary>
        /// The token goes only to Task.Run, so it can cancel the run only before it starts; once
        /// running, the sync never observes it.
        /// </summary>
        public static Task RunOutboxSync(CancellationToken token) => Task.Run(async () => await RunOutboxSync(), token);

        /// <summary>
        /// Syncs every outgoing record of the session user, one after another. IDs are gathered up
        /// front and each record is found again inside SyncModel, so a record that is finished or
        /// deleted in the meantime just returns false.
        /// </summary>
        public static async Task RunOutboxSync()
        {
            OutboxManager outboxManager = new OutboxManager();

            // Start timing
            Stopwatch sw = new Stopwatch();
            sw.Start();


            List<string> modelIDs = outboxManager.GetOutgoingModels(App.SessionManager.CurrentUser).Select(m => m.ID).ToList();

            foreach (String modelID in modelIDs)
            {
                // The result is ignored, so a failed record does not stop the rest. An exception
                // from SyncModel, however, ends the loop and skips the timestamp and message
                // below.
                await outboxManager.SyncModel(modelID);
                
            }
            // Stop timing
            sw.Stop();

            // Written even when every record failed, because the results are not checked.
            Settings.OutboxLastSynced = DateTime.Now.ToUniversalTime(); //Only record time if we go through the sync
            //Call to ask all windows to re-layout if we've synced
            MessagingCenter.Send(new SyncStatusUpdatedMessage(), "Updated");
        }
        
    }

}
