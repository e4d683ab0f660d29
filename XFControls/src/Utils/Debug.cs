/*
 * Appends one timestamped message to an XML log in the application's directory. Each call reads
 * the whole file, adds a message element and writes the whole file back. If the log is missing or
 * does not parse as XML, a fresh document with an empty debug root is used instead.
 */
using System;
using System.IO;
using System.Xml.Linq;
using System.Xml;

namespace XFControls.Utils
{
    public static class Debug
    {

        private static object _logInfoLock = new object();

        public static void log(string message, DebugType type)
        {
            // One lock covers the load, the new message and the save, so two callers at once
            // both keep their messages.
            lock (_logInfoLock)
            {
                string File = XFControlUtils.GetCurrent_Directory() + "\\Debug.xml";

                XDocument Doc = null;
                if (System.IO.File.Exists(File))
                {
                    try
                    {
                        // Only XmlException is caught here, so an I/O or access error while
                        // loading propagates to the caller.
                        Doc = XDocument.Load(File);
                    }
                    catch (XmlException)
                    {
                        // A file that is not valid XML is replaced by this new document on save,
                        // so its earlier messages are lost.
                        Doc = new XDocument(
                            new XDeclaration("1.0", "utf-8", "yes"),
                            new XElement("debug"
                            )
                        );
                    }
                }
                else
                {
                    Doc = new XDocument(
                             new XDeclaration("1.0", "utf-8", "yes"),
                            new XElement("debug"
                            )
                        );
                }


                Doc.Root.Add(new XElement("message",
                    new XAttribute("type", type.ToString()),
                    new XAttribute("date", DateTime.Now.ToString()),
                    message)
                );
                Doc.Save(File);
            }
        }


    }
   
    public enum DebugType
    {
        ERROR,
        URL
    }
}
