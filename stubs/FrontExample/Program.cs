// The host example, for the stand-in host: does iikoFront's part and no more. It loads the plugin from its
// assembly file and presses the button or menu entry named on the command line on a new order.
// Run: mono FrontExample.exe <plugin assembly> <button caption>
using System;
using Resto.Front.Api;

public static class Program
{
    public static void Main(string[] args)
    {
        var host = new FrontHost("host", "7", new Employee("1111", true), new Employee("2222", false));
        using (host.Load(args[0]))
        {
            host.Press(args[1]);
            Console.WriteLine("Enter unloads the plugin.");
            Console.ReadLine();
        }
    }
}
