/*
 * Message and argument types passed between parts of the app, for example through MessagingCenter.
 * The sync and status types carry no data and act only as signals. UserChangedMessage carries a
 * User and PrevUserChangedMessage an int.
 */
using Xamarin.Forms;
using PelnoTra.Models;

namespace PelnoTra
{
    public class StartSyncTaskMessage
    {
    }

    public class StopSyncTaskMessage
    {
    }

    public class CancelledMessage
    {
        public string Message { get; set; }
    }

    public class SyncStatusUpdatedMessage
    {
    }

    public class OpenTaskPageArgs
    {
        public FormResponseData formResponseData { get; set; }
        public TaskModel taskModel { get; set; }
    }

    /// <summary>
    /// App's constructor subscribes to this type under "UserChangedMessage", but it reads the user
    /// from SessionManager rather than from Message.
    /// </summary>
    public class UserChangedMessage
    {
        public User Message { get; set; }
        public UserChangedMessage(User user)
        {
            Message = user;
        }
    }

    public class PrevUserChangedMessage
    {
        public int Message { get; set; }
        public PrevUserChangedMessage(int prevUser)
        {
            Message = prevUser;
        }
    }
}
