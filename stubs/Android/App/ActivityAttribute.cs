// Stand-in for Mono.Android: Android.App.ActivityAttribute; the device program starts the activity marked MainLauncher.
using System;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public bool MainLauncher { get; set; }
    }
}
