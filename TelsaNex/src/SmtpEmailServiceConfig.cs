/*
 * Persists ConfigModel as JSON at ConfigHelper.CONFIG; constructing an instance loads at once, and
 * Save writes back whatever the model holds.
 */
using System.IO;
using Newtonsoft.Json;

namespace TelsaNex
{
    public interface ISmtpEmailServiceConfig
    {
        ConfigModel ConfigModel { get;  }
        void Load();
        void Save();
    }
    public class SmtpEmailServiceConfig: ISmtpEmailServiceConfig
    {
        public ConfigModel ConfigModel { get; set; }

        public SmtpEmailServiceConfig()
        {
            Load();
        }

        public void Load()
        {
            if (File.Exists(ConfigHelper.CONFIG))
            {
                var text = File.ReadAllText(ConfigHelper.CONFIG);
                ConfigModel = JsonConvert.DeserializeObject<ConfigModel>(text);
                return;
            }
            
            // A missing file falls back to defaults without creating it; only Save writes the
            // file.
            ConfigModel = new ConfigModel();    
            

        }
        public void Save()
        {

            var text = JsonConvert.SerializeObject(ConfigModel);
            // Replaces the whole file; throws if DIRECTORY does not exist.
            File.WriteAllText(ConfigHelper.CONFIG, text);
         }

    }
}
