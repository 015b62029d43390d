// Stand-in for Mono.Android: a key listener decides which keys a TextView accepts.
namespace Android.Text.Method
{
    public interface IKeyListener
    {
        InputTypes InputType { get; }
    }
}
