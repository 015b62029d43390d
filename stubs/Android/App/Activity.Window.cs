// Stand-in for Mono.Android: the window of an activity.
using Android.Views;

namespace Android.App
{
    public partial class Activity
    {
        public Window Window { get; } = new Window();
    }
}
