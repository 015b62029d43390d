// Stand-in for Mono.Android: Android.OS.Bundle, the saved state an activity is created with (always empty here).
namespace Android.OS
{
    public class Bundle
    {
    }
}
