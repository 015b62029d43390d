/*
 * Read-only loading flag paired with a setter method that returns bool.
 */
namespace PelnoTra.Interfaces
{
    public interface IIsLoading
    {
        bool IsLoading { get; }
        bool SetIsLoading(bool value);
    }
}
