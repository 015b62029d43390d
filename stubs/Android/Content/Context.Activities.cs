// Stand-in for Mono.Android: starting another app's activity (a file viewer, a settings page) prints
// what the phone would open.
using System;

namespace Android.Content
{
    public partial class Context
    {
        public virtual void StartActivity(Intent intent)
        {
            Console.WriteLine("[opens] " + intent);
        }
    }
}
