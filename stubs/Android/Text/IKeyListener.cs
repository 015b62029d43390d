// Stand-in for Mono.Android: a key listener filters what can be typed into a TextView.
namespace Android.Text.Method
{
    public interface IKeyListener
    {
        InputTypes InputType { get; }

        string Filter(string text);
    }
}
