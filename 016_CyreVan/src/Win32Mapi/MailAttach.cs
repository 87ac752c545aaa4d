/*
 * Holds one mail attachment's position, path and name as public fields, with no logic of its own.
 */
using System.Security;
using System.Windows;
using Microsoft.Win32;
using System.Xml.Serialization;
using System.Net.Mail;

namespace Win32Mapi
{
    public class MailAttach
    {
        public int position;
        public string path;
        public string name;
    }
}
