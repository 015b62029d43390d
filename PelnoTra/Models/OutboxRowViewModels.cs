/*
 * Turns queued outbox items into the texts of their list rows. OutboxResult gives the Result and
 * file-progress texts for the rows. Each OutboxViewModel subclass handles one queued type: it
 * reads OutboxObject as that type in LoadObject and builds its Title, Type label and
 * FileRecordProgress from the loaded object. Title and FileRecordProgress use whatever LoadObject
 * last stored in LoadedObject, and a null object gives the fallback title and empty progress. The
 * equipment assignment and equipment specifications rows reuse the equipment row's loading, title
 * and progress, and change only the Type label.
 */
using Newtonsoft.Json;

namespace PelnoTra.Models
{
    /// <summary>
    /// The Result text of an outbox row, from its stage and the server's last reply.
    /// </summary>
    static class OutboxResult
    {
        /// <summary>
        /// The checks run in order. A FINISHED stage gives "Sent" even when an error reply is
        /// stored; otherwise an error decides the text, and only without one does the stage choose
        /// between waiting and partly sent.
        /// </summary>
        public static string Get(OutboxViewModel row)
        {
            if (row.CurrentStage == (int)OutboxStage.FINISHED)
            {
                return "Sent";
            }

            // A missing reply, and a reply without an error, both fall through to the stage check.
            Error error = row.LoadedResponse?.Error;
            if (error != null)
            {
                // Connection errors, as IsCachableError picks them, leave the item queued. For
                // example, stage NOT_STARTED with a DEVICE_OFFLINE reply gives "Waiting for a
                // connection", and WRONG_PASSWORD gives "Failed".
                return ErrorHelper.IsCachableError(error.ID) ? "Waiting for a connection" : "Failed";
            }

            // Any stage after NOT_STARTED and before FINISHED, with no error, gives "Partly sent".
            return row.CurrentStage == (int)OutboxStage.NOT_STARTED ? "Waiting to send" : "Partly sent";
        }

        /// <summary>
        /// For example "1 of 3 files sent"; empty when there are no local files.
        /// </summary>
        public static string Files(int sent, int total)
        {
            // A total of 0 gives empty text even when sent is not 0.
            return total == 0 ? "" : $"{sent} of {total} files sent";
        }
    }

    /// <summary>
    /// The row of a queued form response; its progress counts the response's local photos.
    /// </summary>
    public class FormResponseOutboxViewModel : OutboxViewModel
    {
        public FormResponseOutboxViewModel(OutboxModel model) : base(model)
        {
        }

        public override void LoadObject()
        {
            // An empty or whitespace OutboxObject leaves LoadedObject null; malformed JSON makes
            // DeserializeObject throw.
            LoadedObject = string.IsNullOrWhiteSpace(OutboxObject) ? null : JsonConvert.DeserializeObject<FormResponse>(OutboxObject);
        }

        public override string Title
        {
            get
            {
                // A title set on the row wins over anything taken from the object.
                if (!TitleOverrideEmpty)
                {
                    return TitleOverride;
                }
                var formResponse = LoadedObject as FormResponse;
                // The ?? operator skips only null, so an empty form name gives an empty title.
                // With no form name, the response's MajorName is used, and then the fixed text.
                return formResponse?.Form?.Name ?? formResponse?.MajorName ?? "Form response";
            }
        }

        /// <summary>
        /// A fixed label for the row's type, whatever the object holds.
        /// </summary>
        public override string Type { get { return "Form response"; } }

        /// <summary>
        /// Every row type here, the subclasses included, takes its Result from the same
        /// stage-and-error rule in OutboxResult.
        /// </summary>
        public override string Result { get { return OutboxResult.Get(this); } }

        public override string FileRecordProgress
        {
            get
            {
                var formResponse = LoadedObject as FormResponse;
                // The sent count is the local photos marked Submitted, and the total is those not
                // marked for deletion; for example, 1 and 3 give "1 of 3 files sent".
                return formResponse == null ? "" : OutboxResult.Files(formResponse.NumLocalPhotosSubmitted(), formResponse.NumLocalPhotos());
            }
        }
    }

    /// <summary>
    /// The row of a queued form itself, as opposed to a response to it.
    /// </summary>
    public class FormOutboxViewModel : OutboxViewModel
    {
        public FormOutboxViewModel(OutboxModel model) : base(model)
        {
        }

        public override void LoadObject()
        {
            LoadedObject = string.IsNullOrWhiteSpace(OutboxObject) ? null : JsonConvert.DeserializeObject<Form>(OutboxObject);
        }

        public override string Title
        {
            get
            {
                if (!TitleOverrideEmpty)
                {
                    return TitleOverride;
                }
                var form = LoadedObject as Form;
                // The form's Name comes first, then MajorName, then the fixed "Form".
                return form?.Name ?? form?.MajorName ?? "Form";
            }
        }

        public override string Type { get { return "Form"; } }

        public override string Result { get { return OutboxResult.Get(this); } }

        public override string FileRecordProgress
        {
            get
            {
                var form = LoadedObject as Form;
                // Form has its own photo counts, so a queued form also shows file progress.
                return form == null ? "" : OutboxResult.Files(form.NumLocalPhotosSubmitted(), form.NumLocalPhotos());
            }
        }
    }

    /// <summary>
    /// The row of a queued service log.
    /// </summary>
    public class ServiceLogOutboxViewModel : OutboxViewModel
    {
        public ServiceLogOutboxViewModel(OutboxModel model) : base(model)
        {
        }

        public override void LoadObject()
        {
            LoadedObject = string.IsNullOrWhiteSpace(OutboxObject) ? null : JsonConvert.DeserializeObject<ServiceLog>(OutboxObject);
        }

        public override string Title
        {
            get
            {
                if (!TitleOverrideEmpty)
                {
                    return TitleOverride;
                }
                var serviceLog = LoadedObject as ServiceLog;
                // Here MajorName comes before the name of the log's type, so the type name is used
                // only when MajorName is null.
                return serviceLog?.MajorName ?? serviceLog?.ServiceLogType?.Name ?? "Service log";
            }
        }

        public override string Type { get { return "Service log"; } }

        public override string Result { get { return OutboxResult.Get(this); } }

        public override string FileRecordProgress
        {
            get
            {
                var serviceLog = LoadedObject as ServiceLog;
                // The progress comes from the service log's own photo counts, read the same way as
                // for form responses.
                return serviceLog == null ? "" : OutboxResult.Files(serviceLog.NumLocalPhotosSubmitted(), serviceLog.NumLocalPhotos());
            }
        }
    }

    /// <summary>
    /// The row of a queued task.
    /// </summary>
    public class TaskModelOutboxViewModel : OutboxViewModel
    {
        public TaskModelOutboxViewModel(OutboxModel model) : base(model)
        {
        }

        public override void LoadObject()
        {
            LoadedObject = string.IsNullOrWhiteSpace(OutboxObject) ? null : JsonConvert.DeserializeObject<TaskModel>(OutboxObject);
        }

        public override string Title
        {
            get
            {
                if (!TitleOverrideEmpty)
                {
                    return TitleOverride;
                }
                var taskModel = LoadedObject as TaskModel;
                // The task's Title comes first, then MajorName, then "Task".
                return taskModel?.Title ?? taskModel?.MajorName ?? "Task";
            }
        }

        public override string Type { get { return "Task"; } }

        public override string Result { get { return OutboxResult.Get(this); } }

        public override string FileRecordProgress
        {
            get
            {
                var taskModel = LoadedObject as TaskModel;
                // A task that failed to load, or an empty object text, shows no progress.
                return taskModel == null ? "" : OutboxResult.Files(taskModel.NumLocalPhotosSubmitted(), taskModel.NumLocalPhotos());
            }
        }
    }

    /// <summary>
    /// The row of a queued equipment note.
    /// </summary>
    public class EquipmentNoteOutboxViewModel : OutboxViewModel
    {
        public EquipmentNoteOutboxViewModel(OutboxModel model) : base(model)
        {
        }

        public override void LoadObject()
        {
            LoadedObject = string.IsNullOrWhiteSpace(OutboxObject) ? null : JsonConvert.DeserializeObject<EquipmentNote>(OutboxObject);
        }

        public override string Title
        {
            get
            {
                if (!TitleOverrideEmpty)
                {
                    return TitleOverride;
                }
                var equipmentNote = LoadedObject as EquipmentNote;
                // The note's NumberFullName comes first, then MajorName, then the fixed text.
                return equipmentNote?.NumberFullName ?? equipmentNote?.MajorName ?? "Equipment note";
            }
        }

        public override string Type { get { return "Equipment note"; } }

        public override string Result { get { return OutboxResult.Get(this); } }

        /// <summary>
        /// Equipment note rows always show empty progress text, with no file count.
        /// </summary>
        public override string FileRecordProgress { get { return ""; } }
    }

    /// <summary>
    /// The row of a queued equipment tag.
    /// </summary>
    public class EquipmentTagOutboxViewModel : OutboxViewModel
    {
        public EquipmentTagOutboxViewModel(OutboxModel model) : base(model)
        {
        }

        public override void LoadObject()
        {
            LoadedObject = string.IsNullOrWhiteSpace(OutboxObject) ? null : JsonConvert.DeserializeObject<EquipmentTag>(OutboxObject);
        }

        public override string Title
        {
            get
            {
                if (!TitleOverrideEmpty)
                {
                    return TitleOverride;
                }
                var equipmentTag = LoadedObject as EquipmentTag;
                // With no equipment name, the tag's QRCode text stands as the title.
                return equipmentTag?.EquipmentNumberFullName ?? equipmentTag?.QRCode ?? "Equipment tag";
            }
        }

        public override string Type { get { return "Equipment tag"; } }

        public override string Result { get { return OutboxResult.Get(this); } }

        /// <summary>
        /// Tag rows have no file progress either.
        /// </summary>
        public override string FileRecordProgress { get { return ""; } }
    }

    /// <summary>
    /// The row of queued equipment, and the base of the assignment and specifications rows.
    /// </summary>
    public class EquipmentOutboxViewModel : OutboxViewModel
    {
        public EquipmentOutboxViewModel(OutboxModel model) : base(model)
        {
        }

        public override void LoadObject()
        {
            // The two subclasses below inherit this loader, so their objects are also read as
            // Equipment.
            LoadedObject = string.IsNullOrWhiteSpace(OutboxObject) ? null : JsonConvert.DeserializeObject<Equipment>(OutboxObject);
        }

        public override string Title
        {
            get
            {
                if (!TitleOverrideEmpty)
                {
                    return TitleOverride;
                }
                var equipment = LoadedObject as Equipment;
                // MajorName comes first, then Number, then "Equipment".
                return equipment?.MajorName ?? equipment?.Number ?? "Equipment";
            }
        }

        public override string Type { get { return "Equipment"; } }

        public override string Result { get { return OutboxResult.Get(this); } }

        /// <summary>
        /// Equipment rows, the two subclasses included, show no file progress.
        /// </summary>
        public override string FileRecordProgress { get { return ""; } }
    }

    /// <summary>
    /// Loads, titles and reports like an equipment row; only the Type label differs.
    /// </summary>
    public class EquipmentAssignmentOutboxViewModel : EquipmentOutboxViewModel
    {
        public EquipmentAssignmentOutboxViewModel(OutboxModel model) : base(model)
        {
        }

        public override string Type { get { return "Equipment assignment"; } }
    }

    /// <summary>
    /// Also reads its object as Equipment and shows the equipment title.
    /// </summary>
    public class EquipmentSpecificationsOutboxViewModel : EquipmentOutboxViewModel
    {
        public EquipmentSpecificationsOutboxViewModel(OutboxModel model) : base(model)
        {
        }

        public override string Type { get { return "Equipment specifications"; } }
    }

    /// <summary>
    /// The row of a queued resource.
    /// </summary>
    public class ResourceModelOutboxViewModel : OutboxViewModel
    {
        public ResourceModelOutboxViewModel(OutboxModel model) : base(model)
        {
        }

        public override void LoadObject()
        {
            LoadedObject = string.IsNullOrWhiteSpace(OutboxObject) ? null : JsonConvert.DeserializeObject<ResourceModel>(OutboxObject);
        }

        public override string Title
        {
            get
            {
                if (!TitleOverrideEmpty)
                {
                    return TitleOverride;
                }
                var resourceModel = LoadedObject as ResourceModel;
                // The resource's Title comes first, then MajorName, then "Resource".
                return resourceModel?.Title ?? resourceModel?.MajorName ?? "Resource";
            }
        }

        public override string Type { get { return "Resource"; } }

        public override string Result { get { return OutboxResult.Get(this); } }

        public override string FileRecordProgress
        {
            get
            {
                var resourceModel = LoadedObject as ResourceModel;
                // The progress comes from the resource's own local photo counts.
                return resourceModel == null ? "" : OutboxResult.Files(resourceModel.NumLocalPhotosSubmitted(), resourceModel.NumLocalPhotos());
            }
        }
    }
}
