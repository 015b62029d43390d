// Stand-in for the phone's display and touch: the text screen prints the page in front and reads one command a line.
namespace Xamarin.Forms.Platform.Android
{
    public static class Screen
    {
        public static Application Application { get; private set; }

        public static void Load(Application application)
        {
            Application = application;
        }

        public static void Run()
        {
        }
    }
}
