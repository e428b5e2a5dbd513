/*
 * Declares a MEF extension point: each implementing class is exported and can rewrite, through its
 * ref parameters, an e-mail's layout, recipients and attachments.
 */
using System;
using System.ComponentModel.Composition;


namespace RalnoRa.GC.Core.Manager
{
    [InheritedExport(typeof(IMailingExtensions))]
    public interface IMailingExtensions
    {
        void BeforeSendEmail(Type entityType, object value, ref RalnoRa.Utils.EngineLayout layout, ref string[] recipients, ref string[] fileAttachments, ref string[] ccRecipients, ref string[] bccRecipients);
    }
}
