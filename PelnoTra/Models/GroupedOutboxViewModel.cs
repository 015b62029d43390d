using System.Collections.ObjectModel;

namespace PelnoTra.Models
{
    /// <summary>
    /// One group of the outbox list ("Outgoing" or "Sent") with its header.
    /// </summary>
    public class GroupedOutboxViewModel : ObservableCollection<OutboxViewModel>
    {
        public string Title { get; set; }
    }
}
