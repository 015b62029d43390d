/*
 * Read-only active flag, a bool-returning setter and a change event.
 */
using System;

namespace PelnoTra.Interfaces
{
    public interface IIsActive
    {
        event EventHandler IsActiveChanged;

        bool IsActive { get; }
        bool SetIsActive(bool value);
    }
}
