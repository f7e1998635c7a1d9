/*
 * Exposes the on-screen keyboard height, show and hide events, and listener registration.
 */
using System;

namespace Common
{
    public interface IKeyboardService
    {
        int GetKeyboardHeight();
        event EventHandler Hide;
        event EventHandler Show;
        void AddGlobalListener();
    }
}
