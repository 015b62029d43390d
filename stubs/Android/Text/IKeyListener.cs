// Stand-in for Mono.Android: a key listener decides which typed keys a TextView accepts.
namespace Android.Text.Method
{
    public interface IKeyListener
    {
        InputTypes InputType { get; }

        // The part of the typed text that the listener lets through.
        string Filter(string typed);
    }
}
