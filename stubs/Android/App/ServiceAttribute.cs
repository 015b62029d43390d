// Stand-in for Mono.Android: Android.App.ServiceAttribute, the manifest entry of a service.
using System;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }

        public bool Exported { get; set; }

        public string Permission { get; set; }
    }
}
