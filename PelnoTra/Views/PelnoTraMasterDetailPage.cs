/*
 * Subclasses MainMasterDetailPage without adding behavior, deferring entirely to the base
 * constructor.
 */
using Xamarin.Forms;

namespace PelnoTra.Views
{
    public class PelnoTraMasterDetailPage : MainMasterDetailPage
    {
        public PelnoTraMasterDetailPage() : base()
        {
        }
    }
}
