// Stand-in for the Outlook COM interop assembly (Microsoft.Office.Interop.Outlook), which is not served and needs
// Outlook installed. Only the types and members the core's HtmlMailingEngine calls are here. There is no Outlook on
// this machine: creating the application fails as COM does when Outlook is not registered, so sending through
// Outlook fails as it does on a machine without it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType
    {
        olMailItem = 0
    }

    public enum OlMailRecipientType
    {
        olOriginator = 0,
        olTo = 1,
        olCC = 2,
        olBCC = 3
    }

    public enum OlAttachmentType
    {
        olByValue = 1,
        olByReference = 4,
        olEmbeddeditem = 5
    }

    public interface Application
    {
        object CreateItem(OlItemType itemType);

        NameSpace Session { get; }
    }

    /// <summary>The COM class; without Outlook it cannot be created (REGDB_E_CLASSNOTREG).</summary>
    public class ApplicationClass : Application
    {
        private const int ClassNotRegistered = unchecked((int)0x80040154);

        public ApplicationClass()
        {
            throw new COMException("Outlook is not installed on this machine.", ClassNotRegistered);
        }

        public object CreateItem(OlItemType itemType)
        {
            throw new COMException("Outlook is not installed on this machine.", ClassNotRegistered);
        }

        public NameSpace Session
        {
            get { throw new COMException("Outlook is not installed on this machine.", ClassNotRegistered); }
        }
    }

    public interface NameSpace
    {
        Accounts Accounts { get; }
    }

    public interface Accounts : IEnumerable
    {
        int Count { get; }
    }

    public interface Account
    {
        string SmtpAddress { get; }
    }

    public interface MailItem
    {
        string Subject { get; set; }

        string Body { get; set; }

        string HTMLBody { get; set; }

        Recipients Recipients { get; }

        Attachments Attachments { get; }

        Account SendUsingAccount { get; set; }

        void Display(object modal);

        void Send();
    }

    public interface Recipients
    {
        Recipient Add(string name);
    }

    public interface Recipient
    {
        int Type { get; set; }

        bool Resolve();
    }

    public interface Attachments
    {
        Attachment Add(object source, object type, object position, object displayName);
    }

    public interface Attachment
    {
        PropertyAccessor PropertyAccessor { get; }
    }

    public interface PropertyAccessor
    {
        void SetProperty(string schemaName, object value);
    }
}
