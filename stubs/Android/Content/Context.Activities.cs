// Stand-in for Mono.Android: starting another app's activity (a file viewer, a settings page) prints
// what the phone would open. The phone has a viewer for each type that MimeTypeMap knows.
using System;

namespace Android.Content
{
    public partial class Context
    {
        public virtual void StartActivity(Intent intent)
        {
            if (intent.Action == Intent.ActionView && intent.Type == null)
                throw new ActivityNotFoundException("No Activity found to handle " + intent);
            Console.WriteLine("[opens] " + intent);
        }
    }
}
