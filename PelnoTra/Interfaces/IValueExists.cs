/*
 * Exposes one read-only bool, HasValue, for implementers to report.
 */
namespace PelnoTra.Interfaces
{
    public interface IValueExists
    {
        bool HasValue { get; }
    }
}
