/*
 * Two small helpers for the host. One turns the host's barcode event into an observable. The other
 * loads and saves a settings object as an XML file named after its type.
 */
using System;
using System.IO;
using System.Reactive.Linq;
using System.Xml.Serialization;
using Plugin.Sdk.Interfaces;
using Resto.Front.Api;

namespace Plugin.Sdk.Interfaces
{
    public interface IDialogNotifyService
    {
        IObservable<string> BarcodeScanned { get; }
    }
}

namespace Plugin.Sdk.Services
{
    /// <summary>The host's barcode scans as an observable.</summary>
    public class DialogNotifyService : IDialogNotifyService
    {
        public DialogNotifyService(IOperationService operationService)
        {
            // No handler is attached to the host event until something subscribes, and disposing
            // the subscription detaches it.
            BarcodeScanned = Observable.FromEvent<string>(
                handler => operationService.BarcodeScanned += handler,
                handler => operationService.BarcodeScanned -= handler);
        }

        public IObservable<string> BarcodeScanned { get; }
    }

    /// <summary>Settings of type T kept as an XML file in the plugin's config folder.</summary>
    public class BaseConfigurationService<T> where T : new()
    {
        private readonly string _file;

        public BaseConfigurationService(string configFolder)
        {
            // For T = SailPlayPluginConfig, the file is SailPlayPluginConfig.xml inside
            // configFolder.
            _file = Path.Combine(configFolder, typeof(T).Name + ".xml");
        }

        public T Load()
        {
            if (!File.Exists(_file))
            {
                // A missing file gives a fresh T with its property defaults, and nothing is
                // written to disk until Save is called.
                return new T();
            }
            using (var stream = File.OpenRead(_file))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }

        public void Save(T config)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_file));
            // File.Create truncates an existing file, so the whole object is rewritten each time.
            using (var stream = File.Create(_file))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, config);
            }
        }
    }
}
