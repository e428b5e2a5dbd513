/*
 * Builds the Brazilian fiscal input sections of the item window in Gtk. Each method creates
 * labelled frames of entries and combo boxes and packs them into one of the tab boxes: ICMS,
 * PIS/COFINS, identification, IBS/CBS or IS. Widgets that other code must read are stored in
 * instance fields, while captions and layout boxes stay local. The PIS, COFINS and IPI combos take
 * their options from _fiscalTaxesBrazilList, filtered by tax type and direction, with a
 * placeholder of Code -1 at index 0 so that combo row N matches list item N. Most builders catch
 * and log exceptions instead of throwing, so a failing section can leave the window partly built.
 */
using System;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Utils;
using System.Windows.Forms;
using Log = RalnoRa.Utils.Log;
using RalnoRa.GC;

namespace XRest
{
    public partial class ItemUI : Gtk.Window
    {
        /// <summary>
        /// Adds nine single-entry frames to the ICMS tab, stacked top to bottom in the order
        /// written here. Each frame uses the same nesting: a Frame holds a VBox (5px padding),
        /// which holds an HBox with a caption Label and an Entry (3px each). Each frame then goes
        /// into its own HBox before it is packed into the tab, so its WidthRequest sets its width
        /// instead of the tab's full width.
        /// </summary>
        private void AddIcmsRelatedFields()
        {
            try
            {
                // frameLine, valuesLine and test are reassigned to fresh instances before each
                // section below. A Gtk widget can have only one parent, so reusing the old boxes
                // would fail or move the previous frame's children.
                Gtk.HBox frameLine = new Gtk.HBox();
                // The first frame is the base-reduction percentage. The entry goes into the
                // txtRedBC field so its text can be read after the window is built.
                frameRedBC = new Gtk.Frame("Percentual de redução da base de cálculo");
                Gtk.Label lblRedBC = new Gtk.Label("Desconto (%):");
                txtRedBC = new Gtk.Entry();

                Gtk.HBox valuesLine = new Gtk.HBox();
                valuesLine.PackStart(lblRedBC, false, false, 3);
                valuesLine.PackStart(txtRedBC, false, false, 3);
                Gtk.VBox test = new Gtk.VBox();
                test.PackStart(valuesLine, false, false, 5);
                frameRedBC.Add(test);
                // The width comes straight from BrazilFiscalFrameWidth. Every frame in this method
                // and the PIS/COFINS ones use the same constant, so they line up in one column.
                this.frameRedBC.WidthRequest = BrazilFiscalFrameWidth;

                frameLine.PackStart(frameRedBC, false, false, 0);
                // The frame is packed with expand and fill off, so it keeps its natural height and
                // frames stack at the top of the tab in call order.
                this._vboxFiscalBrazilIcmsTab.PackStart(frameLine, false, false, 0);

                frameLine = new Gtk.HBox();
                // The FCP rate frame follows the same three-level nesting; only the captions and
                // the txtFCP target field differ.
                frameFCP = new Gtk.Frame("FCP");
                Gtk.Label fcpLabel = new Gtk.Label("Alíquota (%):");
                txtFCP = new Gtk.Entry();
                valuesLine = new Gtk.HBox();
                valuesLine.PackStart(fcpLabel, false, false, 3);
                valuesLine.PackStart(txtFCP, false, false, 3);
                test = new Gtk.VBox();
                test.PackStart(valuesLine, false, false, 5);
                frameFCP.Add(test);
                this.frameFCP.WidthRequest = BrazilFiscalFrameWidth;
                frameLine.PackStart(frameFCP, false, false, 0);
                this._vboxFiscalBrazilIcmsTab.PackStart(frameLine, false, false, 0);

                frameLine = new Gtk.HBox();
                // The ST frames that follow set WidthRequest before calling Add. Setting the size
                // request does not depend on whether the child is already attached, so the result
                // is the same as in the first two sections.
                frameICMSST = new Gtk.Frame("ICMS de Substituição Tributária");
                Gtk.Label lblIcmsST = new Gtk.Label("Alíquota (%):");
                txtICMSST = new Gtk.Entry();
                valuesLine = new Gtk.HBox();
                valuesLine.PackStart(lblIcmsST, false, false, 3);
                valuesLine.PackStart(txtICMSST, false, false, 3);
                test = new Gtk.VBox();
                test.PackStart(valuesLine, false, false, 5);
                this.frameICMSST.WidthRequest = BrazilFiscalFrameWidth;
                frameICMSST.Add(test);

                frameLine.PackStart(frameICMSST, false, false, 0);
                this._vboxFiscalBrazilIcmsTab.PackStart(frameLine, false, false, 0);

                frameLine = new Gtk.HBox();
                frameFCPST = new Gtk.Frame("FCP de Substituição Tributária");
                Gtk.Label lblFcpST = new Gtk.Label("Alíquota (%):");
                txtFCPST = new Gtk.Entry();
                valuesLine = new Gtk.HBox();
                valuesLine.PackStart(lblFcpST, false, false, 3);
                valuesLine.PackStart(txtFCPST, false, false, 3);
                test = new Gtk.VBox();
                test.PackStart(valuesLine, false, false, 5);
                this.frameFCPST.WidthRequest = BrazilFiscalFrameWidth;
                frameFCPST.Add(test);

                frameLine.PackStart(frameFCPST, false, false, 0);
                this._vboxFiscalBrazilIcmsTab.PackStart(frameLine, false, false, 0);

                frameLine = new Gtk.HBox();
                // The MVA margin entry is stored in txtMVASTT, which is the field name that any
                // reader of this value must use.
                frameMVAST = new Gtk.Frame("Percentual da margem de valor adicionado do ICMS ST");
                Gtk.Label lblMVA = new Gtk.Label("Margem de valor (%):");
                txtMVASTT = new Gtk.Entry();
                valuesLine = new Gtk.HBox();
                valuesLine.PackStart(lblMVA, false, false, 3);
                valuesLine.PackStart(txtMVASTT, false, false, 3);
                test = new Gtk.VBox();
                test.PackStart(valuesLine, false, false, 5);
                this.frameMVAST.WidthRequest = BrazilFiscalFrameWidth;
                frameMVAST.Add(test);
                frameLine.PackStart(frameMVAST, false, false, 0);
                this._vboxFiscalBrazilIcmsTab.PackStart(frameLine, false, false, 0);

                frameLine = new Gtk.HBox();
                frameRedBCST = new Gtk.Frame("Percentual de redução da base de cálculo de Substituição Tributária");
                Gtk.Label lblRedBCST = new Gtk.Label("Desconto (%):");
                txtRedBCST = new Gtk.Entry();
                valuesLine = new Gtk.HBox();
                valuesLine.PackStart(lblRedBCST, false, false, 3);
                valuesLine.PackStart(txtRedBCST, false, false, 3);
                test = new Gtk.VBox();
                test.PackStart(valuesLine, false, false, 5);
                this.frameRedBCST.WidthRequest = BrazilFiscalFrameWidth;

                frameRedBCST.Add(test);

                frameLine.PackStart(frameRedBCST, false, false, 0);
                this._vboxFiscalBrazilIcmsTab.PackStart(frameLine, false, false, 0);

                frameLine = new Gtk.HBox();
                // The deferral percentage frame. Like the others it only creates an empty entry;
                // this method fills in no initial values.
                frameDif = new Gtk.Frame("Percentual do diferimento");
                Gtk.Label lblDif = new Gtk.Label("Percentual (%):");
                txtDif = new Gtk.Entry();
                valuesLine = new Gtk.HBox();
                valuesLine.PackStart(lblDif, false, false, 3);
                valuesLine.PackStart(txtDif, false, false, 3);
                test = new Gtk.VBox();
                test.PackStart(valuesLine, false, false, 5);
                this.frameDif.WidthRequest = BrazilFiscalFrameWidth;
                frameDif.Add(test);

                frameLine.PackStart(frameDif, false, false, 0);
                this._vboxFiscalBrazilIcmsTab.PackStart(frameLine, false, false, 0);

                frameLine = new Gtk.HBox();
                // The credit-rate frame, stored in frameCredSN and txtCredSN.
                frameCredSN = new Gtk.Frame("Alíquota para cálculo do crédito");

                Gtk.Label lblCredSN = new Gtk.Label("Percentual (%):");
                txtCredSN = new Gtk.Entry();
                valuesLine = new Gtk.HBox();
                valuesLine.PackStart(lblCredSN, false, false, 3);
                valuesLine.PackStart(txtCredSN, false, false, 3);
                test = new Gtk.VBox();
                test.PackStart(valuesLine, false, false, 5);
                this.frameCredSN.WidthRequest = BrazilFiscalFrameWidth;
                frameCredSN.Add(test);

                frameLine.PackStart(frameCredSN, false, false, 0);
                this._vboxFiscalBrazilIcmsTab.PackStart(frameLine, false, false, 0);

                frameLine = new Gtk.HBox();
                // The last ICMS frame, for the rate borne by the final consumer, ends the stack
                // that this method adds.
                frameST = new Gtk.Frame("Alíquota suportada pelo consumidor final (ST)");
                Gtk.Label lblST = new Gtk.Label("Percentual (%):");
                txtST = new Gtk.Entry();
                valuesLine = new Gtk.HBox();
                valuesLine.PackStart(lblST, false, false, 3);
                valuesLine.PackStart(txtST, false, false, 3);
                test = new Gtk.VBox();
                test.PackStart(valuesLine, false, false, 5);
                this.frameST.WidthRequest = BrazilFiscalFrameWidth;
                frameST.Add(test);

                frameLine.PackStart(frameST, false, false, 0);
                this._vboxFiscalBrazilIcmsTab.PackStart(frameLine, false, false, 0);
            }
            catch (Exception e)
            {
                // The exception is logged and not rethrown, so the caller continues. Frames packed
                // before the failure stay in the tab, and the fields for later sections keep their
                // earlier values, which may be null.
                Log.Write("[BR]: Erro ao carregar campos do brasil. ERRO: " + e);
            }
        }

        /// <summary>
        /// Adds the single benefit-code entry to the ICMS tab below whatever is already packed
        /// there. This method has no try/catch, so an exception reaches the caller. The caption is
        /// stored in the labelTax field, whereas AddCfopFields uses a local variable of the same
        /// name.
        /// </summary>
        private void AddBenefCodeFields()
        {
            Gtk.HBox frameLine = new Gtk.HBox();
            frameBenefCode = new Gtk.Frame("Benefício fiscal");
            labelTax = new Gtk.Label("Código:");
            txtBenefCode = new Gtk.Entry();
            Gtk.HBox valuesLine = new Gtk.HBox();
            valuesLine.PackStart(labelTax, false, false, 3);
            valuesLine.PackStart(txtBenefCode, false, false, 3);
            Gtk.VBox test = new Gtk.VBox();
            test.PackStart(valuesLine, false, false, 5);
            this.frameBenefCode.WidthRequest = BrazilFiscalFrameWidth;
            frameBenefCode.Add(test);
            frameLine.PackStart(frameBenefCode, false, false, 0);
            this._vboxFiscalBrazilIcmsTab.PackStart(frameLine, false, false, 0);
        }

        /// <summary>
        /// Builds the PIS frame with two rows, one for the entry CST and one for the exit CST, each
        /// holding a combo and a rate entry. The option lists are kept in _pisEList and _pisSList
        /// so that a selected combo index can be mapped back to the FiscalTaxesBrazilBE at the same
        /// position.
        /// </summary>
        private void AddPisFields()
        {
            try
            {
                Gtk.HBox frameLine = new Gtk.HBox();
                framePis = new Gtk.Frame("PIS");

                Gtk.Label inPisLabel = new Gtk.Label("CST entrada:");
                // A fixed 80px width with left alignment gives both row captions the same width,
                // so the two combos start at the same x position.
                inPisLabel.WidthRequest = 80;
                inPisLabel.Xalign = 0;
                Gtk.Label inPisValue = new Gtk.Label("Alíquota:");
                Gtk.Label outPisLabel = new Gtk.Label("CST saída:");
                outPisLabel.WidthRequest = 80;
                outPisLabel.Xalign = 0;
                Gtk.Label outPisValue = new Gtk.Label("Alíquota:");

                // The entry-side list keeps non-null PIS records whose InOrOut is not TYPE_OUT. A
                // record whose InOrOut is neither TYPE_IN nor TYPE_OUT therefore appears in both
                // the entry and exit combos.
                _pisEList = _fiscalTaxesBrazilList.FindAll(f =>
                    f != null &&
                    f.Type == FiscalTaxType.CODE_TYPE_PIS &&
                    f.InOrOut != FiscalOperationType.TYPE_OUT);
                // This placeholder becomes row 0, and Code -1 marks it as "no CST chosen".
                // Example: with two matching records the combo has three rows, and row 2 maps to
                // _pisEList[2], which is the second real record.
                FiscalTaxesBrazilBE emptyCstP = new FiscalTaxesBrazilBE
                {
                    Code = -1,
                    FullDescription = BrazilFiscalDefaultComboBoxText
                };
                // Inserting at index 0 shifts every real record up by one, which keeps list
                // positions equal to combo row numbers. The insert changes only the list that
                // FindAll returned.
                _pisEList.Insert(0, emptyCstP);
                string[] pisEArray = _pisEList.Select(o => o.FullDescription).ToArray();

                // The exit-side list uses the same filter with TYPE_IN excluded instead. It gets
                // its own placeholder instance because the two lists are built and indexed
                // separately.
                _pisSList = _fiscalTaxesBrazilList.FindAll(f =>
                    f != null &&
                    f.Type == FiscalTaxType.CODE_TYPE_PIS &&
                    f.InOrOut != FiscalOperationType.TYPE_IN);
                FiscalTaxesBrazilBE emptyCstPout = new FiscalTaxesBrazilBE
                {
                    Code = -1,
                    FullDescription = BrazilFiscalDefaultComboBoxText
                };
                _pisSList.Insert(0, emptyCstPout);
                string[] pisSArray = _pisSList.Select(o => o.FullDescription).ToArray();

                // Gtk.ComboBox(string[]) creates a text combo whose rows follow the array order,
                // and the index mapping to _pisEList depends on that order.
                cmbInPis = new Gtk.ComboBox(pisEArray);
                cmbInPis.WidthRequest = BrazilFiscalComboBoxWidth;
                cmbOutPis = new Gtk.ComboBox(pisSArray);
                cmbOutPis.WidthRequest = BrazilFiscalComboBoxWidth;

                txtInPis = new Gtk.Entry();
                txtOutPis = new Gtk.Entry();
                // Both rows go into one VBox, so the frame shows the entry row above the exit row.
                Gtk.VBox test = new Gtk.VBox();
                Gtk.HBox valuesLine = new Gtk.HBox();
                valuesLine.PackStart(inPisLabel, false, false, 3);
                valuesLine.PackStart(cmbInPis, false, false, 3);
                valuesLine.PackStart(inPisValue, false, false, 3);
                valuesLine.PackStart(txtInPis, false, false, 3);
                test.PackStart(valuesLine, false, false, 5);
                framePis.WidthRequest = BrazilFiscalFrameWidth;

                Gtk.HBox valuesLine2 = new Gtk.HBox();
                valuesLine2.PackStart(outPisLabel, false, false, 3);
                valuesLine2.PackStart(cmbOutPis, false, false, 3);
                valuesLine2.PackStart(outPisValue, false, false, 3);
                valuesLine2.PackStart(txtOutPis, false, false, 3);
                test.PackStart(valuesLine2, false, false, 5);

                framePis.Add(test);

                frameLine.PackStart(framePis, false, false, 0);
                // PIS goes into the PIS/COFINS tab, not the ICMS tab.
                this._vboxFiscalBrazilPisCofinsTab.PackStart(frameLine, false, false, 0);
            }
            catch (Exception e)
            {
                Log.Write("[BR]: Erro ao carregar campos do PIS. ERRO: " + e);
            }
        }
        /// <summary>
        /// Builds the COFINS frame with the same layout and list logic as PIS, using
        /// CODE_TYPE_COFINS records. Its placeholder-prefixed lists are kept in _cofinsEList and
        /// _cofinsSList, aligned by index with cmbInCofins and cmbOutCofins.
        /// </summary>
        private void AddCofinsFields()
        {
            try
            {
                Gtk.HBox frameLine = new Gtk.HBox();
                frameCofins = new Gtk.Frame("COFINS");

                Gtk.Label inCofinsLabel = new Gtk.Label("CST entrada:");
                inCofinsLabel.WidthRequest = 80;
                inCofinsLabel.Xalign = 0;

                Gtk.Label inCofinsValue = new Gtk.Label("Alíquota:");
                Gtk.Label outCofinsLabel = new Gtk.Label("CST saída:");
                outCofinsLabel.WidthRequest = 80;
                outCofinsLabel.Xalign = 0;

                Gtk.Label outCofinsValue = new Gtk.Label("Alíquota:");

                // The entry list excludes only TYPE_OUT records, so records with any other
                // direction also appear in the exit list built below.
                _cofinsEList = _fiscalTaxesBrazilList.FindAll(f =>
                    f != null &&
                    f.Type == FiscalTaxType.CODE_TYPE_COFINS &&
                    f.InOrOut != FiscalOperationType.TYPE_OUT);
                FiscalTaxesBrazilBE emptyCstE = new FiscalTaxesBrazilBE
                {
                    Code = -1,
                    FullDescription = BrazilFiscalDefaultComboBoxText
                };
                _cofinsEList.Insert(0, emptyCstE);
                string[] cofinsEArray = _cofinsEList.Select(o => o.FullDescription).ToArray();

                _cofinsSList = _fiscalTaxesBrazilList.FindAll(f =>
                    f != null &&
                    f.Type == FiscalTaxType.CODE_TYPE_COFINS &&
                    f.InOrOut != FiscalOperationType.TYPE_IN);
                FiscalTaxesBrazilBE emptyCstS = new FiscalTaxesBrazilBE
                {
                    Code = -1,
                    FullDescription = BrazilFiscalDefaultComboBoxText
                };
                // As with PIS, index 0 is the Code -1 placeholder, so real records start at combo
                // row 1.
                _cofinsSList.Insert(0, emptyCstS);
                string[] cofinsSArray = _cofinsSList.Select(o => o.FullDescription).ToArray();

                cmbInCofins = new Gtk.ComboBox(cofinsEArray);
                cmbInCofins.WidthRequest = BrazilFiscalComboBoxWidth;
                cmbOutCofins = new Gtk.ComboBox(cofinsSArray);
                cmbOutCofins.WidthRequest = BrazilFiscalComboBoxWidth;

                txtInCofins = new Gtk.Entry();
                txtOutCofins = new Gtk.Entry();
                Gtk.VBox test = new Gtk.VBox();
                Gtk.HBox valuesLine = new Gtk.HBox();
                valuesLine.PackStart(inCofinsLabel, false, false, 3);
                valuesLine.PackStart(cmbInCofins, false, false, 3);
                valuesLine.PackStart(inCofinsValue, false, false, 3);
                valuesLine.PackStart(txtInCofins, false, false, 3);
                test.PackStart(valuesLine, false, false, 5);
                Gtk.HBox valuesLine2 = new Gtk.HBox();
                valuesLine2.PackStart(outCofinsLabel, false, false, 3);
                valuesLine2.PackStart(cmbOutCofins, false, false, 3);
                valuesLine2.PackStart(outCofinsValue, false, false, 3);
                valuesLine2.PackStart(txtOutCofins, false, false, 3);
                test.PackStart(valuesLine2, false, false, 5);
                this.frameCofins.WidthRequest = BrazilFiscalFrameWidth;

                frameCofins.Add(test);

                frameLine.PackStart(frameCofins, false, false, 0);
                this._vboxFiscalBrazilPisCofinsTab.PackStart(frameLine, false, false, 0);
            }
            catch (Exception e)
            {
                Log.Write("[BR]: Erro ao carregar campos do COFINS. ERRO: " + e);
            }
        }
        /// <summary>
        /// The IPI combo lists every CODE_TYPE_IPI record regardless of InOrOut, with the same Code
        /// -1 placeholder at index 0. The filtered list and the frame are locals here; only cmbIPI
        /// and txtIPI are stored in fields.
        /// </summary>
        private void AddIpiFields()
        {
            try
            {
                Gtk.HBox frameLine = new Gtk.HBox();
                Gtk.Frame frameIPI = new Gtk.Frame("IPI");
                Gtk.Label lblIPI = new Gtk.Label("CST/CSOSN:");
                lblIPI.WidthRequest = 80;
                lblIPI.Xalign = 0;

                Gtk.Label labelIpi = new Gtk.Label("Alíquota:");

                // IPI has no entry/exit split, so there is one combo and one rate entry.
                var ipiList = _fiscalTaxesBrazilList.FindAll(f => f != null && f.Type == FiscalTaxType.CODE_TYPE_IPI);
                FiscalTaxesBrazilBE emptyC = new FiscalTaxesBrazilBE { Code = -1, FullDescription = BrazilFiscalDefaultComboBoxText };
                ipiList.Insert(0, emptyC);
                string[] ipiArray = ipiList.Select(o => o.FullDescription).ToArray();
                cmbIPI = new Gtk.ComboBox(ipiArray);
                cmbIPI.WidthRequest = BrazilFiscalComboBoxWidth;
                txtIPI = new Gtk.Entry();
                Gtk.HBox valuesLine2 = new Gtk.HBox();
                valuesLine2.PackStart(lblIPI, false, false, 3);
                valuesLine2.PackStart(cmbIPI, false, false, 3);
                valuesLine2.PackStart(labelIpi, false, false, 3);
                valuesLine2.PackStart(txtIPI, false, false, 3);
                Gtk.VBox test2 = new Gtk.VBox();
                test2.PackStart(valuesLine2, false, false, 5);
                frameIPI.WidthRequest = BrazilFiscalFrameWidth;

                frameIPI.Add(test2);

                frameLine.PackStart(frameIPI, false, false, 5);
            }
            catch (Exception e)
            {
                Log.Write("[BR]: Erro ao carregar campos do IPI. ERRO: " + e);
            }
        }

        /// <summary>
        /// The CFOP row holds an editable code entry, a read-only description entry and a search
        /// button, packed into the identification tab. Widths and the button height go through
        /// ViewUtils.scale, unlike the fixed 80px caption width.
        /// </summary>
        private void AddCfopFields()
        {
            try
            {
                var frameLine = new Gtk.HBox();
                frameCfop = new Gtk.Frame("CFOP");

                var labelTax = new Gtk.Label("Código:");
                labelTax.WidthRequest = 80;
                labelTax.Xalign = 0;

                // _entryCfopCode is the field the user types the CFOP code into.
                _entryCfopCode = new Gtk.Entry
                {
                    WidthRequest = ViewUtils.scale(80),
                };

                // Sensitive false makes the description entry non-editable and greyed out, so its
                // text can only be set from code.
                _entryCfopDescription = new Gtk.Entry
                {
                    Sensitive = false,
                    WidthRequest = ViewUtils.scale(BrazilFiscalComboBoxWidth)
                };

                // The search button is created with the toolbar search type and stored in
                // _buttonSearchCfop.
                _buttonSearchCfop = new XDctrButtonWT(ButtonType.TOOLBAR_BUTTON_SEARCH)
                {
                    HeightRequest = ViewUtils.scale(35)
                };

                var valuesLine = new Gtk.HBox();
                valuesLine.PackStart(labelTax, false, false, 3);
                valuesLine.PackStart(_entryCfopCode, false, false, 3);
                valuesLine.PackStart(_entryCfopDescription, false, false, 3);
                valuesLine.PackStart(_buttonSearchCfop, false, false, 3);

                var test = new Gtk.VBox();
                test.PackStart(valuesLine, false, false, 5);

                frameCfop.WidthRequest = BrazilFiscalFrameWidth;

                frameCfop.Add(test);

                frameLine.PackStart(frameCfop, false, false, 0);
                this._vboxFiscalBrazilIdentificationTab.PackStart(frameLine, false, false, 0);
            }
            catch (Exception e)
            {
                Log.Write("[BR]: Erro ao carregar campos do CFOP. ERRO: " + e);
            }
        }

        /// <summary>
        /// Builds the identification frame first and the rates frame second, and that call order
        /// puts identification above rates in the IBS/CBS tab. One try block covers both calls, so
        /// a failure in the first skips the second.
        /// </summary>
        private void AddIbsCbsFields()
        {
            try
            {
                CreateIbsCbsTaxIdentificationFrame();
                CreateIbsCbsTaxRateFrame();
            }
            catch (Exception exception)
            {
                Log.Write($"[BR]: Erro ao carregar campos do IBS/CBS. ERRO: {exception}");
            }
        }

        /// <summary>
        /// Wraps the CST/classification content in a frame whose width goes through
        /// ViewUtils.scale. The frame sits inside an HBox so it keeps that width, and the HBox is
        /// packed into _vboxFiscalBrazilIbsCbsTab.
        /// </summary>
        private void CreateIbsCbsTaxIdentificationFrame()
        {
            var frameIbsCbsTaxIdentification = new Gtk.Frame("Identificação Tributária")
            {
                WidthRequest = ViewUtils.scale( BrazilFiscalFrameWidth ),
            };

            var ibsCbsTaxIdentificationVbox = CreateIbsCbsTaxIdentificationContent();

            frameIbsCbsTaxIdentification.Add(ibsCbsTaxIdentificationVbox);

            var boxToPackIbsCbsFrame = new Gtk.HBox();

            boxToPackIbsCbsFrame.PackStart(frameIbsCbsTaxIdentification, false, false, 0);

            _vboxFiscalBrazilIbsCbsTab.PackStart(boxToPackIbsCbsFrame, false, false, 0);
        }

        /// <summary>
        /// Returns a VBox with two rows, CST and tax classification, each pairing a caption from
        /// CreateBrazilFiscalLabel with a combo from CreateBrazilFiscalComboBox. The combos are
        /// stored in _cmbIbsCbsCstCode and _cmbIbsCbsClassificationCode.
        /// </summary>
        private Gtk.VBox CreateIbsCbsTaxIdentificationContent()
        {
            var innerVbox = new Gtk.VBox();

            // Primeira linha - CST
            var firstLineHbox = new Gtk.HBox();
            var cstLabel = CreateBrazilFiscalLabel("CST:");
            _cmbIbsCbsCstCode = CreateBrazilFiscalComboBox();

            // PopulateIbsCbsCstCodeComboBox is called only after _cmbIbsCbsCstCode has been
            // assigned on the line above.
            PopulateIbsCbsCstCodeComboBox();

            firstLineHbox.PackStart(cstLabel, false, false, 3);
            firstLineHbox.PackStart(_cmbIbsCbsCstCode, false, false, 3);

            // Segunda linha - Classificação Tributária
            var secondLineHbox = new Gtk.HBox();
            var classificationLabel = CreateBrazilFiscalLabel("Classificação Tributária:");
            // The classification combo is created here but not populated inside this method.
            _cmbIbsCbsClassificationCode = CreateBrazilFiscalComboBox();

            secondLineHbox.PackStart(classificationLabel, false, false, 3);
            secondLineHbox.PackStart(_cmbIbsCbsClassificationCode, false, false, 3);

            innerVbox.PackStart(firstLineHbox, false, false, 3);
            innerVbox.PackStart(secondLineHbox, false, false, 3);

            return innerVbox;
        }

        /// <summary>
        /// Builds the rates frame in the same way as the identification frame and packs it below
        /// that frame in _vboxFiscalBrazilIbsCbsTab.
        /// </summary>
        private void CreateIbsCbsTaxRateFrame()
        {
            var frameIbsCbsTaxRate = new Gtk.Frame("Alíquotas")
            {
                WidthRequest = ViewUtils.scale( BrazilFiscalFrameWidth ),
            };

            var ibsCbsTaxRateVbox = CreateIbsCbsTaxRateContent();

            frameIbsCbsTaxRate.Add(ibsCbsTaxRateVbox);

            var boxToPackIbsCbsFrame = new Gtk.HBox();

            boxToPackIbsCbsFrame.PackStart(frameIbsCbsTaxRate, false, false, 0);

            _vboxFiscalBrazilIbsCbsTab.PackStart(boxToPackIbsCbsFrame, false, false, 0);
        }

        /// <summary>
        /// Returns a VBox with three caption-and-entry rows, in this order: state IBS rate,
        /// municipal IBS rate and federal CBS rate. The entries go into _entryIbsStateTaxRate,
        /// _entryIbsMunicipalTaxRate and _entryCbsFederalTaxRate.
        /// </summary>
        private Gtk.VBox CreateIbsCbsTaxRateContent()
        {
            var mainVbox = new Gtk.VBox();
            var firstLineHbox = new Gtk.HBox();
            var secondLineHbox = new Gtk.HBox();
            var thirdLineHbox = new Gtk.HBox();
            var ibsStateLabel = CreateBrazilFiscalLabel("Alíq. UF IBS (%):");

            _entryIbsStateTaxRate = new Gtk.Entry();

            firstLineHbox.PackStart(ibsStateLabel, false, false, 3);
            firstLineHbox.PackStart(_entryIbsStateTaxRate, false, false, 3);

            var ibsMunicipalLabel = CreateBrazilFiscalLabel("Alíq. Município IBS (%):");

            _entryIbsMunicipalTaxRate = new Gtk.Entry();

            secondLineHbox.PackStart(ibsMunicipalLabel, false, false, 3);
            secondLineHbox.PackStart(_entryIbsMunicipalTaxRate, false, false, 3);

            var cbsFederalLabel = CreateBrazilFiscalLabel("Alíq. Federal CBS (%):");

            _entryCbsFederalTaxRate = new Gtk.Entry();

            thirdLineHbox.PackStart(cbsFederalLabel, false, false, 3);
            thirdLineHbox.PackStart(_entryCbsFederalTaxRate, false, false, 3);

            // The rows are packed in this order, which sets the on-screen order of the three
            // rates.
            mainVbox.PackStart(firstLineHbox, false, false, 3);
            mainVbox.PackStart(secondLineHbox, false, false, 3);
            mainVbox.PackStart(thirdLineHbox, false, false, 3);

            return mainVbox;
        }

        /// <summary>
        /// Builds the IS tab the same way as IBS/CBS: the identification frame first, then the rate
        /// frame. A single try block logs any failure, so an exception in the first call skips the
        /// second.
        /// </summary>
        private void AddIsFields()
        {
            try
            {
                CreateIsTaxIdentificationFrame();
                CreateIsTaxRateFrame();
            }
            catch (Exception exception)
            {
                Log.Write($"[BR]: Erro ao carregar campos do IS. ERRO: {exception}");
            }
        }

        /// <summary>
        /// Wraps the content from CreateIsTaxIdentificationContent in a frame with the scaled
        /// width. The frame goes inside an HBox so it keeps that width, and the HBox is packed into
        /// _vboxFiscalBrazilIsTab.
        /// </summary>
        private void CreateIsTaxIdentificationFrame()
        {
            var frameIsTaxIdentification = new Gtk.Frame("Identificação Tributária")
            {
                WidthRequest = ViewUtils.scale( BrazilFiscalFrameWidth ),
            };

            var isTaxIdentificationVbox = CreateIsTaxIdentificationContent();

            frameIsTaxIdentification.Add(isTaxIdentificationVbox);

            var boxToPackIsFrame = new Gtk.HBox();

            boxToPackIsFrame.PackStart(frameIsTaxIdentification, false, false, 0);

            _vboxFiscalBrazilIsTab.PackStart(boxToPackIsFrame, false, false, 0);
        }
    }
}
