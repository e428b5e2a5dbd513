/*
 * Plugin hooks for covenant agreements: verification on a view model, then start, per-item and
 * finish steps for document generation and for saving.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using RalnoRa.Framework;
using RalnoRa.Entities;

namespace RalnoRa.Plugins
{
	/// <summary>
	/// InheritedExport makes every MEF-composed implementation export under this interface type.
	/// </summary>
	[InheritedExport(typeof(ICovenantAgreementExtensions))]
	public interface ICovenantAgreementExtensions
	{
		void Verified(ViewModelBase viewModel);
		void ProcessStart(List<DocumentGenerationSettings> documentGenerationSettingList);
		void Process(DocumentGenerationSettings settings);
		void ProcessFinish(bool haveErrors, List<CovenantsAgreement> covenantsAgreementList);
		void SaveStart(List<CovenantsAgreement> covenantsAgreementList);
		void Save(CovenantsAgreement agreement);
		void SaveFinish(bool haveErrors, List<CovenantsAgreement> covenantsAgreementList);
	}
}
