using System;
using System.Windows.Forms;
using System.Xml;
using WixToolset.Dtf.WindowsInstaller;
using System.Net;

namespace IroncadConfigModifier
{
    public class CustomActions
    {
        [CustomAction]
        public static ActionResult IroncadConfigModifier(Session session)
        {
            // The check only warns and never aborts; the config edit runs with or without a
            // connection.
            bool hasInternetConnection = CheckForInternetConnection();
            if (!hasInternetConnection)
            {
                MessageBox.Show("An internet connection is required to install this application.");
            }

            session.Log("Begin ModifyConfigFile");
            XmlDocument doc = new XmlDocument();

            try
            {
                // A missing file, an unreadable file or malformed XML all end in the catch blocks
                // below, so the file is never saved.
                doc.Load(session["APPDIR"] + "\\IRONCAD.exe.config");

                // Create an XmlNamespaceManager
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                // XPath needs a prefix to match assemblyBinding and probing, because they live in
                // this namespace; without the prefix the lookups would always return null.
                nsmgr.AddNamespace("asm", "urn:schemas-microsoft-com:asm.v1");

                // Find the runtime element
                XmlNode runtimeNode = doc.SelectSingleNode("/configuration/runtime");

                // If the runtime element doesn't exist, create it
                if (runtimeNode == null)
                {
                    runtimeNode = doc.CreateElement("runtime");
                    doc.DocumentElement.AppendChild(runtimeNode);
                }

                // Find the assemblyBinding element
                XmlNode assemblyBindingNode = runtimeNode.SelectSingleNode("asm:assemblyBinding", nsmgr);

                // If the assemblyBinding element doesn't exist, create it
                if (assemblyBindingNode == null)
                {
                    assemblyBindingNode = doc.CreateElement("assemblyBinding", "urn:schemas-microsoft-com:asm.v1");
                    runtimeNode.AppendChild(assemblyBindingNode);
                }

                // Find the probing element
                XmlNode probingNode = assemblyBindingNode.SelectSingleNode("asm:probing", nsmgr);

                // If the probing element doesn't exist, create it
                if (probingNode == null)
                {
                    probingNode = doc.CreateElement("probing", "urn:schemas-microsoft-com:asm.v1");
                    assemblyBindingNode.AppendChild(probingNode);
                }

                // If the privatePath attribute doesn't exist, create it
                if (probingNode.Attributes["privatePath"] == null)
                {
                    XmlAttribute privatePath = doc.CreateAttribute("privatePath");
                    privatePath.Value = "";
                    probingNode.Attributes.Append(privatePath);
                }

                // Modify the value of the attribute
                string privatePathValue = doc.GetElementsByTagName("probing")[0].Attributes.GetNamedItem("privatePath").Value;
                if (!privatePathValue.Contains("CalroniaAddIn;"))
                {
                    // A separator goes in only when the existing value is non-empty and lacks a
                    // trailing ';'. For example, "bin" becomes "bin;CalroniaAddIn;", and ""
                    // becomes "CalroniaAddIn;".
                    if (privatePathValue.Length > 0 && privatePathValue[privatePathValue.Length - 1] != ';')
                    {
                        privatePathValue += ";";
                    }
                    privatePathValue += "CalroniaAddIn;";
                }

                // Contains is a plain substring test, so a path that merely starts with
                // CalroniaAddIn\Common also counts as present and nothing is added.
                if (!privatePathValue.Contains(@"CalroniaAddIn\Common"))
                {
                    if (privatePathValue.Length > 0 && privatePathValue[privatePathValue.Length - 1] != ';')
                    {
                        privatePathValue += ";";
                    }
                    privatePathValue += @"CalroniaAddIn\Common;";
                }

                if (!privatePathValue.Contains(@"CalroniaAddIn\ParaFlex"))
                {
                    // Unlike the two checks above, this one has no length guard, so an empty value
                    // would throw here; it never is, because the first check always leaves at
                    // least "CalroniaAddIn;".
                    if (privatePathValue[privatePathValue.Length - 1] != ';')
                    {
                        privatePathValue += ";";
                    }
                    privatePathValue += @"CalroniaAddIn\ParaFlex;";
                }

                doc.GetElementsByTagName("probing")[0].Attributes.GetNamedItem("privatePath").Value = privatePathValue;

                // Save the XML file
                doc.Save(session["APPDIR"] + "\\IRONCAD.exe.config");
            }
            catch (IndexOutOfRangeException ioex)
            {
                MessageBox.Show("ioex: " + ioex.Message + "-" + ioex.StackTrace);
            }
            catch (Exception ex)
            {
                MessageBox.Show("ex: " + ex.Message + " " + ex.StackTrace);
            }
            
            // Success is returned even after an exception, so a failed edit never stops the
            // installation.
            return ActionResult.Success;            
        }
        [CustomAction]
        public static ActionResult GoToWebsite(Session session)
        {
            bool hasInternetConnection = CheckForInternetConnection();
            if (!hasInternetConnection)
            {
                MessageBox.Show("An internet connection is required to install this application.");
            }

            // Adding a timestamp down to ten-thousandths of a second makes each opened URL
            // distinct.
            string currentDateTime = System.DateTime.Now.ToString("yyyyMMddHHmmssffff");
            System.Diagnostics.Process.Start("https://www.product.example/thank-you-for-installing?stamp=" + currentDateTime);
            return ActionResult.Success;
        }
        /// <summary>
        /// This probes one fixed host, so any failure to open it, including a proxy or DNS failure,
        /// counts as no connection.
        /// </summary>
        private static bool CheckForInternetConnection()
        {
            try
            {
                using (var client = new WebClient())
                using (client.OpenRead("http://www.google.com"))
                    return true;
            }
            catch
            {
                return false;
            }
        }

    }
}
