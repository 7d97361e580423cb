// Stands in for the DTF library (WixToolset.Dtf.WindowsInstaller), which NuGet does not serve
// here: only the members that src/ and example/ call.
using System;
using System.Collections.Generic;

namespace WixToolset.Dtf.WindowsInstaller
{
    // The installer's session: its properties by name, and its log.
    public class Session
    {
        private readonly Dictionary<string, string> properties = new Dictionary<string, string>();

        // A property never set reads as an empty string, as Windows Installer answers.
        public string this[string property]
        {
            get
            {
                string value;
                return properties.TryGetValue(property, out value) ? value : "";
            }
            set
            {
                properties[property] = value;
            }
        }

        // Writes the message as a line to standard output, where the install log would get it.
        public void Log(string msg)
        {
            Console.WriteLine(msg);
        }
    }

    public enum ActionResult
    {
        Success
    }

    public sealed class CustomActionAttribute : Attribute
    {
    }
}
