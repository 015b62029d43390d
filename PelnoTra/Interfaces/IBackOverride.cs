/*
 * Exposes one read-only command property, BackOverride, for implementers to supply.
 */
using System.Windows.Input;

namespace PelnoTra.Interfaces
{
    public interface IBackOverride
    {
        ICommand BackOverride { get; }
    }
}
