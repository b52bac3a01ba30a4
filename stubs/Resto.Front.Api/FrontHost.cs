// Stand-in for the iikoFront host program: a plain in-memory host behind the Resto.Front.Api stand-in that
// shows its messages and progress on the console and reads a PIN code typed there.
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    public class FrontHost : IOperationService, IViewManager
    {
        private readonly string _phoneCode;
        private readonly Employee[] _employees;

        public FrontHost(string phoneCode, params Employee[] employees)
        {
            _phoneCode = phoneCode;
            _employees = employees;
        }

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
