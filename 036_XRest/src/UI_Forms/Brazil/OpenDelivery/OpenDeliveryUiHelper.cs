using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Gdk;

using Gtk;

using static XRest.SkinUtilsUI.Background;
using static XRest.SkinUtilsUI.Font;

using static XRest.XDctrGridViewColumn;

using RalnoRa.Business;
using RalnoRa.Business.Brazil.OpenDelivery;
using RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryOrder;
using RalnoRa.Framework;
using RalnoRa.Utils;


using static RalnoRa.Utils.EnumExtensions;

namespace XRest.UI_Forms.Brazil.OpenDelivery
{
	/// <summary>
	/// Helpers UI partilhados entre as plataformas de Delivery.
	/// </summary>
	public static class OpenDeliveryUiHelper
	{
		public const int DefaultCardSize = 120;
		public const int DefaultGridWidth = 330;

		/// <summary>
		/// Cria um label com tamanho/fonte/alinhamento padrão das cards e janelas de pedidos.
		/// </summary>
		public static Label CreateNewLabel
		(
			int width,
			bool bold,
			FontSize fontSize,
			string text = "",
			float xAlign = 0.5f,
			bool wrap = false)
		{
			// The width is scaled here, so callers pass unscaled sizes.
			Label label = new Label(text)
			{
				WidthRequest = width.scale(),
				Xalign = xAlign,
				Wrap = wrap
			};
			label.SetLabelFont(bold, fontSize);
			return label;
		}

		/// <summary>
		/// Aplica a cor de fundo do pedido conforme estado atual.
		/// </summary>
		public static void ApplyOrderBackground(Fixed baseFixed, OpenDeliveryOrderEvents lastEvent)
		{
			// Unknown and Created keep the default background. Cancelled is bright red and
			// Confirmed dark red. Every other event falls through to blue.
			switch (lastEvent)
			{
				case OpenDeliveryOrderEvents.Unknown:
				case OpenDeliveryOrderEvents.Created:
					baseFixed.SetFixedBackgroundColor(DefaultCardSize.scale(), DefaultCardSize.scaleHeight(), false);
					break;

				case OpenDeliveryOrderEvents.Cancelled:
					baseFixed.SetFixedBackgroundColor(DefaultCardSize.scale(), DefaultCardSize.scaleHeight(), new Gdk.Color(255, 0, 0));
					break;

				case OpenDeliveryOrderEvents.Confirmed:
					baseFixed.SetFixedBackgroundColor(DefaultCardSize.scale(), DefaultCardSize.scaleHeight(), new Gdk.Color(150, 0, 0));
					break;

				default:
					baseFixed.SetFixedBackgroundColor(DefaultCardSize.scale(), DefaultCardSize.scaleHeight(), new Gdk.Color(0, 0, 255));
					break;
			}
		}

		/// <summary>
		/// Constrói um cartão/card visual com dados resumidos do pedido.
		/// </summary>
		public static Gtk.Widget BuildOrderCard(OpenDeliveryOrder order)
		{
			// The card is named after the order Id, so a card can be traced back to its order.
			EventBox cardEventBox = new EventBox
			{
				Name = order.Id
			};
			cardEventBox.SetSizeRequest(DefaultCardSize.scale(), DefaultCardSize.scaleHeight());
			cardEventBox.BorderWidth = 0;

			VBox mainVBox = new VBox
			{
			};
			mainVBox.SetSizeRequest(DefaultCardSize.scale(), DefaultCardSize.scaleHeight());

			Label deliveryTypeLabel = OpenDeliveryUiHelper.CreateNewLabel(DefaultCardSize, true, FontSize.H3, order.DeliveryType, 0.5f);
			// DisplayOrderId is shown when present; otherwise the raw Id is used.
			Label displayOrderIdLabel = OpenDeliveryUiHelper.CreateNewLabel(DefaultCardSize, true, FontSize.H3, (order.DisplayOrderId ?? order.Id), 0.5f);
			Label orderDateLabel = OpenDeliveryUiHelper.CreateNewLabel(DefaultCardSize, true, FontSize.Paragraph3, order.CreatedAt.ToLocalTime().ToString("HH:mm:ss"), 0.5f);
			Label orderAmountTypeLabel = OpenDeliveryUiHelper.CreateNewLabel(DefaultCardSize, true, FontSize.Paragraph1, order.Type.ToString(), 0.5f);
			Label customerNameLabel = OpenDeliveryUiHelper.CreateNewLabel(DefaultCardSize, true, FontSize.Paragraph3, order.Customer?.Name ?? "Cliente", 0.5f);

			mainVBox.PackStart(deliveryTypeLabel, true, true, 6);
			mainVBox.PackStart(displayOrderIdLabel, true, true, 4);
			mainVBox.PackStart(orderDateLabel, true, true, 4);
			mainVBox.PackStart(orderAmountTypeLabel, true, true, 4);
			// PackEnd keeps the customer name at the bottom of the card.
			mainVBox.PackEnd(customerNameLabel, true, true, 4);

			Fixed baseFixed = new Fixed();
			// The background is painted on the Fixed at card size, and the labels are placed over
			// it at (0,0).
			OpenDeliveryUiHelper.ApplyOrderBackground(baseFixed, order.LastEvent);
			baseFixed.Put(mainVBox, 0, 0);

			cardEventBox.Add(baseFixed);
			return cardEventBox;
		}

		/// <summary>
		/// Adiciona uma linha label/valor ao container, com formatação padrão.
		/// </summary>
		public static void AddRow
		(
			VBox container,
			string labelText,
			string valueText,
			bool bold = false,
			FontSize fontSize = FontSize.Paragraph1,
			float xAlign = 0f,
			bool wrap = false)
		{
			// Every caption has the same fixed width and small font, so values line up across
			// rows.
			Label label = CreateNewLabel(80, false, FontSize.Paragraph3, labelText, 0f, wrap);
			Label valueLabel = CreateNewLabel(200, bold, fontSize, valueText, xAlign, wrap);

			HBox rowHBox = new HBox();
			rowHBox.PackStart(label, false, false, 2);
			rowHBox.PackStart(valueLabel, false, true, 2);
			container.PackStart(rowHBox, false, false, 2);
		}

		/// <summary>
		/// Adiciona uma linha label/valor somente quando o valor não for vazio. Centraliza o padrão
		/// defensivo usado em vários campos opcionais (contribuinte, email, etc.).
		/// </summary>
		public static void AddRowIfNotEmpty(VBox container, string labelText, string valueText, bool wrap = false)
		{
			// Null and empty values add no row; whitespace-only values still add one.
			if (!string.IsNullOrEmpty(valueText))
			{
				AddRow(container, labelText, valueText, wrap: wrap);
			}
		}

		/// <summary>
		/// Adiciona uma linha estilo "sumário" (subtotal / taxa de entrega / desconto / total).
		/// </summary>
		public static void AddSummaryRow
		(
			VBox container,
			string labelText,
			string valueText,
			bool bold = true,
			FontSize fontSize = FontSize.Paragraph1)
		{
			Label label = CreateNewLabel(DefaultCardSize, bold, fontSize, labelText, 0f);
			// Width 0 with right alignment and expand lets the value fill the rest of the row
			// flush right.
			Label valueLabel = CreateNewLabel(0, bold, fontSize, valueText, 1f);

			HBox rowHBox = new HBox();
			rowHBox.PackStart(label, false, false, 2);
			rowHBox.PackStart(valueLabel, true, true, 2);
			container.PackStart(rowHBox, false, false, 2);
		}

		/// <summary>
		/// Adiciona as linhas de informação do cliente/pedido no painel lateral
		/// (pedido, status, data, cliente, contribuinte, email, contacto, morada, pagamento, entrega).
		/// </summary>
		public static void AddCustomerInfoRows
		(
			VBox frameVBox,
			OpenDeliveryOrder order)
		{
			AddRow(frameVBox, "Pedido: ", (order.DisplayOrderId ?? order.Id));
			AddRow(frameVBox, "Status: ", order.LastEvent.GetEnumDisplayName(), true);
			AddRow(frameVBox, "Data do pedido: ", order.CreatedAt.ToLocalTime().ToString("yyyy-MM-dd HH:mm"), wrap: true);
			AddRow(frameVBox, "Nome: ", order.Customer?.Name ?? "Cliente");

			AddRowIfNotEmpty(frameVBox, "Contribuinte: ", order.Customer?.DocumentNumber);
			AddRowIfNotEmpty(frameVBox, "Email: ", order.Customer?.Email);
			AddRowIfNotEmpty(frameVBox, "Contacto: ", order.Customer?.Phone?.Number);
			AddRowIfNotEmpty(frameVBox, "Morada: ", order.Delivery?.DeliveryAddress?.FormattedAddress, wrap: true);

			// The payment row is added only when at least one method exists. Methods are joined
			// with ", ".
			if (order.Payments?.Methods?.Count > 0)
			{
				string paymethod = string.Join(", ", order.Payments.Methods.ConvertAll(p => p.Method));
				AddRow(frameVBox, "Pagamento: ", paymethod);
			}

			AddRow(frameVBox, "Entrega pela: ", order.Delivery.DeliveredBy);
		}

		/// <summary>
		/// Constrói o DataTable e as colunas padrão do grid de itens do pedido.
		/// </summary>
		public static (DataTable dataTable, List<XDctrGridViewColumn.Settings> columns) CreateItemsTableAndColumns()
		{
			DataTable dataTable = new DataTable
			{
				Columns =
				{
					new DataColumn("Id", typeof(string)),
					new DataColumn("ParentId", typeof(string))
				}
			};
			dataTable.Columns.Add(new DataColumn("ExternalCode", typeof(string)) { Caption = "Artigo" });
			dataTable.Columns.Add(new DataColumn("Name", typeof(string)) { Caption = "Descrição" });
			dataTable.Columns.Add(new DataColumn("Quantity", typeof(decimal)) { Caption = "Qnt" });
			dataTable.Columns.Add(new DataColumn("TotalPrice", typeof(decimal)) { Caption = "Total" });

			List<XDctrGridViewColumn.Settings> columns = new List<XDctrGridViewColumn.Settings>
			{
				new XDctrGridViewColumn.Settings("ExternalCode", null, null, true, false) { Caption = "Artigo" },
				new XDctrGridViewColumn.Settings("Name", null, null, true, false) { Caption = "Descrição" },
				new XDctrGridViewColumn.Settings("Quantity", null, null, true, false) { Caption = "Qnt", Format = "#,###,###,###,###,###,##0.00" },
				new XDctrGridViewColumn.Settings("TotalPrice", null, null, true, false) { Caption = "Total", Format = "#,###,###,###,###,###,##0.00" }
			};

			return (dataTable, columns);
		}

		/// <summary>
		/// Cria e configura o grid de itens do pedido com o width/height padrão partilhado.
		/// </summary>
		public static XDctrGridViewReport CreateItemsGrid(List<XDctrGridViewColumn.Settings> columns, int height, EventHandler onRowDoubleClicked)
		{
			XDctrGridViewReport grid = new XDctrGridViewReport(null);
			// The ("Id", "ParentId") pair makes the grid show rows as a tree built from the ids
			// that FillDataTable generates.
			grid.SetSource(null, null, columns, new Tuple<string, string>("Id", "ParentId"));
			grid.WidthRequest = DefaultGridWidth.scale();
			grid.HeightRequest = height.scaleHeight();
			// The grid is shown again whenever its visible data changes.
			grid.VisibleDataChanged += (a, b) => grid.ShowAll();
			grid.RowDoubleClicked += onRowDoubleClicked;
			return grid;
		}

		/// <summary>
		/// Calcula os totais de desconto do pedido separando loja e integrador.
		/// </summary>
		public static (decimal storeDiscountTotal, decimal integratorDiscountTotal) GetDiscountTotals(OpenDeliveryOrder order)
		{
			// An order with no discounts gives zero for both totals.
			if (order?.Discounts == null || order.Discounts.Count == 0)
			{
				return (0m, 0m);
			}

			// Only STORE and INTEGRATOR sponsorship values are counted; any other sponsor name is
			// left out of both totals. A value with no amount counts as 0.
			decimal storeDiscountTotal = order.Discounts
				.SelectMany(d => d.SponsorshipValues)
				.Where(v => v.Name == OpenDeliveryDiscountType.STORE)
				.Sum(v => v.Amount?.Value ?? 0m);

			decimal integratorDiscountTotal = order.Discounts
				.SelectMany(d => d.SponsorshipValues)
				.Where(v => v.Name == OpenDeliveryDiscountType.INTEGRATOR)
				.Sum(v => v.Amount?.Value ?? 0m);

			return (storeDiscountTotal, integratorDiscountTotal);
		}

		/// <summary>
		/// Constrói o sumário de totais do pedido (subtotal, taxa de entrega, desconto, total),
		/// respeitando a moeda do pedido.
		/// </summary>
		/// <param name="frameVBox">Container no qual o sumário será inserido.</param>
		/// <param name="order">Pedido aberto.</param>
		/// <param name="subtotalFunc">Função que calcula o subtotal dos itens respeitando a moeda.</param>
		public static void AddTotalsSummary
		(
			VBox frameVBox,
			OpenDeliveryOrder order,
			Func<OpenDeliveryOrder, decimal> subtotalFunc)
		{
			// Missing amounts show as "0.00".
			string deliveryFee = (order.Total?.OtherFees?.Value ?? 0M).ToString("0.00");
			string totalAmount = (order.Total?.OrderAmount?.Value ?? 0M).ToString("0.00");
			string subtotal = (subtotalFunc?.Invoke(order) ?? 0M).ToString("0.00");

			AddSummaryRow(frameVBox, "Subtotal: ", subtotal, true, FontSize.Paragraph1);
			AddSummaryRow(frameVBox, "Taxa de Entrega: ", deliveryFee, true, FontSize.Paragraph1);

			// The discount breakdown appears only when the order-level discount is positive. Its
			// figures come from the sponsorship values, so they can differ from Total.Discount.
			if (order.Total?.Discount?.Value > 0)
			{
				var (storeDiscountTotal, integratorDiscountTotal) = GetDiscountTotals(order);
				string totalDiscountStore = storeDiscountTotal.ToString("0.00");
				string totalDiscountIntegrator = integratorDiscountTotal.ToString("0.00");

				AddSummaryRow(frameVBox, "Desconto Integração: ", totalDiscountIntegrator, true, FontSize.Paragraph1);
				AddSummaryRow(frameVBox, "Desconto Loja: ", totalDiscountStore, true, FontSize.Paragraph1);
				AddSummaryRow(frameVBox, "Desconto Total: ", (storeDiscountTotal + integratorDiscountTotal).ToString("0.00"), true, FontSize.Paragraph1);
			}

			// The total is taken from the order's OrderAmount and is not recomputed from the rows
			// above.
			AddSummaryRow(frameVBox, "Total: ", totalAmount, true, FontSize.H1);
		}

		/// <summary>
		/// Percorre a árvore de itens/opções de um pedido usando o caminho de índices 1-based
		/// (formato usado no ParentId do grid) e devolve o item-alvo.
		/// </summary>
		public static OpenDeliveryOrderItem GetOrderItemFromList
		(
			List<OpenDeliveryOrderItem> list,
			string idString,
			int currentIndex = 0)
		{
			// The path uses 1-based indexes joined by ':', as written by FillDataTable. For
			// example, "2:3" means the third option of the second top-level item. Each part must
			// be within the length of its level's list.
			var parts = idString.Split(':');
			// Any part that is not a positive integer returns null. This covers a note row id such
			// as "_T_1:2", so double-clicking a note row binds nothing.
			if (!int.TryParse(parts[currentIndex], out int index) || index <= 0)
			{
				return null;
			}

			index--;

			var item = list[index];

			// If the path has more parts than the tree has levels, the walk stops and returns the
			// deepest item reached.
			if (item.Options?.Count > 0 && (currentIndex + 1) < parts.Length)
			{
				currentIndex++;

				item = GetOrderItemFromList(item.Options, idString, currentIndex);
			}

			return item;
		}

		/// <summary>
		/// Preenche o DataTable do grid de itens recursivamente, incluindo o parentId, a unidade
		/// respeitando a moeda do pedido (unitPriceSelector) e observações especiais de qualquer
		/// profundidade nas opções.
		/// </summary>
		/// <param name="list">Lista de itens do nível atual.</param>
		/// <param name="dt">DataTable do grid.</param>
		/// <param name="unitPriceSelector">Função que devolve o preço unitário do item, respeitando a moeda.</param>
		/// <param name="parentId">ID do nível pai (usado na recursão).</param>
		public static void FillDataTable
		(
			IList<OpenDeliveryOrderItem> list,
			DataTable dt,
			Func<OpenDeliveryOrderItem, decimal> unitPriceSelector,
			string parentId = null)
		{
			if (list == null || list.Count <= 0)
			{
				return;
			}

			string tempParent;

			if (string.IsNullOrEmpty(parentId))
			{
				tempParent = ""; parentId = "0";
			}
			else tempParent = parentId + ":";

			foreach (OpenDeliveryOrderItem item in list)
			{
				// Ids are the item's 1-based position appended to its parent's path. Top-level
				// rows get "1", "2", … with ParentId "0"; options of item 2 get "2:1", "2:2", …
				// with ParentId "2". GetOrderItemFromList depends on this exact format.
				var newParentId = tempParent + (list.IndexOf(item) + 1).ToString();

				var itemPrice = unitPriceSelector?.Invoke(item) ?? 0m;
				// The row total is quantity times unit price. For example, 2 × 12.50 gives 25.00.
				// Without a selector the price is 0.
				var itemTotal = item.Quantity * itemPrice;

				// Values must follow the column order from CreateItemsTableAndColumns: Id,
				// ParentId, ExternalCode, Name, Quantity, TotalPrice.
				dt.Rows.Add(newParentId, parentId, item.ExternalCode, item.Name, item.Quantity, itemTotal);

				if (!string.IsNullOrWhiteSpace(item.SpecialInstructions))
				{
					// The leading underscore keeps note ids from parsing as item paths. The
					// terminal prefix keeps them apart from real item ids. The note becomes a
					// child of its item with zero quantity and total.
					var tempExternalCode = $"_{IniFile.Terminal}_{newParentId}";
					dt.Rows.Add(tempExternalCode, newParentId, "", OpenDeliveryHelper.CleanObservation(item.SpecialInstructions), 0, 0);
				}

				// Recursion continues into options at any depth, with this item's id as their
				// parent.
				FillDataTable(item.Options, dt, unitPriceSelector, newParentId);
			}
		}

		/// <summary>
		/// Fluxo comum de duplo-clique no grid de itens para "ligar externalId":
		/// identifica o item do pedido pelo indexPath, abre o ItemSearchUI, confirma com o
		/// utilizador e atribui o ExternalCode ao item. Depois notifica a alteração do pedido.
		/// </summary>
		/// <param name="grid">Grid de itens do pedido (seleção actual).</param>
		/// <param name="currentOrder">Pedido atualmente aberto.</param>
		/// <param name="platformNameForMessage">Nome da plataforma para colocar na confirmação (ex.: "iFood", "Rappi", "ZéDelivery").</param>
		public static void HandleRowDoubleClickBindExternalId
		(
			XDctrGridViewReport grid,
			OpenDeliveryOrder currentOrder,
			string platformNameForMessage)
		{
			if (grid?.SelectedItem == null || currentOrder?.Items == null || currentOrder.Items.Count == 0)
			{
				return;
			}

			// Column 0 is the Id column, which holds the item's index path.
			var idString = grid.SelectedItem.ItemArray[0]?.ToString();
			if (string.IsNullOrEmpty(idString))
			{
				return;
			}

			var item = GetOrderItemFromList(currentOrder.Items, idString);
			if (item == null)
			{
				return;
			}

			// The link is written only after a product is picked and the user confirms. Cancelling
			// either step leaves the order unchanged.
			ItemSearchUI itemSearch = new ItemSearchUI(WidgetUtil.GetActiveWindow());
			var search = itemSearch.SelectItem(out var itemDesc);
			if (string.IsNullOrEmpty(search))
			{
				return;
			}

			var r = MessageDispatcher.Show($"O item \"{item.Name}\" será temporariamente vinculado ao item \"{itemDesc}\" existente no sistema. Para corrigir permanentemente acesse a plataforma {platformNameForMessage} e atribua o ID externo.\n\nDeseja prosseguir com a operação?", "Ajuste", MessageButton.YesNo);
			if (r == MessageResult.No)
			{
				return;
			}

			// The platform code is replaced only on this in-memory item.
			item.ExternalCode = search;

			// The change is announced only after ExternalCode has been set, so listeners see the
			// updated item.
			DeliveryExtenderManager.OnOrderChanged();
		}
	}
}
