// SMS gateway stand-in: NOT a real SMS service. Each message is recorded as a text file (number, then text)
// in the folder the appSetting SmsOutbox names, where a test can read it.
using System;
using System.Configuration;
using System.IO;
using System.Web.Hosting;

namespace SmsGateway
{
    public static class SmsSender
    {
        public static void Send(string phoneNumber, string text)
        {
            string folder = HostingEnvironment.MapPath(ConfigurationManager.AppSettings["SmsOutbox"]);
            Directory.CreateDirectory(folder);
            // Tick names sort by time, so tests read the last file.
            File.WriteAllText(Path.Combine(folder, DateTime.Now.Ticks + ".txt"), phoneNumber + "\n" + text);
        }
    }
}
