using System;
using System.Collections.Generic;
using System.Threading;
using RalnoRa.Entities;
using RalnoRa.Framework;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>Asks the screen for a file to open or save; it answers with the file(s) and Handled.</summary>
    public class FileChooserEventArgs : EventArgs
    {
        public enum FileChooserAction
        {
            Open,
            Save
        }

        public FileChooserEventArgs()
        {
        }

        public FileChooserEventArgs(FileChooserAction operation)
        {
            Operation = operation;
        }

        public FileChooserAction Operation { get; set; }
        public string Title { get; set; }
        public string Filter { get; set; }
        public string InitialDirectory { get; set; }
        public bool AllowMultiselect { get; set; }
        public string Filename { get; set; }
        public string[] FileNames { get; set; }
        public bool Handled { get; set; }
    }

    /// <summary>Asks the screen for a folder.</summary>
    public class FolderBrowserEventArgs : EventArgs
    {
        public string Description { get; set; }
        public bool ShowNewFolderButton { get; set; }
        public Environment.SpecialFolder RootFolder { get; set; } = Environment.SpecialFolder.Desktop;
        public string SelectedPath { get; set; }
        public bool Handled { get; set; }
    }

    /// <summary>Asks the screen why a service order's state changes; it answers Sucess and the reason.</summary>
    public class StatusChangeEventArgs : EventArgs
    {
        public bool Sucess { get; set; }
        public string ChangeReason { get; set; }
    }

    /// <summary>Asks the screen which of an entity's e-mail addresses (or phone numbers) to send to.</summary>
    public class RequestMailSelectionEventArgs : EventArgs
    {
        public RequestMailSelectionEventArgs(IPersonalDataHolder entity, bool usePhoneNumbers = false)
        {
            Entity = entity;
            UsePhoneNumbers = usePhoneNumbers;
        }

        public IPersonalDataHolder Entity { get; set; }
        public bool UsePhoneNumbers { get; set; }

        /// <summary>The addresses start checked.</summary>
        public bool IsChecked { get; set; }

        public List<string> ListMailSelection { get; set; }
        public bool Handled { get; set; }
    }

    public class SeriesCommunicationEventArgs : EventArgs
    {
        public SeriesCommunicationEventArgs(XConfigDocumentsSeriesBE serie)
        {
            CurrentSerie = serie;
        }

        public XConfigDocumentsSeriesBE CurrentSerie { get; }
    }

    /// <summary>Asks the screen to run the import of files into the importer's entities.</summary>
    public class SwiftImportRequestEventArgs : EventArgs
    {
        public SwiftImportRequestEventArgs(ISwiftImport swiftImporter)
        {
            SwiftImporter = swiftImporter;
        }

        public ISwiftImport SwiftImporter { get; }
        public bool Cancel { get; set; }
        public bool Handled { get; set; }
    }

    /// <summary>Asks the point of sale to edit an item.</summary>
    public class EditCurrentItemEventArgs : EventArgs
    {
        public EditCurrentItemEventArgs(ItemBE item)
        {
            Item = item;
        }

        public ItemBE Item { get; }
    }

    /// <summary>Asks the screen whether one of its elements is shown.</summary>
    public class UIElementVisibleRequestEventArgs : EventArgs
    {
        public string ElementName { get; set; }
        public bool IsElementVisible { get; set; }
    }

    public class ItemCostEventArgs : EventArgs
    {
        public ItemCostEventArgs(int value)
        {
            Value = value;
        }

        public int Value { get; }

        /// <summary>The value as the new total of a progress (the price changes' progress window).</summary>
        public int Maximum
        {
            get { return Value; }
        }
    }

    public class CustomerKeyIdEditedArgs : EventArgs
    {
        public string OldKeyId { get; set; }
        public string NewKeyId { get; set; }
    }

    /// <summary>Asks the screen to choose a document (e.g. the one to reprint), starting at the one given.</summary>
    public class RequestDocumentEventArgs : EventArgs
    {
        public RequestDocumentEventArgs(Document document, string title, bool includeReceipts)
        {
            CurrentDocument = document;
            Title = title;
            IncludeReceipts = includeReceipts;
        }

        public Document CurrentDocument { get; }
        public string Title { get; }
        public bool IncludeReceipts { get; set; }
        public bool ForAdvancement { get; set; }
        public bool AllowExternalConsultationSeries { get; set; } = true;
        public Document SelectedDocument { get; set; }
        public bool Cancel { get; set; }
    }

    public class ReportMenuChangedEventArgs : EventArgs
    {
        public ReportMenuChangedEventArgs(string groupName, MenuGroup changedMenu)
        {
            GroupName = groupName;
            ChangedMenu = changedMenu;
        }

        public string GroupName { get; }
        public MenuGroup ChangedMenu { get; }
    }

    /// <summary>Asks the screen for the file a document is read from (PDT).</summary>
    public class RequestSelectPDTFileEventArgs : EventArgs
    {
        public RequestSelectPDTFileEventArgs(string path)
        {
            Path = path;
        }

        public string Path { get; }
        public string selectedFile { get; set; }
        public bool Handled { get; set; }
    }

    /// <summary>The progress of an import running in the background.</summary>
    public class SwiftImportAppyProgressEventArgs : EventArgs
    {
        public string Message { get; set; }
        public int Maximum { get; set; }
        public CancellationTokenSource CancellationToken { get; set; } = new CancellationTokenSource();
    }
}
