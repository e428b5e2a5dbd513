/*
 * Two-step wizard about the SAF-T structure change: an introductory text slide, then a slide
 * listing the working document types that UpdateSaftUtils reports as needing change. The
 * constructor builds both slides and calls ShowDialog, so construction itself runs the wizard.
 * OnClose records the notification as handled when the user confirms on the documents slide.
 */
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views.Wizard
{
    public class UpdateSaftWizardManager : WizardManager
    {
        // ===================================================================
        private List<XConfigDocumentsTypesBE> _documentsTypesList;
        private UpdateSaftUtils _updateSaftUtils;
        
        #region Construtores (1)
        
        public UpdateSaftWizardManager()
        {
            _updateSaftUtils = new UpdateSaftUtils();
            // Fetched once and passed to the documents slide, which is identified by the key
            // "updateWorkingDocuments" that OnClose checks.
            _documentsTypesList = _updateSaftUtils.GetWorkingDocumentsToChange();

            // Passo 1
            ObjectsList.Add(new IntroWizardObject("A entrada em vigor da portaria 302/2016"
                                                 ,"A entrada em vigor da portaria 302/2016 a 1 de Julho de 2017 define uma nova estrutura de dados para o SAF-T(PT).\n\rEsta Portaria define a exportação de novos documentos de conferência de mercadorias ou prestação de serviços (WorkingDocuments) deixando estes de poderem ser editados as partir de dia 1 de Julho de 2017."
                                                 ,null));
            // Passo 2
            ObjectsList.Add(new UpdateSaftDocumentsSlideObject("updateWorkingDocuments",
                                                               _documentsTypesList)
                                                               );
            ShowDialog("Atualização necessária para SAF-T PT 1.04", 500, 260, true, true, true);
        }
        #endregion
        #region Methods (1)

        public override bool OnClose(bool cancelButton = false)
        {
            // The KeyId test short-circuits before the cast, so Result is unboxed only on the
            // documents slide, where it must be a non-null bool.
            if (Slider.DialogResult == true && Slide.KeyId == "updateWorkingDocuments" && (bool)((UpdateSaftDocumentsSlide)Slide).Result == true)
            {
                // A failed save is logged and swallowed, so the wizard still closes through the
                // base implementation.
                try
                {
                    new UpdateSaftUtils().SaveNotificationAsNotified();
                }
                catch (System.Exception ex)
                {
                    Log.Write(ex);
                }
            }

            return base.OnClose(cancelButton);
        }
        #endregion
    }
}
