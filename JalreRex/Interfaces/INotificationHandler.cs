/*
 * Contract for posting titled notifications and showing toast messages with an optional duration.
 */
using System;

namespace JalreRex.Interfaces
{
    public interface INotificationHandler
    {
        void Notify(string title, string text);

        void MakeToast(String message, int duration = 0);

    }
}
