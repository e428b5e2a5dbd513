/*
 * Builds the permission tree of user actions for the tables-and-counter front end and stores it in
 * GlobalXDPosActions. It also fills the shared GlobalVars caches from the data providers: item
 * attributes, batch types, serial number types and production orders. Per-item attribute values
 * and prices are then merged into the items already held in GlobalDictionaryItems.
 * LoadItemAttributes and the item dictionary must both be loaded before LoadItemAttributeValues or
 * LoadItemAttributePrices, or those two do nothing. The properties at the end derive flags from
 * license and user settings, keep SystemSettings.CurrentUser in step with the employee number, and
 * load the delivery configuration lazily.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Data.Providers;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Framework;

namespace RalnoRa.Utils
{
	public static partial class GlobalVars
	{

		/// <summary>
		/// Carrega configurações XDPos UserActions
		/// </summary>
		public static void LoadXDPosUserActions(){
			// Root of the tree. Outside the scheduler branch, every Id is its parent's Id plus a
			// suffix, so an Id spells out its path from "xdpos".
			UserActionBE ui = new UserActionBE();
			ui.Id = "xdpos";
			ui.Description = Localization.Language.Translate(706)/*Mesas e balcão*/;
			//==================== Operações
			UserActionBE op = new UserActionBE();
			// Gives "xdpos_operations"; its leaves become, for example,
			// "xdpos_operations_registercancel".
			op.Id = ui.Id + "_operations";
			op.Description = Localization.Language.Translate(20505)/*Operações, busca, definição de quantidade e introdução manual*/;
			ui.ChildActions.Add (op);
			op.ChildActions.Add(new UserActionBE(){Id=op.Id+"_registercancel",Description=Localization.Language.Translate(4324)/*Anular linhas*/});
			op.ChildActions.Add(new UserActionBE(){Id=op.Id+"_registerchange",Description=Localization.Language.Translate(4325)/*Modificar os registos*/});
			// Transfer group. Its children get Ids such as "xdpos_operations_transfers_document".
			// Its "_closeaccount" and "_subtotal" leaves differ from the operations-level ones
			// added below only by the "_transfers" segment, so the Ids stay distinct.
			UserActionBE uaOpFT = new UserActionBE(){Id=op.Id+"_transfers",Description=Localization.Language.Translate(4326)/*Transferências*/};
			uaOpFT.ChildActions.Add(new UserActionBE(){Id=uaOpFT.Id+"_document",Description=Localization.Language.Translate(31810)/*Documento*/});
			uaOpFT.ChildActions.Add(new UserActionBE(){Id=uaOpFT.Id+"_serie",Description=Localization.Language.Translate(31811)/*Série*/});
			uaOpFT.ChildActions.Add(new UserActionBE(){Id=uaOpFT.Id+"_customer",Description=Localization.Language.Translate(100)/*Cliente*/});
			uaOpFT.ChildActions.Add(new UserActionBE(){Id=uaOpFT.Id+"_subtotal",Description=Localization.Language.Translate(4005)/*Subtotal*/});
			uaOpFT.ChildActions.Add(new UserActionBE(){Id=uaOpFT.Id+"_closeaccount",Description=Localization.Language.Translate(12362)/*Fecho de conta*/});
			// ChildActions keeps the order of the Add calls, so the transfer group comes after
			// "_registerchange" and before "_opendrawer".
			op.ChildActions.Add(uaOpFT);
			op.ChildActions.Add(new UserActionBE(){Id=op.Id+"_opendrawer",Description=Localization.Language.Translate(4327)/*Abrir a gaveta*/});
			op.ChildActions.Add(new UserActionBE(){Id=op.Id+"_navigate",Description=Localization.Language.Translate(5037)/*Navegar com as flechas da consola*/});
			op.ChildActions.Add(new UserActionBE(){Id=op.Id+"_discount",Description=Localization.Language.Translate(4328)/*Desconto*/});
			op.ChildActions.Add(new UserActionBE(){Id=op.Id+"_closeaccount",Description=Localization.Language.Translate(4329)/*Fecho de conta*/});
			op.ChildActions.Add(new UserActionBE(){Id=op.Id+"_subtotal",Description=Localization.Language.Translate(39197)/*Subtotal*/});
			op.ChildActions.Add(new UserActionBE(){Id=op.Id+"_partialpayments",Description=Localization.Language.Translate(4330)/*Pré-conta / Pagamentos parciais*/});
			op.ChildActions.Add(new UserActionBE(){Id=op.Id+"_manager",Description=Localization.Language.Translate(5042)/*Painel gestão / dados do cliente / estado de caixa*/});
			//==================== Entregas
			UserActionBE opDv = new UserActionBE();
			// Delivery is nested under operations ("xdpos_operations_delivery"), not under the
			// root, so its leaves read "xdpos_operations_delivery_order" and so on.
			opDv.Id = op.Id + "_delivery";
			opDv.Description = Localization.Language.Translate(12363)/*Entregas*/;
			opDv.ChildActions.Add(new UserActionBE(){Id=opDv.Id+"_order",Description=Localization.Language.Translate(30278)/*Encomendar*/});
			opDv.ChildActions.Add(new UserActionBE(){Id=opDv.Id+"_finalize",Description=Localization.Language.Translate(30302)/*Finalizar*/});
			opDv.ChildActions.Add(new UserActionBE(){Id=opDv.Id+"_finalizeall",Description= Localization.Language.Translate(20457)/*Finalizar todas*/});
			op.ChildActions.Add(opDv);

			//==================== Edição de páginas
			UserActionBE edtPgs = new UserActionBE();
			edtPgs = new UserActionBE();
			// "xdpos_editpages" is a leaf with no child actions; granting it is a single switch.
			edtPgs.Id = ui.Id + "_editpages";
			edtPgs.Description = Localization.Language.Translate(39179)/*Edição de páginas*/;
			ui.ChildActions.Add (edtPgs);

			//==================== Configurações de mesas e balcão
			UserActionBE conf = new UserActionBE();
			// "xdpos_config" groups the tables, system, documents, terminals, disco and other
			// subtrees built below it.
			conf.Id = ui.Id + "_config";
			conf.Description = Localization.Language.Translate(2019)/*Configuração de mesas e balcão*/;
			ui.ChildActions.Add (conf);

			UserActionBE confTb = new UserActionBE();
			// "xdpos_config_tables" is a group node here, distinct from the leaf
			// "xdpos_config_system_tables" added under the system group.
			confTb.Id = conf.Id + "_tables";
			confTb.Description = Localization.Language.Translate(30002)/*Tabelas base*/;
			conf.ChildActions.Add (confTb);
			confTb.ChildActions.Add(new UserActionBE(){Id=confTb.Id + "_itemgroups",Description=Localization.Language.Translate(30011)/*Itens com familias*/});
			confTb.ChildActions.Add(new UserActionBE(){Id=confTb.Id + "_items",Description=Localization.Language.Translate(31087)/*Itens sem Familias*/});
			confTb.ChildActions.Add(new UserActionBE(){Id=confTb.Id + "_taxes",Description=Localization.Language.Translate(31133)/*Taxas de IVA*/});
			confTb.ChildActions.Add(new UserActionBE(){Id=confTb.Id + "_paymenttypes",Description=Localization.Language.Translate(1005)/*Tipos de pagamento*/});
			confTb.ChildActions.Add(new UserActionBE(){Id=confTb.Id + "_paymentmodes",Description=Localization.Language.Translate(5046)/*Métodos de pagamento*/});
			confTb.ChildActions.Add(new UserActionBE(){Id=confTb.Id + "_users",Description=Localization.Language.Translate(1008)/*Utilizadores*/});
			confTb.ChildActions.Add(new UserActionBE(){Id=confTb.Id + "_customers",Description=Localization.Language.Translate(1057)/*Clientes*/});
			confTb.ChildActions.Add(new UserActionBE(){Id=confTb.Id + "_loadunloadplace",Description=Localization.Language.Translate(30843)/*Carga e descarga*/});
			confTb.ChildActions.Add(new UserActionBE(){Id=confTb.Id + "_reasonscancellation",Description=Localization.Language.Translate(31062)/*Motivos de anulação*/});
			confTb.ChildActions.Add(new UserActionBE(){Id=confTb.Id + "_currency",Description=Localization.Language.Translate(14002)});
			confTb.ChildActions.Add(new UserActionBE(){Id=confTb.Id + "_points",Description=Localization.Language.Translate(20480)/*Pontos de atracção*/});

			UserActionBE confSys = new UserActionBE();
			confSys.Id = conf.Id + "_system";
			// This description is a literal, not a Translate lookup, so it shows the same text in
			// every language; the same holds for the documents group and the sync, skins, smart
			// connect and power-on leaves.
			confSys.Description = /*Sistema*/"Sistema";
			conf.ChildActions.Add (confSys);
			confSys.ChildActions.Add(new UserActionBE(){Id=confSys.Id + "_general",Description=Localization.Language.Translate(1061)/*Definição geral*/});
			confSys.ChildActions.Add(new UserActionBE(){Id=confSys.Id + "_printers",Description=Localization.Language.Translate(1010)/*Impressoras*/});
			confSys.ChildActions.Add(new UserActionBE(){Id=confSys.Id + "_tables",Description=Localization.Language.Translate(1064)/*Mesas*/});
			confSys.ChildActions.Add(new UserActionBE(){Id=confSys.Id + "_zones",Description=Localization.Language.Translate(1076)/*Zonas*/});
			confSys.ChildActions.Add(new UserActionBE(){Id=confSys.Id + "_campaigns",Description=Localization.Language.Translate(30012)/*Campanhas de pontos*/});
			confSys.ChildActions.Add(new UserActionBE(){Id=confSys.Id + "_delivery",Description=Localization.Language.Translate(30175)/*Local de encomendas*/});
			// Literal description with the Id "xdpos_config_system_phcsync".
			confSys.ChildActions.Add(new UserActionBE(){Id=confSys.Id + "_phcsync",Description="RALBEVAN Sync"});
			confSys.ChildActions.Add(new UserActionBE(){Id=confSys.Id + "_sagesync",Description="Sage Sync"});

			UserActionBE confDoc = new UserActionBE();
			confDoc.Id = conf.Id + "_documents";
			confDoc.Description = /*Documentos*/"Documentos";
			conf.ChildActions.Add (confDoc);
			confDoc.ChildActions.Add(new UserActionBE(){Id=confDoc.Id + "_types",Description=Localization.Language.Translate(10486)/*Tipos de documentos*/});
			confDoc.ChildActions.Add(new UserActionBE(){Id=confDoc.Id + "_series",Description=Localization.Language.Translate(1004)/*Séries de documentos*/});
			confDoc.ChildActions.Add(new UserActionBE(){Id=confDoc.Id + "_counters",Description=Localization.Language.Translate(1081)/*Contadores da série*/});

			UserActionBE confTerm = new UserActionBE();
			// Terminal settings, for example "xdpos_config_terminals_keyboardshortcuts".
			confTerm.Id = conf.Id + "_terminals";
			confTerm.Description = Localization.Language.Translate(1100)/*Terminais*/;
			conf.ChildActions.Add (confTerm);
			confTerm.ChildActions.Add(new UserActionBE(){Id=confTerm.Id + "_ini",Description=Localization.Language.Translate(1068)/*Localização do ficheiro em uso*/});
			confTerm.ChildActions.Add(new UserActionBE(){Id=confTerm.Id + "_terminal",Description=Localization.Language.Translate(1069)/*Identificação do terminal*/});
			confTerm.ChildActions.Add(new UserActionBE(){Id=confTerm.Id + "_keyboardshortcuts",Description=Localization.Language.Translate(1070)/*Teclas de atalho*/});
			confTerm.ChildActions.Add(new UserActionBE(){Id=confTerm.Id + "_functionspassword",Description=Localization.Language.Translate(13535)/*Validação de acesso a funcionalidades*/});

			UserActionBE confDisco = new UserActionBE();
			// Disco settings, for example "xdpos_config_disco_happyhours".
			confDisco.Id = conf.Id + "_disco";
			confDisco.Description = Localization.Language.Translate(1075)/*Disco*/;
			conf.ChildActions.Add (confDisco);
			confDisco.ChildActions.Add(new UserActionBE(){Id=confDisco.Id + "_cardseries",Description=Localization.Language.Translate(1065)/*Séries*/});
			confDisco.ChildActions.Add(new UserActionBE(){Id=confDisco.Id + "_blockedcards",Description=Localization.Language.Translate(13025)});
			confDisco.ChildActions.Add(new UserActionBE(){Id=confDisco.Id + "_happyhours",Description=Localization.Language.Translate(1066)/*Happy hours*/});
			confDisco.ChildActions.Add(new UserActionBE(){Id=confDisco.Id + "_barprices",Description=Localization.Language.Translate(39180)/*Preços de balcão*/});
			confDisco.ChildActions.Add(new UserActionBE(){Id=confDisco.Id + "_ladiesnight",Description=Localization.Language.Translate(13538)/*Ladies night*/});
			confDisco.ChildActions.Add(new UserActionBE(){Id=confDisco.Id + "_offersystem",Description=Localization.Language.Translate(212)/*Sistema de ofertas*/});

			UserActionBE confOthr = new UserActionBE();
			// Other settings, for example "xdpos_config_other_license".
			confOthr.Id = conf.Id + "_other";
			confOthr.Description = Localization.Language.Translate(1014)/*Outras*/;
			conf.ChildActions.Add (confOthr);
			confOthr.ChildActions.Add(new UserActionBE(){Id=confOthr.Id + "_license",Description=Localization.Language.Translate(1077)/*Licenças e módulos*/});
			confOthr.ChildActions.Add(new UserActionBE(){Id=confOthr.Id + "_syvovans",Description=Localization.Language.Translate(12299)/*Sistema de Reports*/});
			confOthr.ChildActions.Add(new UserActionBE(){Id=confOthr.Id + "_dokeditor",Description=Localization.Language.Translate(13534)/*Document editor*/});
			confOthr.ChildActions.Add(new UserActionBE(){Id=confOthr.Id + "_skins",Description=/*Skins*/"Skins"});
			confOthr.ChildActions.Add(new UserActionBE(){Id=confOthr.Id + "_smartconnect",Description=/*XD Smart Connect*/"XD Smart Connect"});
			confOthr.ChildActions.Add(new UserActionBE(){Id=confOthr.Id + "_poweron",Description=/*XD Power On*/"XD Power On"});

			//==================== Visualização de reports
			UserActionBE reportsUA = new UserActionBE();
			// "xdpos_reports", "xdpos_externalexe" and "xdpos_configpage" are leaves hung directly
			// on the root.
			reportsUA.Id = ui.Id + "_reports";
			reportsUA.Description = Localization.Language.Translate(30004)/*Visualização de reports*/;
			ui.ChildActions.Add (reportsUA);

			//==================== Validação de Acessos ao executáveis
			UserActionBE ExtExesUA = new UserActionBE();
			ExtExesUA.Id = ui.Id + "_externalexe";
			ExtExesUA.Description = Localization.Language.Translate(4095)/*Execução de executáveis externos*/;
			ui.ChildActions.Add (ExtExesUA);

			UserActionBE configPage = new UserActionBE();
			configPage.Id = ui.Id + "_configpage";
			configPage.Description = Localization.Language.Translate(39181)/*Página de configurações*/;
			ui.ChildActions.Add(configPage);

			UserActionBE confMobile = new UserActionBE();
			// "xdpos_mobile" has one child, "xdpos_mobile_modifysettings".
			confMobile.Id = ui.Id + "_mobile";
			confMobile.Description = Localization.Language.Translate(39361)/*XD Mobile*/;
			ui.ChildActions.Add(confMobile);
			confMobile.ChildActions.Add(new UserActionBE(){Id=confMobile.Id + "_modifysettings",Description=Localization.Language.Translate(39362)/*Alteração das configurações*/});

			// The scheduler subtree is added only when the cast program value equals 5; for any
			// other value the tree ends with the mobile node.
			if ((int)(SolroMex.XDProgram) == 5) {
				//==================== Módulo de scheduler
				string schedulerModule = "Scheduler";
				UserActionBE uaScheduler = new UserActionBE();
				// Scheduler Ids do not start with ui.Id. They are built from "Scheduler" with
				// "Menu", a dot or an underscore, giving "SchedulerMenu",
				// "Scheduler.EditionGroup", "Scheduler.new" and "Scheduler_open_appointment". Any
				// lookup must use these exact forms.
				uaScheduler.Id = String.Format ("{0}Menu", schedulerModule);
				uaScheduler.Description = Localization.Language.Translate (31336); /* Scheduler 	*/
				ui.ChildActions.Add (uaScheduler);
				//==================== Grupo Edição
				UserActionBE uaEditionGroup = new UserActionBE();
				uaEditionGroup.Id = String.Format ("{0}.EditionGroup", schedulerModule);
				uaEditionGroup.Description = Localization.Language.Translate (30306); /* Edição 	*/
				uaScheduler.ChildActions.Add (uaEditionGroup);
				uaEditionGroup.ChildActions.Add (new UserActionBE () { Id = String.Format ("{0}.new", schedulerModule), Description = Localization.Language.Translate(30307) }); /* Novo */
				uaEditionGroup.ChildActions.Add (new UserActionBE () { Id = String.Format ("{0}.edit", schedulerModule), Description = Localization.Language.Translate(30308) }); /* Editar */
				uaEditionGroup.ChildActions.Add (new UserActionBE () { Id = String.Format ("{0}.delete", schedulerModule), Description = Localization.Language.Translate(30309) }); /* Apagar */
				//==================== Grupo consulta agendamento
				UserActionBE uaAppoitmentGroup = new UserActionBE ();
				// Underscore form, giving "Scheduler_AppoitmentGroup", unlike the dotted edition
				// group above.
				uaAppoitmentGroup.Id = String.Format ("{0}_AppoitmentGroup", schedulerModule);
				uaAppoitmentGroup.Description = Localization.Language.Translate (38772); /* Agendamentos */
				uaScheduler.ChildActions.Add (uaAppoitmentGroup);
				uaAppoitmentGroup.ChildActions.Add (new UserActionBE () { Id = String.Format ("{0}_open_appointment", schedulerModule), Description = Localization.Language.Translate(37408) }); /* Abrir Agendamento */
				uaAppoitmentGroup.ChildActions.Add (new UserActionBE () { Id = String.Format ("{0}_delete_appointment", schedulerModule), Description = Localization.Language.Translate(37409) }); /* Apagar Agendamento */

				//==================== Grupo Editar vistas
				UserActionBE uaViewGroup = new UserActionBE();
				// The views, grouping and filter groups get no child actions, so each is a single
				// grantable node.
				uaViewGroup.Id = String.Format ("{0}_ViewsGroup", schedulerModule);
				uaViewGroup.Description = Localization.Language.Translate (30367); /* Edição de vistas 	*/
				uaScheduler.ChildActions.Add (uaViewGroup);
				//==================== Grupo de agrupamentos
				UserActionBE uaGroupingGroup = new UserActionBE();
				uaGroupingGroup.Id = String.Format ("{0}_GroupingGroup", schedulerModule);
				uaGroupingGroup.Description = Localization.Language.Translate (31325); /* Agrupamento 	*/
				uaScheduler.ChildActions.Add (uaGroupingGroup);
				//==================== Gr. Recursos
				UserActionBE uaResGroup = new UserActionBE();
				uaResGroup.Id = String.Format ("{0}_ResourcesGroup", schedulerModule);
				uaResGroup.Description = Localization.Language.Translate (38773); /* Recursos 	*/
				uaScheduler.ChildActions.Add (uaResGroup);
				uaResGroup.ChildActions.Add (new UserActionBE () { Id = String.Format ("{0}_entities", schedulerModule), Description = Localization.Language.Translate(32665) }); /* Entidades */
				//==================== Grupo opções de filtragem
				UserActionBE uaFilterGroup = new UserActionBE();
				uaFilterGroup.Id = String.Format ("{0}_FilterGroups", schedulerModule);
				uaFilterGroup.Description = Localization.Language.Translate (37379); /* Filtros */
				uaScheduler.ChildActions.Add (uaFilterGroup);
				//==================== Grupo de impressão
				UserActionBE uaPrintGroup = new UserActionBE();
				uaPrintGroup.Id = String.Format ("{0}_PrintGroup", schedulerModule);
				uaPrintGroup.Description = Localization.Language.Translate (32691); /* Imprimir 	*/
				uaScheduler.ChildActions.Add (uaPrintGroup);
				uaPrintGroup.ChildActions.Add (new UserActionBE() { Id = String.Format("{0}_printPreview", schedulerModule), Description = Localization.Language.Translate(32692) }); /* Pré-visualização */
				//==================== Grupo de Dados
				UserActionBE uaDataGroup = new UserActionBE();
				uaDataGroup.Id = String.Format ("{0}_DataGroup", schedulerModule);
				uaDataGroup.Description = Localization.Language.Translate (32693); /* Dados                  */
				uaScheduler.ChildActions.Add (uaDataGroup);
				uaDataGroup.ChildActions.Add (new UserActionBE () { Id = String.Format ("{0}_refreshData", schedulerModule), Description = Localization.Language.Translate(32694) }); /* Recarregar agendamentos */
				//==================== Grupo de Preferências
				UserActionBE uaPreferencesGroup = new UserActionBE();
				uaPreferencesGroup.Id = String.Format ("{0}_PreferencesGroup", schedulerModule);
				uaPreferencesGroup.Description = Localization.Language.Translate (32695); /* Preferências		*/
				uaScheduler.ChildActions.Add (uaPreferencesGroup);
				uaPreferencesGroup.ChildActions.Add (new UserActionBE () { Id = String.Format ("{0}_generalPreferences", schedulerModule), Description = Localization.Language.Translate(36870) }); /* Preferências gerais do scheduler */
				uaPreferencesGroup.ChildActions.Add (new UserActionBE () { Id = String.Format ("{0}_userPreferences", schedulerModule), Description = Localization.Language.Translate(36871) }); /* Preferências do utilizador */
			}

			// The global is assigned only once the whole tree is built; until then any earlier
			// tree stays in place.
			GlobalXDPosActions = ui;
		}

		/// <summary>
		/// Carrega os atributos dos itens
		/// </summary>
		public static void LoadItemAttributes ()
		{
			// Fills GlobalDicItemAttribute, the attribute definitions keyed by attribute id. Both
			// loaders below read it.
			ItemAttributeProvider itemAttrProv = new ItemAttributeProvider ();
			GlobalDicItemAttribute = itemAttrProv.GetDictionary ();
		}

		/// <summary>
		/// Gives each item its own copies of the attributes and values mapped to it. For example, a
		/// mapping for item "A1", attribute 3 and value 7 adds a copy of attribute 3 to A1 if A1
		/// lacks it, then appends a copy of value 7 with the mapping's ValueOrder.
		/// </summary>
		public static void LoadItemAttributeValues(){
			// If either dictionary is still null, the method returns without changes.
			if (GlobalDicItemAttribute != null && GlobalDictionaryItems != null) {
				var itemsAttributeMapping = new ItemAttributeMappingProvider ().GetAll ();
				// Groups the mapping rows by item key, so each item is looked up once per group
				// and not once per row.
				var groupedValues = new List<IGrouping<string,ItemAttributeMapping>>(itemsAttributeMapping.GroupBy (x => x.ItemKeyId));
				foreach (var groupedValue in groupedValues) {
					// Groups for items absent from GlobalDictionaryItems are skipped.
					if (GlobalDictionaryItems.ContainsKey (groupedValue.Key)) {
            ItemBE item = GlobalDictionaryItems [groupedValue.Key];
            foreach (var itemAttrMapping in groupedValue) {
              // Reuses an attribute the item already holds. The first mapping row for an attribute
              // therefore decides its StockControl and AskPrice flags.
              var valueInfo = item.AttributeInfo.Attributes.FirstOrDefault (x => x.Id == itemAttrMapping.AttributeId);
              if (valueInfo == null && GlobalDicItemAttribute.ContainsKey (itemAttrMapping.AttributeId)) {
                // The result of Clone, not the dictionary entry itself, is cleared and given the
                // flags. The item then starts with no values for that attribute and gets only the
                // mapped ones below.
                valueInfo = GlobalDicItemAttribute [itemAttrMapping.AttributeId].Clone ();
                valueInfo.Values.Clear ();
                valueInfo.StockControl = itemAttrMapping.StockControl;
                valueInfo.AskPrice = itemAttrMapping.AskPrice;

                //adiciona atributo ao inffo desta instância de item
                item.AttributeInfo.Attributes.Add (valueInfo);
              }
              // Values are added only when the item holds the attribute and the definition exists
              // in the global dictionary. A mapping whose attribute id is unknown there adds
              // nothing.
              if (valueInfo != null && GlobalDicItemAttribute.ContainsKey (itemAttrMapping.AttributeId) && itemAttrMapping.ItemKeyId == item.KeyId) {
                // The value id is searched in the global definition. If it is not found, the
                // attribute stays on the item with no value from this row.
                var valueBase = GlobalDicItemAttribute [itemAttrMapping.AttributeId].Values.FirstOrDefault (x => x.Id == itemAttrMapping.AttributeValueId);
                if (valueBase != null) {
											ItemAttributeValue valueClone = valueBase.Clone ();
											// ValueOrder comes from the mapping row, so the same
											// value can have a different order on different items.
											// No check is made for a value already present, so a
											// repeated mapping row appends it again.
											valueClone.Order = itemAttrMapping.ValueOrder;

											//adiciona valores ao atributo do item
											valueInfo.Values.Add (valueClone);
                }
              }
            }
					}
				}

			}
		}

    /// <summary>
    /// Appends every price row to the AttributePriceInfo of its item, grouped by item key. Rows for
    /// unknown items are skipped, and nothing happens unless both dictionaries are loaded.
    /// </summary>
    public static void LoadItemAttributePrices(){
      if (GlobalDicItemAttribute != null && GlobalDictionaryItems != null) {
        var attributesPriceBE = new ItemAttributePricesProvider ().GetAll ();
        var groupedValues = new List<IGrouping<string,ItemAttributePrices>>(attributesPriceBE.GroupBy (x => x.ItemKeyId));
        foreach (var groupedValue in groupedValues) {
          if (GlobalDictionaryItems.ContainsKey (groupedValue.Key)) {
            ItemBE item = GlobalDictionaryItems [groupedValue.Key];
            foreach (var itemAttrMapping in groupedValue) {
              // Rows are added with no check for existing entries, so a second call appends the
              // same prices again.
              item.AttributeInfo.AttributePriceInfo.Prices.Add(itemAttrMapping);
            }
          }
        }
      }
    }

		/// <summary>
		/// Carrega os tipos de lotes
		/// </summary>
		public static void LoadBatchTypes ()
		{
			// Replaces GlobalBatchTypes with a fresh dictionary from the provider.
			BatchTypeProvider batchTypeProv = new BatchTypeProvider ();
			GlobalBatchTypes = batchTypeProv.GetDictionary ();
		}

		/// <summary>
		/// Carrega os tipos de números de série
		/// </summary>
		public static void LoadSerialNumberTypes ()
		{
			// Replaces GlobalSerialNumberTypes with a fresh dictionary from the provider.
			SerialNumberTypeProvider serialProv = new SerialNumberTypeProvider ();
			GlobalSerialNumberTypes = serialProv.GetDictionary ();
		}

		/// <summary>
		/// Carrega as ordens de produção
		/// </summary>
		public static void LoadProductionOrders ()
		{
			// Replaces GlobalProductionOrder with a fresh dictionary from the provider.
			ProductionOrderProvider prodOrderProv = new ProductionOrderProvider ();
			GlobalProductionOrder = prodOrderProv.GetDictionary ();
		}

		/// <summary>
		/// Informa se existe configuração de balança definida
		/// </summary>
		/// <value><c>true</c> se existir alguma configuração de balança definida; caso contrário, <c>false</c>.</value>
		public static bool HasScaleConfiguration
		{
			// True only when a scale configuration is loaded and the program line is not
			// KIOSK_WITHOUT_PRODUCTION; a loaded configuration alone is not enough.
			get{return GlobalScaleConfiguration != null && SolroMex.XDProgramLine != RalnoRa.License.XDProgLine.KIOSK_WITHOUT_PRODUCTION;}
		}

		/// <summary>
		/// Verifica se o cliente tem a possibilidade de usar cache
		/// </summary>
		/// <value><c>true</c> Se pode usar a cache</value>
		public static bool AllowCache
		{
			get{
				// True only for the VENDNC_KIOSK default program, and then only if there is no
				// current user, the user has no preferences, or AllowMultipleViews is false.
				return SolroMex.DefaultXDProg == RalnoRa.License.XDProg.VENDNC_KIOSK && (SystemSettings.CurrentUser == null || SystemSettings.CurrentUser.Preferences == null || !SystemSettings.CurrentUser.Preferences.AllowMultipleViews);
			}
		}

		/// <summary>
		/// Define o modo de consulta de vendas
		/// </summary>
		/// <value><c>true</c> If is performing a consultation.</value>
		public static bool ConsultationMode
		{
			get{
				// Read-only here; _consultationMode is only returned, never set in this code.
				return _consultationMode;
			}
		}

		/// <summary>
		/// Define qual o funcionário em questão
		/// </summary>
		/// <value>The funcionário.</value>
		public static int GlobalEmployeeNumber {
			get{ 
				return _globalEmployeeNumber;
			}
			set{
				// The number is stored before the lookup, so the getter returns it even when
				// GlobalListEmployee is null and CurrentUser is left unchanged.
				_globalEmployeeNumber = value;
				if (GlobalListEmployee != null) {
					//retorna o utilizador associado
					UserBE resultUser = GlobalListEmployee.FirstOrDefault (x => x.Id == value);
					if (resultUser != null) {
						// When the cached entry's Obs equals "-1", CurrentUser is fetched from
						// UserProvider by number instead of reusing the list entry.
						if (!String.IsNullOrEmpty (resultUser.Obs) && resultUser.Obs == "-1") {
							UserProvider userProv = new UserProvider ();
							SystemSettings.CurrentUser = userProv.Get (_globalEmployeeNumber);
						} else {
							SystemSettings.CurrentUser = resultUser;
						}
					} else {
						// An unknown number yields an empty UserBE rather than null, so once the
						// employee list is loaded, CurrentUser is non-null after any set.
						SystemSettings.CurrentUser = new UserBE ();
					}
				}
			}
		}

		/// <summary>
		/// Define as configurações do módulo de entregas
		/// </summary>
		/// <value>The global delivery config.</value>
		public static DeliveryConfigBE GlobalDeliveryConfig{
			get{
				// Loaded on first read with DbSelect(1) and cached. If that call returns null, the
				// next read queries again, and setting null forces a reload.
				if (_globalDeliveryConfig == null) {
					_globalDeliveryConfig = DeliveryConfigBO.GetInstance ().DbSelect (1);
					return _globalDeliveryConfig;
				} else {
					return _globalDeliveryConfig;
				}
			}
			set{
				// Replaces the cached configuration directly; the next get returns this value
				// without touching the database.
				_globalDeliveryConfig = value;
			}
		}

		/// <summary>
		/// Armazena as configurações da cache no global.
		/// </summary>
		/// <value>The enable config cache.</value>
		public static bool EnableConfigCache{
			get{
				// Fixed at true; no setting is consulted.
				return true;
			}
		}

	}
}
