/*
 * Settings serialized as JSON by SmtpEmailServiceConfig; properties absent from the file keep
 * these initializer defaults.
 */
using System.Collections.Generic;

namespace TelsaNex
{
    public class ConfigModel
    {
        public List<string> ServerWhiteList { get; set; } = new List<string>();
        public uint Port { get; set; } = 25;

        public string ErrorMailFrom { get; set; } = "";
        public string ErrorMailTo { get; set; } = "";
    }

    
}
