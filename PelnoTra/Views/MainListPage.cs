namespace PelnoTra.Views
{
    /// <summary>
    /// The home list of the detail area; it shows a MainListPageViewModel through the
    /// DynamicListPage layout and adds nothing.
    /// </summary>
    public class MainListPage : DynamicListPage
    {
        public MainListPage() : base()
        {
        }
    }
}
