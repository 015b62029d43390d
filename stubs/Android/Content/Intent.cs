// Stand-in for Mono.Android: Android.Content.Intent, a request to open something in another activity.
using System.Text;

namespace Android.Content
{
    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";

        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; }

        public Android.Net.Uri Data { get; private set; }

        public string Type { get; private set; }

        public ActivityFlags Flags { get; private set; }

        /// <summary>
        /// Unlike Android, which clears any type set before, this SetData leaves Type as it was.
        /// </summary>
        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public override string ToString()
        {
            var text = new StringBuilder(Action);
            if (Data != null)
                text.Append(' ').Append(Data);
            if (Type != null)
                text.Append(" (").Append(Type).Append(')');
            return text.ToString();
        }
    }
}
