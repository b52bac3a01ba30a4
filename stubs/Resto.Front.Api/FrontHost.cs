// Stand-in for the iikoFront host program: a plain in-memory host behind the Resto.Front.Api stand-in that
// shows its messages and progress on the console.
using System;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    public class FrontHost : IOperationService, IViewManager
    {
        public void AddWarningMessage(string message) => Console.WriteLine("warning: " + message);

        public void AddErrorMessage(string message) => Console.WriteLine("error: " + message);

        public void ChangeProgressBarMessage(string message) => Console.WriteLine("progress: " + message);
    }
}
