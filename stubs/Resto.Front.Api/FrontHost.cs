// Stand-in for the iikoFront host program: a plain in-memory host behind the Resto.Front.Api stand-in that
// shows its messages and progress on the console and reads a PIN code typed there.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    public class FrontHost : IOperationService, IViewManager
    {
        private readonly Dictionary<string, Action<IOrder>> _buttons = new Dictionary<string, Action<IOrder>>();
        private readonly string _folder;
        private readonly string _phoneCode;
        private readonly Employee[] _employees;

        /// <param name="folder">The host's data folder, with the plugins' config and logs folders.</param>
        /// <param name="phoneCode">The country's dialling code.</param>
        /// <param name="employees">Who may type a PIN code; the first is the cashier logged in.</param>
        public FrontHost(string folder, string phoneCode, params Employee[] employees)
        {
            _folder = folder;
            _phoneCode = phoneCode;
            _employees = employees;
        }

        public IEnumerable<string> Buttons => _buttons.Keys;

        /// <summary>Creates the plugin class found in the assembly, handing it this host.</summary>
        public IFrontPlugin Load(string assemblyFile)
        {
            var type = Assembly.LoadFrom(assemblyFile).GetExportedTypes().Single(t => typeof(IFrontPlugin).IsAssignableFrom(t));
            lock (_buttons)
            {
                PluginContext.Operations = this;
                PluginContext.ConfigFolder = Path.Combine(_folder, "config");
                PluginContext.LogFolder = Path.Combine(_folder, "logs");
                return (IFrontPlugin)Activator.CreateInstance(type);
            }
        }

        /// <summary>Presses a registered button or menu entry on a new order.</summary>
        public void Press(string caption)
        {
            Console.WriteLine("press: " + caption);
            _buttons[caption](new Order());
        }

        public IDisposable AddButtonToOrderScreen(string caption, Action<IOrder, IOperationService, IViewManager> onClick) =>
            Add(caption, order => onClick(order, this, this));

        public IDisposable AddButtonToPluginsMenu(string caption, Action<IViewManager> onClick) => Add(caption, order => onClick(this));

        private IDisposable Add(string caption, Action<IOrder> onClick)
        {
            Console.WriteLine("button: " + caption);
            _buttons.Add(caption, onClick);
            return new Registration(() => _buttons.Remove(caption));
        }

        public ICredentials GetCredentials() => _employees[0];

        public event Action<string> BarcodeScanned;

        public void Scan(string barcode) => BarcodeScanned?.Invoke(barcode);

        public void AddWarningMessage(string message) => Console.WriteLine("warning: " + message);

        public void AddErrorMessage(string message) => Console.WriteLine("error: " + message);

        public void ChangeProgressBarMessage(string message) => Console.WriteLine("progress: " + message);

        public ICredentials ShowPinDialog(string message)
        {
            Console.WriteLine(message);
            var pin = Console.ReadLine();
            return _employees.FirstOrDefault(employee => employee.Pin == pin);
        }

        public string GetCountryPhoneCode() => _phoneCode;

        public void SetOrderExternalData(IOrder order, string key, string value) => ((Order)order).Data[key] = value;
    }

    internal class Registration : IDisposable
    {
        private readonly Action _remove;

        public Registration(Action remove) => _remove = remove;

        public void Dispose() => _remove();
    }

    public class Employee : ICredentials
    {
        public Employee(string pin, bool isAdministrator)
        {
            Pin = pin;
            IsAdministrator = isAdministrator;
        }

        public string Pin { get; }
        public bool IsAdministrator { get; }
    }

    public class Order : IOrder
    {
        internal readonly Dictionary<string, string> Data = new Dictionary<string, string>();

        public string GetExternalData(string key) => Data.TryGetValue(key, out var value) ? value : null;
    }
}
