using System;
using System.Runtime.InteropServices; // Required for Dll usage.
using System.Text; // Required for StringBuilder
using System.IO; // Required for File / FileStream 
using System.ComponentModel;

// This namespace is used to create email messages through Win32 Unmanaged Code. 
namespace Win32Mapi
{
    enum MapiRecipClass
    {
        MAPI_ORIG = 0,      /* message originator */
        MAPI_TO,            /* primary message recipient */
        MAPI_CC,            /* copy message recipient */
        MAPI_BCC            /* blind copy message recipient */
    }

    /// <summary>
    /// These three structs use the Simple MAPI field order with ANSI strings; reordering the fields
    /// or changing the CharSet breaks the native call.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    struct MapiRecipDesc
    {
        public int ulReserved;
        public MapiRecipClass recipClass;
        public string lpszName;
        public string lpszAddress;
        public int ulEIDSize;
        public IntPtr lpEntryID;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    struct MapiFileDesc
    {
        public int ulReserved;
        public int flFlags;
        public int nPosition;
        public string lpszPathName;
        public string lpszFileName;
        public IntPtr lpFileType;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    struct MapiMessage
    {
        public int ulReserved;
        public string lpszSubject;
        public string lpszNoteText;
        public string lpszMessageType;
        public string lpszDateReceived;
        public string lpszConversationID;
        public int flFlags;
        public IntPtr lpOriginator;
        public int nRecipCount;
        public IntPtr lpRecips;
        public int nFileCount;
        public IntPtr lpFiles;
    }

    /// <summary>
    /// This is the "magic" functionality behind the Mapi class. This is a wrapper around the Win32
    /// Unmanaged Code dll that provides the needed mapi functionality. At this point, it only
    /// implements the SendMail functionality.
    /// </summary>
    class MailEnvelop
    {
        [Flags]
        enum MapiFlags
        {
            /* Flags */
            MAPI_LOGON_UI = 0x00000001,         /* Display logon user interface as necessary */
            MAPI_NEW_SESSION = 0x00000002,      /* Require a new session */
            MAPI_FORCE_DOWNLOAD = 0x00001000,   /* Download new mail messages from server */
            /* Send flags */
            MAPI_DIALOG = 0x00000008,           /* Display a send dialog */
        }

        [Flags]
        enum MapiErrors
        {
            SUCCESS = 0,
            USER_ABORT = 1,
            FAILURE = 2,
            LOGIN_FAILURE = 3,
            DISK_FULL = 4,
            INSUFFICIENT_MEMORY = 5,
            ACCESS_DENIED = 6,
            TOO_MANY_SESSIONS = 8,
            TOO_MANY_FILES = 9,
            TOO_MANY_RECIPIENTS = 10,
            ATTACHMENT_NOT_FOUND = 11,
            ATTACHMENT_OPEN_FAILURE = 12,
            ATTACHMENT_WRITE_FAILURE = 13,
            UNKNOWN_RECIPIENT = 14,
            BAD_RECIPTYPE = 15,
            NO_MESSAGES = 16,
            INVALID_MESSAGE = 17,
            TEXT_TOO_LARGE = 18,
            INVALID_SESSION = 19,
            TYPE_NOT_SUPPORTED = 20,
            AMBIGUOUS_RECIPIENT = 21,
            MESSAGE_IN_USE = 22,
            NETWORK_FAILURE = 23,
            INVALID_EDITFIELDS = 24,
            INVALID_RECIPS = 25,
            NOT_SUPPORTED = 26,
        }

        [DllImport("MAPI32.DLL")]
        static extern int MAPISendMail(IntPtr sess, IntPtr hwnd, ref MapiMessage message, int flg, int rsv);

        /// <summary>
        /// Send mail wrapper around the MAPI function.
        /// </summary>
        /// <param name="sess">The MAPI session handle</param>
        /// <param name="hwnd">The parent window handle</param>
        /// <param name="message">The message to send</param>
        /// <param name="showDialog">True to display the send dialog</param>
        public static void SendMail(IntPtr sess, IntPtr hwnd, MapiMessage message, bool showDialog)
        {
            int tmpError;

            MapiFlags TmpFlgs;

            if (showDialog)
                TmpFlgs = MapiFlags.MAPI_LOGON_UI | MapiFlags.MAPI_NEW_SESSION | MapiFlags.MAPI_DIALOG;
            else
                TmpFlgs = MapiFlags.MAPI_LOGON_UI | MapiFlags.MAPI_NEW_SESSION;

            // A nonzero MAPI result becomes a Win32Exception carrying that code, so callers see
            // one exception type for every failure, including a user abort (1).
            tmpError = MAPISendMail(sess, hwnd, ref message, (int)TmpFlgs, 0);
            if (tmpError != (int)MapiErrors.SUCCESS)
                throw new Win32Exception(tmpError, "MAPI Send Failed");
        }
    }

    /// <summary>
    /// The MapiMessage class is an abstraction of the Mapi Send Mail functionality using
    /// managed code. Information such as recipients, attachments, subject, and message
    /// can be added using this object. The Send() function wraps around the Win32
    /// Unmanaged Code dll function.
    /// </summary>
    public class Mapi
    {
        MapiMessage message;
        System.Collections.ArrayList recipients;
        System.Collections.ArrayList files;
        IntPtr flatRecips;
        IntPtr flatFiles;

        public Mapi()
        {
            message = new MapiMessage();
            message.nRecipCount = 0;
            message.nFileCount = 0;

            recipients = new System.Collections.ArrayList();
            files = new System.Collections.ArrayList();
        }

        /// <summary>
        /// Send mail to a recipient / recipients
        /// </summary>
        /// <param name="subject">The subject for the email</param>
        /// <param name="noteText">The body of the email</param>
        public void Send(String subject, String noteText)
        {
            message.lpszSubject = subject;
            message.lpszNoteText = noteText;
            SendMail();
        }

        /// <summary>
        /// Attaches a file to the email (from the sender's side)
        /// </summary>
        /// <param name="filePath">The full path to the file being sent.</param>
        public void Attach(string filePath)
        {
            // Null or empty paths are skipped, so an error report without a screenshot or log
            // still sends with only the files that exist.
            if (string.IsNullOrEmpty(filePath))
                return;

            MapiFileDesc attachment = new MapiFileDesc();
            attachment.flFlags = 0;
            attachment.lpszFileName = null;
            attachment.lpszPathName = filePath;
            // A position of -1 leaves the attachment's place in the body to the mail client. A
            // null file name lets MAPI take the name from the path.
            attachment.nPosition = -1;

            files.Add(attachment);
            // The count is kept equal to the list length, and SendMail marshals exactly that many
            // entries.
            message.nFileCount = files.Count;
        }

        /// <summary>
        /// Adds a recipient to the mail message.
        /// </summary>
        /// <param name="name">The name of the person. Can be an empty string.
        /// Can only be "" for TO, CC, and BCC</param>
        /// <param name="email">The email address of the recipient</param>
        /// <param name="isOrigin">false is the recipient is the TO, CC, BCC. Otherwise will
        /// be treated as an originator (sender)</param>
        public void AddRecip(string name, string email, bool isOrigin)
        {
            // An empty address adds no recipient, so if SupportEmail is empty the message goes out
            // with no recipient at all.
            if (string.IsNullOrEmpty(email))
                return;

            // let's see... the default should be to send to someone...
            MapiRecipDesc recipient = new MapiRecipDesc();
            recipient.ulReserved = 0;
            recipient.lpEntryID = IntPtr.Zero;

            if (isOrigin)
            {
                recipient.recipClass = MapiRecipClass.MAPI_ORIG;
                if (string.IsNullOrEmpty(name))
                    recipient.lpszName = "";
                else
                    recipient.lpszName = name;
            }
            else
            {
                recipient.recipClass = MapiRecipClass.MAPI_TO;
                if (string.IsNullOrEmpty(name))
                    recipient.lpszName = "";
                else
                    recipient.lpszName = name;
            }

            recipient.lpszAddress = email;
            recipient.ulEIDSize = 0;
            this.recipients.Add(recipient);
            // This count must match the list, because SetupRecips and FinishRecips both walk
            // recipients.Count entries.
            message.nRecipCount = recipients.Count;
        }

        private void SendMail()
        {
            flatRecips = SetupRecips(recipients);
            message.lpRecips = flatRecips;

            flatFiles = SetupFiles(files);
            message.lpFiles = flatFiles;

            // The zero session and zero window make MAPI open its own session without a parent
            // window. showDialog false sends without a compose window.
            MailEnvelop.SendMail(IntPtr.Zero, IntPtr.Zero, message, false);

            // The unmanaged arrays are released only after MAPISendMail returns, because MAPI
            // reads them during the call. If the send throws, these calls are not reached.
            FinishRecips(flatRecips, recipients.Count);
            FinishFiles(flatFiles, files.Count);
        }

        /// <summary>
        /// This code is a manual memory management case.
        /// </summary>
        static private IntPtr SetupRecips(System.Collections.ArrayList recipList)
        {
            // With no recipients the pointer stays IntPtr.Zero, and FinishRecips skips a zero
            // pointer, so nothing is allocated or freed.
            if (recipList.Count == 0)
                return IntPtr.Zero;

            int size = Marshal.SizeOf(typeof(MapiRecipDesc));
            // One contiguous block holds every recipient back to back, because MAPI takes a
            // pointer to an array of descriptors. For example, 2 recipients of size 24 need 48
            // bytes.
            IntPtr intPtr = Marshal.AllocHGlobal(size * recipList.Count);
            IntPtr ptr = intPtr;

            for (int i = 0; i < recipList.Count; i++)
            {
                // The last argument is false because the block comes fresh from AllocHGlobal and
                // holds no earlier strings that would need freeing first.
                Marshal.StructureToPtr((MapiRecipDesc)recipList[i], ptr, false);
                ptr = new IntPtr(ptr.ToInt64() + size);
            }

            return intPtr;
        }

        static private void FinishRecips(IntPtr ptr, int count)
        {
            if (IntPtr.Zero == ptr)
                return;

            int size = Marshal.SizeOf(typeof(MapiRecipDesc));
            for (int i = 0; i < count; i++)
                Marshal.DestroyStructure(new IntPtr(ptr.ToInt64() + (long)i * size), typeof(MapiRecipDesc));
            Marshal.FreeHGlobal(ptr);
        }
        /// <summary>
        /// Memory has to be manually managed in this case. The MAPI Send Email function
        /// does not take managed memory, so we need to use unmanaged memory to communicate
        /// the array of attachments.
        /// </summary>
        /// <returns></returns>
        static private IntPtr SetupFiles(System.Collections.ArrayList attachList)
        {
            if (attachList.Count == 0)
                return IntPtr.Zero;

            int size = Marshal.SizeOf(typeof(MapiFileDesc));
            // This is the same layout rule as for recipients, but with one MapiFileDesc per
            // attachment.
            IntPtr intPtr = Marshal.AllocHGlobal(size * attachList.Count);
            IntPtr ptr = intPtr;

            for (int i = 0; i < attachList.Count; i++)
            {
                Marshal.StructureToPtr((MapiFileDesc)attachList[i], ptr, false);
                ptr = new IntPtr(ptr.ToInt64() + size);
            }

            return intPtr;
        }

        static private void FinishFiles(IntPtr ptr, int count)
        {
            if (IntPtr.Zero == ptr)
                return;

            int size = Marshal.SizeOf(typeof(MapiFileDesc));

            for (int i = 0; i < count; i++)
                Marshal.DestroyStructure(new IntPtr(ptr.ToInt64() + (long)i * size), typeof(MapiFileDesc));
            Marshal.FreeHGlobal(ptr);
        }
    }
}
