/*
 * Pluggable document importers. InheritedExport makes MEF export every implementing class, each
 * giving a name, tooltip and icons. Each importer also states which document types it handles and
 * performs the import.
 */
using System;
using System.ComponentModel.Composition;
using RalnoRa.Entities;

namespace RalnoRa.Business.Document
{
	[InheritedExport(typeof(IDocumentImporter))]
	public interface IDocumentImporter
	{
		string Name
		{
			get;
		}

		string ToolTip
		{
			get;
		}

		Uri Icon16
		{
			get;
		}

		Uri Icon32
		{
			get;
		}

		bool CanBeLoaded(EDocumentType documentType);

		ImportedDocumentInfo Import();
	}
}
