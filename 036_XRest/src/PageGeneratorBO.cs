/*
 * Builds the button pages of the item selection screen. Each page is a GTK Table in
 * MainWindow.GlobalPages, a ButtonMatrixBE in MainWindow.listMatrixBE and a number in the sorted
 * ItemsSelectionWT.ListOfPages. CreateFirstPage and CreateFamiPage clear pages 0 to 998
 * (CreateFirstPage may keep page 1) and fill page 1 with top-level group buttons framed by fixed
 * function buttons. CreateFirstPage also opens subgroup pages from number 2 and item pages from
 * 10, and gives each group button the number of its target page. AddItem sizes, styles and
 * attaches every button and marks its cells in the matrix, which CreateItemPages reads to skip
 * taken cells.
 */
using Gtk;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RalnoRa;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.License;
using RalnoRa.Utils;

namespace XRest
{
    /// <summary>
    /// The grid size, the filtered group list and the item list of the current run are kept in
    /// fields. CreateParentPages, CreateGroupPages and CreateItemPages read these fields instead of
    /// taking them as arguments, so they depend on CreateFirstPage having set them first.
    /// GetInstance returns one shared object, while the public constructors each create an
    /// independent one with its own fields.
    /// </summary>
    public class PageGeneratorBO
    {
        /// <summary>
        /// Holds the groups that pass the AdditionalPLU visibility check on this terminal, ordered
        /// by Id or by Description. Each Create method sets it. CreateParentPages and
        /// GetParentDisplaySettingsRecursive search only this list, so a group filtered out here
        /// counts as absent for both of them.
        /// </summary>
        private List<ItemGroupBE> listItemGroup;
        /// <summary>
        /// Holds the items that are not discontinued and not of type EcoTax, ordered by
        /// Description. Every group's item buttons are filtered from this one list, so an item left
        /// out here appears on no generated page.
        /// </summary>
        private List<ItemBE> ALLItemsList;
        /// <summary>
        /// Result slot shared by the two display-settings lookups. A lookup writes it and the
        /// caller clones it on the very next line. Any other lookup run between those two steps
        /// would change which settings the button receives.
        /// </summary>
        private ItemGroupDisplaySettings _currentItemGroupDisplaySettings = null;
        /// <summary>
        /// Only the one-argument constructor sets this field, so the instance from GetInstance
        /// leaves it null.
        /// </summary>
        private MainWindow win;

        /// <summary>
        /// Obtém a instância única de "PageGeneratorBO", método "Singleton".
        /// </summary>
        private static PageGeneratorBO _instance;
        public static PageGeneratorBO GetInstance()
        {
            // The instance is created on the first call. Later calls return the same object, still
            // holding the field values that the previous generation run left behind.
            if (_instance == null)
            {
                _instance = new PageGeneratorBO();
            }
            return _instance;
        }

        /// <summary>
        /// Sets the number of grid columns and rows on every generated page. Both start at 6 and
        /// are overwritten by the nColumn and nRows arguments of CreateFirstPage or CreateFamiPage.
        /// </summary>
        private int NColumns = 6;
        private int NRows = 6;

        /// <summary>
        /// The button's place for a text or an image set in the display settings (both enums number
        /// the nine places alike, top left 1 to bottom right 9).
        /// </summary>
        private static CustomButtonCC.Position ToPosition(ButtonContentAlignment alignment)
        {
            // The value is cast through its number, so the mapping holds only while both enums
            // keep that shared numbering.
            return (CustomButtonCC.Position)(int)alignment;
        }

        public PageGeneratorBO()
        {
        }
        public PageGeneratorBO(MainWindow window)
        {
            win = window;
        }

        /// <summary>
        /// Gera as páginas
        /// </summary>
        /// <param name="preserveFirstPage">Manter a página inicial</param>
        /// <param name="orderById">Ordernar por ID</param>
        public void CreateFirstPage(bool preserveFirstPage, bool orderById, int nColumn = 6, int nRows = 6)
        {
            // ItemProvider supplies the complete item list, which GetAll reads below and which is
            // then filtered into ALLItemsList.
            ItemProvider dp = new ItemProvider();
            // Obter os artigos
            try
            {
                // The arguments are stored in the fields before anything else runs, because
                // NewPage, CreateGroupPages, CreateItemPages and the layout loops all read
                // NColumns and NRows rather than the arguments.
                NColumns = nColumn;
                NRows = nRows;

                // Counts the cells left for group buttons once the fixed buttons are placed.
                // Outside Totem the two right columns and the bottom row are reserved. For 6 x 6
                // that gives 36 - (12 + 4) = 20, a block of 4 columns by 5 rows. For 8 x 8 it
                // gives 64 - (16 + 6) = 42, a block of 6 columns by 7 rows.
                int totalButtonRows = NColumns * NRows - (2 * NColumns + (nRows - 2));
                if (SolroMex.XDProgram == XDProg.Totem)
                {
                    // Totem reserves only the last column and the bottom row. For 6 x 6 that gives
                    // 36 - (6 + 5) = 25, a block of 5 by 5 cells.
                    totalButtonRows = NColumns * NRows - (NColumns + (nRows - 1));
                }
                // The cursor is kept as GTK Table attach bounds. A one-cell button spans left to
                // right and top to bottom, with right = left + 1 and bottom = top + 1.
                uint left = 0;
                uint right = 1;
                uint top = 0;
                uint bottom = 1;

                // Holds the page a group button opens. It stays 0 when the group has neither
                // subgroups nor items, and that 0 becomes the button parameter.
                int pagCount = 0;

                if (orderById)
                {
                    // With orderById, the top-level groups are placed on page 1 in Id order;
                    // otherwise they are placed by Description. Subgroups are always sorted by
                    // Description in CreateParentPages.
                    listItemGroup = GlobalVars.GlobalListItemGroups.Where(g => g.IsVisibleOnCurrentTerminal(ItemGroupVisibilityType.AdditionalPLU)).OrderBy(g => g.Id).ToList();
                }
                else
                {
                    listItemGroup = GlobalVars.GlobalListItemGroups.Where(g => g.IsVisibleOnCurrentTerminal(ItemGroupVisibilityType.AdditionalPLU)).OrderBy(g => g.Description).ToList();
                }

                //Obtém a lista de artigos que serão distribuídos pelas páginas. Visível e não descontinuado.
                ALLItemsList = dp.GetAll().Where(v => !v.Discontinued && v.ItemType != (int)ItemType.EcoTax).OrderBy(w => w.Description).ToList();
                //Apenas do tipo pai
                List<ItemGroupBE> itemGroupList = listItemGroup.Where(n => n.IdParent == 0).ToList();

                // Apagar as páginas de generator
                for (int i = 0; i < 999; i++)
                {
                    // Checks each page number from 0 to 998. Each existing page is removed from
                    // all three registries together, so the table, its matrix and its number stay
                    // in step. Page numbers of 999 and above are not touched.
                    if (MainWindow.GlobalPages.ContainsKey(i))
                    {
                        // Gets the matrix whose page number is i, so it can be removed from
                        // listMatrixBE along with the table.
                        ButtonMatrixBE mat = PageBO.GetInstance().FindMatrix(MainWindow.listMatrixBE, i);
                        // With preserveFirstPage, page 1 keeps its table, matrix and buttons. Only
                        // the subgroup and item pages are then rebuilt, and nothing new is added
                        // to page 1.
                        if (!(mat.PageNumber == 1 && preserveFirstPage))
                        {
                            MainWindow.listMatrixBE.Remove(mat);
                            MainWindow.GlobalPages.Remove(i);
                            ItemsSelectionWT.ListOfPages.Remove(i);
                        }
                    }
                }

                // Page 1 is recreated empty here so that AddItem has a table and a matrix to fill
                // with the group and function buttons.
                if (!preserveFirstPage)
                {
                    NewPage(1, NRows, NColumns);
                }


                // Criar os botões baseado na matriz 
                for (int i = 0; i < totalButtonRows; i++)
                {
                    List<ItemBE> buttonList = new List<ItemBE>();
                    // The first itemGroupList.Count cells take the top-level groups in list order.
                    // Any further cells up to totalButtonRows get blank item buttons. Groups
                    // beyond totalButtonRows get no button on page 1.
                    if (i < itemGroupList.Count)
                    {
                        // A group whose Id is Int32.MaxValue collects every item marked
                        // IsFavorite, whatever group that item belongs to. Any other group is
                        // filtered below: an item is listed when it belongs to the group and
                        // either has VisibleOnAutoPLU 1, or the group is visible for AdditionalPLU
                        // and VisibleOnAutoPLU is not 2.
                        if (itemGroupList[i].Id == Int32.MaxValue) // Artigos Favoritos
                        {
                            buttonList = ALLItemsList.Where(x => x.IsFavorite).ToList();
                        }
                        else
                        {
                            //Ao gerar as páginas automáticas, tem visibilidade do artigo na página de seleção “Auto-PLU”. 
                            //Ao gerar as páginas automáticas no V/12 tem visibilidade do artigo na página de seleção “Auto-PLU” ou “Família”. 
                            buttonList = ALLItemsList.Where(it => it.GroupId == itemGroupList[i].Id && (it.VisibleOnAutoPLU == 1 || (itemGroupList[i].IsVisibleOnCurrentTerminal(ItemGroupVisibilityType.AdditionalPLU) && it.VisibleOnAutoPLU != 2))).OrderBy(it => it.Description).Distinct().ToList();
                        }
                        // Subgroup pages are built before the item pages. CreateItemPages
                        // therefore receives the first subgroup page and fills its free cells
                        // before it opens pages of its own. When the group has no subgroups,
                        // pagCount is 0 and the items go to fresh pages numbered from 10 up.
                        pagCount = 0;
                        // Criar os botões Grupos e outros do mesmo nivel e seus filhos
                        pagCount = CreateParentPages(itemGroupList[i].Id);
                        if (buttonList != null && buttonList.Count > 0)
                        {
                            // The result becomes the button target: the page where this group's
                            // content starts. It moves past a subgroup page that had no free cell
                            // left for items.
                            pagCount = CreateItemPages(buttonList, pagCount, itemGroupList[i].Id);
                        }
                        // Group buttons are added only when page 1 was rebuilt. With
                        // preserveFirstPage the subgroup and item pages are still regenerated.
                        if (!preserveFirstPage)
                        {
                            // Settings configured for this group are used unchanged. Otherwise the
                            // nearest ancestor with settings is found, and AddItem then replaces
                            // that ancestor's text with this group's description, because the
                            // ItemGroupId no longer matches. A null description falls back to
                            // translated text 12359.
                            if (GlobalVars.GlobalItemGroupDisplaySettings.ContainsKey(itemGroupList[i].Id))
                            {
                                //Cria o botão do grupo definido, com os displaySettings específicos
                                AddItem(GlobalVars.GlobalItemGroupDisplaySettings[itemGroupList[i].Id].Clone(), 1, Localization.TranslateFunction("PAG_N"), itemGroupList[i].Description != null ? itemGroupList[i].Description : Localization.Language.Translate(12359), pagCount.ToString(), left, right, top, bottom, "", itemGroupList[i]);

                            }
                            else
                            {
                                // Writes _currentItemGroupDisplaySettings, which the next line
                                // clones at once.
                                GetParentDisplaySettingsRecursive(itemGroupList[i]);
                                AddItem(_currentItemGroupDisplaySettings.Clone(), 1, Localization.TranslateFunction("PAG_N"), itemGroupList[i].Description != null ? itemGroupList[i].Description : Localization.Language.Translate(12359), pagCount.ToString(), left, right, top, bottom, "", itemGroupList[i]);
                            }
                        }
                    }
                    else //Celulas sem familias associadas
                    {
                        if (!preserveFirstPage)
                        {
                            // Cells after the last group get a blank ITEM_N button with default
                            // settings. This leaves no holes in the grid, and the matrix marks
                            // those cells as taken.
                            AddItem(null, 1, Localization.TranslateFunction("ITEM_N"), "", "", left, right, top, bottom, "");
                        }
                    }
                    // The group block is NColumns - 2 columns wide outside Totem and NColumns - 1
                    // columns wide on Totem. When right reaches that edge, the cursor returns to
                    // column 0 of the next row. For 6 columns outside Totem, left runs from 0 to 3
                    // and then wraps.
                    int index = SolroMex.XDProgram == XDProg.Totem ? 1 : 2;
                    if (right == NColumns - index)
                    {
                        left = 0;
                        right = 1;
                        top++;
                        bottom++;
                    }
                    else
                    {
                        left++;
                        right++;
                    }
                }


                // The fixed function buttons go only on a rebuilt page 1. The parameter strings
                // given to the PAG_N and CAIXA buttons are stored on the button unchanged.
                if (!preserveFirstPage)
                {
                    // TOTEM
                    if (SolroMex.XDProgram == XDProg.Totem)
                    {
                        // Totem layout: the last column holds five function buttons in rows 0 to 4
                        // and the payment button in the bottom row. The bottom row holds five more
                        // buttons in columns 0 to 4. A 6 x 6 grid is filled exactly.
                        AddItem(null, 1, Localization.TranslateFunction("GRAVATMP"), Localization.Language.Translate(12365).ToUpper(), "", (uint)(NColumns - 1), (uint)NColumns, 0, 1, "TALAO_ESPERA");
                        AddItem(null, 1, Localization.TranslateFunction("REPOEMTMP"), Localization.Language.Translate(12366).ToUpper(), "", (uint)(NColumns - 1), (uint)NColumns, 1, 2, "TALAO_REPOSICAO");
                        AddItem(null, 1, Localization.TranslateFunction("CLIE"), Localization.Language.Translate(100).ToUpper(), "", (uint)(NColumns - 1), (uint)NColumns, 2, 3, "CLIENTE");
                        AddItem(null, 1, Localization.TranslateFunction("APAGAT"), Localization.Language.Translate(10751).ToUpper(), "", (uint)(NColumns - 1), (uint)NColumns, 3, 4, "ANULAR");
                        AddItem(null, 1, Localization.TranslateFunction("BALANCA"), Localization.Language.Translate(12367).ToUpper(), "", (uint)(NColumns - 1), (uint)NColumns, 4, 5, "BALANCA");
                        AddItem(null, 1, Localization.TranslateFunction("PAG_N"), Localization.Language.Translate(12362).ToUpper(), "1002", (uint)(NColumns - 1), (uint)NColumns, (uint)(NRows - 1), (uint)NRows, "PAGAMENTO");
                        AddItem(null, 1, Localization.TranslateFunction("QNT"), Localization.Language.Translate(10302).ToUpper(), "", 0, 1, (uint)(NRows - 1), (uint)NRows, "QUANTIDADE");
                        AddItem(null, 1, Localization.TranslateFunction("PAG_N"), Localization.Language.Translate(10325).ToUpper(), "1001", 1, 2, (uint)(NRows - 1), (uint)NRows, "EMPREGADO");
                        AddItem(null, 1, Localization.TranslateFunction("CAIXA"), Localization.Language.Translate(12368).ToUpper(), "2", 2, 3, (uint)(NRows - 1), (uint)NRows, "CAIXA_ENTRADA");
                        AddItem(null, 1, Localization.TranslateFunction("CAIXA"), Localization.Language.Translate(12369).ToUpper(), "3", 3, 4, (uint)(NRows - 1), (uint)NRows, "CAIXA_SAIDA");
                        AddItem(null, 1, Localization.TranslateFunction("CODBAR"), Localization.Language.Translate(12370).ToUpper(), "", 4, 5, (uint)(NRows - 1), (uint)NRows, "COD_BARRAS");

                        // Fill the empty spaces in the panel.
                        for (int i = 5; i < (NRows - 1); i++)
                        {
                            // Grids taller than 6 rows get blank buttons in rows 5 to NRows - 2 of
                            // the last column. For 8 rows that means rows 5 and 6; with 6 rows the
                            // loop does nothing.
                            AddItem(null, 1, "", "", "", (uint)(NColumns - 1), (uint)NColumns, (uint)i, (uint)(i + 1), "ITEM_N"); // Right side
                        }

                        for (int i = 5; i < (NColumns - 1); i++)
                        {
                            // In the same way, bottom-row columns 5 to NColumns - 2 get blank
                            // buttons. For 6 columns there are none.
                            AddItem(null, 1, "", "", "", (uint)i, (uint)(i + 1), (uint)(NRows - 1), (uint)NRows, "ITEM_N"); // Bottom
                        }

                    }
                    else
                    {
                        // RESTAURANT
                        AddItem(null, 1, Localization.TranslateFunction("PAG_N"), Localization.Language.Translate(10325).ToUpper(), "1001", (uint)(NColumns - 2), (uint)(NColumns - 1), 0, 1, "EMPREGADO"); // Empregado
                        // Restaurant layout: columns NColumns - 2 and NColumns - 1 hold pairs of
                        // buttons in rows 0 to 2. The order button spans both columns in row 3,
                        // and the payment button spans both columns over the last two rows. On a 6
                        // x 6 grid this fills columns 4 and 5 completely.
                        AddItem(null, 1, Localization.TranslateFunction("MESA_PNL"), Localization.Language.Translate(4073).ToUpper(), "", (uint)(NColumns - 1), (uint)NColumns, 0, 1, "MESA"); // Mesa
                        AddItem(null, 1, Localization.TranslateFunction("CODBAR"), Localization.Language.Translate(12370).ToUpper(), "", (uint)(NColumns - 2), (uint)(NColumns - 1), 1, 2, "CODIGO_BARRAS"); // Código de barras
                        AddItem(null, 1, Localization.TranslateFunction("CLIE"), Localization.Language.Translate(100).ToUpper(), "", (uint)(NColumns - 1), (uint)NColumns, 1, 2, "CLIENTE"); // Cliente
                        AddItem(null, 1, Localization.TranslateFunction("APAGAT"), Localization.Language.Translate(10751).ToUpper(), "", (uint)(NColumns - 2), (uint)(NColumns - 1), 2, 3, "ANULAR"); // Apagar      
                        AddItem(null, 1, Localization.TranslateFunction("SCONTA"), Localization.Language.Translate(12360).ToUpper(), "", (uint)(NColumns - 1), (uint)NColumns, 2, 3, "CONSULTA"); // Conta
                        // Its right bound is NColumns, so it spans two columns. AddItem doubles
                        // its width and marks both matrix cells.
                        AddItem(null, 1, Localization.TranslateFunction("ENVIA"), Localization.Language.Translate(12361).ToUpper(), "", (uint)(NColumns - 2), (uint)NColumns, 3, 4, "REGISTRAR_PEDIDO"); // Criar

                        // Pagamento
                        AddItem(null, 1, Localization.TranslateFunction("PAG_N"), Localization.Language.Translate(12362).ToUpper(), "1002", (uint)(NColumns - 2), (uint)NColumns, (uint)(NRows - 2), (uint)NRows, "PAGAMENTO");

                        // Take Away
                        if (SolroMex.ClientCountryCode != 351)
                        {
                            // For any country code other than 351, the bottom-left button uses the
                            // DELIVERY_NOVO function and id. For 351 it uses DELIVERY with the
                            // TAKE_AWAY id. AddItem gives both the same icon.
                            AddItem(null, 1, Localization.TranslateFunction("DELIVERY_NOVO"), Localization.Language.Translate(12363).ToUpper(), "", 0, 1, (uint)(NRows - 1), (uint)NRows, "DELIVERY_NOVO");
                        }
                        else
                        {
                            AddItem(null, 1, Localization.TranslateFunction("DELIVERY"), Localization.Language.Translate(12363).ToUpper(), "", 0, 1, (uint)(NRows - 1), (uint)NRows, "TAKE_AWAY");
                        }
                        // Transferência
                        AddItem(null, 1, Localization.TranslateFunction("TRANMESA"), Localization.Language.Translate(12364).ToUpper(), "", 1, 2, (uint)(NRows - 1), (uint)NRows, "TRANSFERENCIA");
                        // Alterar preço unitário
                        AddItem(null, 1, Localization.TranslateFunction("PUNIT"), Localization.Language.Translate(10672).ToUpper(), "", 2, 3, (uint)(NRows - 1), (uint)NRows, "ALTERA_PRECO");
                        // Alterar quantidade do artigo
                        AddItem(null, 1, Localization.TranslateFunction("QNT"), Localization.Language.Translate(10302).ToUpper(), "", 3, 4, (uint)(NRows - 1), (uint)NRows, "QUANTIDADE");

                        // Fill the empty spaces in the panel.
                        for (int i = 4; i < (NRows - 2); i++)
                        {
                            // Grids taller than 6 rows get blank buttons in rows 4 to NRows - 3 of
                            // both right columns. For 8 rows that means rows 4 and 5, just above
                            // the payment block.
                            AddItem(null, 1, "", "", "", (uint)(NColumns - 2), (uint)(NColumns - 1), (uint)i, (uint)(i + 1), "ITEM_N"); // Right side
                            AddItem(null, 1, "", "", "", (uint)(NColumns - 1), (uint)NColumns, (uint)i, (uint)(i + 1), "ITEM_N"); // Right side
                        }

                        for (int i = 4; i < (NColumns - 2); i++)
                        {
                            // Bottom-row columns 4 to NColumns - 3 get blank buttons. For 8
                            // columns that means columns 4 and 5, left of the payment block. For 6
                            // columns there are none.
                            AddItem(null, 1, "", "", "", (uint)i, (uint)(i + 1), (uint)(NRows - 1), (uint)NRows, "ITEM_N"); // Bottom
                        }
                    }
                }

                // Page 1 is loaded on the GTK main loop only after every page has been created.
                Gtk.Application.Invoke(delegate
                {
                    ItemsSelectionWT.GetInstance().LoadPage(1, "");
                });
            }
            catch (Exception ex)
            {
                // The exception is logged and then replaced by a new one that carries only its
                // message. Callers therefore get neither the original exception type nor its stack
                // trace.
                Log.Write(ex);
                throw new Exception(ex.Message);
            }
            finally
            {
                // This runs whether generation succeeds or fails, so the ItemsSelectionWT dialog
                // is destroyed on the GTK main loop in both cases.
                Gtk.Application.Invoke(delegate
                {
                    ((Gtk.Object)ItemsSelectionWT.GetInstance().dialog).Destroy();

                });
            }
        }
        /// <summary>
        /// Cria os botões por página dos Grupos de artigos e os seus filhos recursivamente.
        /// </summary>
        /// <param name="idParent">ID do grupo pai. Se =0 significa grupo sem pai.</param>
        /// <returns>retorna o index da última página criada.</returns>
        private int CreateParentPages(int idParent)
        {
            // The list starts empty, so if the query throws, the finally block sees no children
            // and the method returns 0.
            var _list = new List<ItemGroupBE>();
            int result = 0;
            try
            {
                // Takes the direct children of idParent, always ordered by Description, even when
                // the top level was ordered by Id.
                _list = listItemGroup.Where(n => n.IdParent == idParent).OrderBy(n => n.Description).ToList();

            }
            catch (Exception ex)
            {
                // Only the message is logged, and the exception is not rethrown, so the caller
                // continues as if the group had no subgroups.
                Log.Write(ex.Message);
            }
            finally
            {
                // When there are children, their buttons go on pages opened by CreateGroupPages,
                // and the first of those page numbers becomes the result. Without children the
                // result stays 0, which CreateItemPages treats as a request to find a fresh page.
                if (_list.Count > 0)
                {
                    result = CreateGroupPages(_list);

                    foreach (var i in _list)
                    {
                        //Recursividade
                        CreateParentPages(i.Id);
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Cria os botões do grupo de artigos passado por parâmetro.
        /// </summary>
        /// <param name="ItemsList">Lista de grupos de artigos</param>
        /// <returns>Página onde foram criados os botões</returns>
        private int CreateGroupPages(List<ItemGroupBE> ItemsList)
        {
            try
            {
                // index counts the groups already placed, and pg marks where the next page's slice
                // starts. ItemGroupPag is the page being filled, and indexPage is the first such
                // page, which is what the method returns.
                int index = 0;
                int pageTarget = 1;
                int nRow = NRows;
                int nColumns = NColumns;
                int ItemGroupPag = 2;
                int pag = 0;
                int pg = 0;
                int indexPage = 2;
                uint left = 0;
                uint right = 1;
                uint top = 0;
                uint bottom = 1;

                // Group pages take the lowest free number from 2 upward. ListOfPages holds every
                // page number already in use, including pages that earlier recursive calls opened.
                while (ItemsSelectionWT.ListOfPages.Contains(ItemGroupPag))
                {
                    ItemGroupPag++;
                }
                indexPage = ItemGroupPag;
                while (index < ItemsList.Count)
                {
                    // The page is registered before any recursion happens. Nested CreateGroupPages
                    // and CreateItemPages calls then see this number as taken and choose other
                    // numbers.
                    NewPage(ItemGroupPag, nRow, nColumns);
                    // When all groups fit on one page (36 on a 6 x 6 grid), they are placed in a
                    // single pass.
                    if (ItemsList.Count <= nRow * nColumns)
                    {
                        for (int i = 0; i < ItemsList.Count; i++)
                        {
                            List<ItemBE> buttonList = null;
                            // Uses the same item filter as on page 1: the item belongs to the
                            // group, and either VisibleOnAutoPLU is 1, or the group is visible for
                            // AdditionalPLU and VisibleOnAutoPLU is not 2.
                            buttonList = ALLItemsList.Where(it => it.GroupId == ItemsList[i].Id && (it.VisibleOnAutoPLU == 1 || (ItemsList[i].IsVisibleOnCurrentTerminal(ItemGroupVisibilityType.AdditionalPLU) && it.VisibleOnAutoPLU != 2))).OrderBy(it => it.Description).Distinct().ToList();
                            // Each subgroup's own subtree and item pages are built before its
                            // button. The button parameter must be the page where that content
                            // starts.
                            pag = CreateParentPages(ItemsList[i].Id);
                            if (buttonList != null && buttonList.Count > 0)
                            {
                                pag = CreateItemPages((List<ItemBE>)buttonList, pag, ItemsList[i].Id);
                            }

                            // Uses the group's own settings, or else an ancestor's settings. The
                            // family argument lets AddItem decide whether the label is the
                            // configured text or the group description.
                            if (GlobalVars.GlobalItemGroupDisplaySettings.ContainsKey(ItemsList[i].Id))
                            {
                                //Cria o botão do grupo definido, com os displaySettings específicos
                                AddItem(GlobalVars.GlobalItemGroupDisplaySettings[ItemsList[i].Id].Clone(), ItemGroupPag, Localization.TranslateFunction("PAG_N"), ItemsList[i].Description != null ? ItemsList[i].Description : Localization.Language.Translate(12359), pag.ToString(), left, right, top, bottom, "", ItemsList[i]);
                            }
                            else
                            {
                                GetParentDisplaySettingsRecursive(ItemsList[i]);
                                AddItem(_currentItemGroupDisplaySettings.Clone(), ItemGroupPag, Localization.TranslateFunction("PAG_N"), ItemsList[i].Description != null ? ItemsList[i].Description : Localization.Language.Translate(12359), pag.ToString(), left, right, top, bottom, "", ItemsList[i]);
                            }

                            // Group pages reserve no cells, so the cursor wraps only after the
                            // last column. With 6 columns, the seventh group lands at left 0, top
                            // 1.
                            if (right == nColumns)
                            {
                                left = 0;
                                right = 1;
                                top++;
                                bottom++;
                            }
                            else
                            {
                                left++;
                                right++;
                            }
                        }
                        // index is set to the page size, which here is at least ItemsList.Count,
                        // and that ends the while loop.
                        index = (nRow * nColumns);
                        pageTarget = 1;
                        indexPage = ItemGroupPag;
                    }
                    else
                    {

                        // When there are more groups than cells, each pass places the next slice.
                        // For 6 x 6 with 50 groups, the first pass places groups 0 to 35 (index
                        // 36, pg 36). The second places groups 36 to 49, with index capped at 50.
                        index += (nRow * nColumns);
                        if (index > ItemsList.Count)
                        {
                            index = ItemsList.Count;
                        }
                        for (int i = pg; i < index; i++)
                        {
                            List<ItemBE> buttonList2 = null;
                            // Uses the same filter as above: VisibleOnAutoPLU 1 always shows the
                            // item, and 2 hides it.
                            buttonList2 = ALLItemsList.Where(it => it.GroupId == ItemsList[i].Id && (it.VisibleOnAutoPLU == 1 || (it.VisibleOnAutoPLU != 2 && ItemsList[i].IsVisibleOnCurrentTerminal(ItemGroupVisibilityType.AdditionalPLU)))).OrderBy(it => it.Description).Distinct().ToList();
                            // As in the single-page branch, the subgroup's content is built first
                            // so that pag is ready for the button parameter.
                            pag = CreateParentPages(ItemsList[i].Id);
                            if (buttonList2 != null && buttonList2.Count > 0)
                            {
                                pag = CreateItemPages((List<ItemBE>)buttonList2, pag, ItemsList[i].Id);
                            }

                            if (GlobalVars.GlobalItemGroupDisplaySettings.ContainsKey(ItemsList[i].Id))
                            {
                                //Cria o botão do grupo definido, com os displaySettings específicos
                                AddItem(GlobalVars.GlobalItemGroupDisplaySettings[ItemsList[i].Id].Clone(), ItemGroupPag, Localization.TranslateFunction("PAG_N"), ItemsList[i].Description != null ? ItemsList[i].Description : Localization.Language.Translate(12359), pag.ToString(), left, right, top, bottom, "", ItemsList[i]);
                            }
                            else
                            {
                                GetParentDisplaySettingsRecursive(ItemsList[i]);
                                AddItem(_currentItemGroupDisplaySettings.Clone(), ItemGroupPag, Localization.TranslateFunction("PAG_N"), ItemsList[i].Description != null ? ItemsList[i].Description : Localization.Language.Translate(12359), pag.ToString(), left, right, top, bottom, "", ItemsList[i]);
                            }

                            // Wraps after the last column, exactly as in the single-page branch.
                            if (right == nColumns)
                            {
                                left = 0;
                                right = 1;
                                top++;
                                bottom++;
                            }
                            else
                            {
                                left++;
                                right++;
                            }
                        }
                        pg += (nRow * nColumns);
                        if (pg > ItemsList.Count)
                        {
                            pg = ItemsList.Count;
                        }
                        // The cursor is reset for the next page. ItemGroupPag then skips every
                        // number taken in the meantime, including the pages the subgroups just
                        // opened.
                        left = 0;
                        right = 1;
                        top = 0;
                        bottom = 1;

                        while (ItemsSelectionWT.ListOfPages.Contains(ItemGroupPag))
                        {
                            ItemGroupPag++;
                        }
                        pageTarget++;
                    }
                }
                // Returns the first group page, which was chosen before the first pass.
                return indexPage;
            }
            catch (Exception ex)
            {
                // Logged, then rethrown as a new exception that carries only the message.
                Log.Write(ex);
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Cria os botões dos artigos de um grupo.
        /// </summary>
        /// <param name="ItemsList">Lista de artigos do grupo</param>
        /// <param name="pageTarget">Página</param>
        /// <param name="familyId">Id do grupo que os artigos pertencem</param>
        /// <returns>último indice de página criada</returns>
        public int CreateItemPages(List<ItemBE> ItemsList, int pageTarget, int familyId)
        {
            // An empty list opens no page and returns 0.
            if (ItemsList.Count == 0)
            {
                return 0;
            }
            // vp is the page being filled, and pag_count is the page returned. The value 10 is the
            // lowest number searched for item pages when no target page is given.
            int index = 1;
            int nRows = NRows;
            int nCols = NColumns;
            int vp = 10;
            int index2 = 0;
            int pag_count = 10;
            uint left = 0;
            uint right = 1;
            uint top = 0;
            uint bottom = 1;
            try
            {

                // A pageTarget of 0 means there is no subgroup page, so the lowest free number
                // from 10 upward is used. Otherwise the items start in the free cells of the
                // target page.
                if (pageTarget == 0)
                {
                    // Obter a página livre
                    while (ItemsSelectionWT.ListOfPages.Contains(vp))
                    {
                        vp++;
                    }
                }
                else
                {
                    vp = pageTarget;
                }
                pag_count = vp;
                while (index2 < ItemsList.Count)
                {
                    // A target page that already exists is reused as it is. A free number gets a
                    // new page.
                    if (!ItemsSelectionWT.ListOfPages.Contains(vp))
                    {
                        NewPage(vp, nRows, nCols);
                    }

                    // i3 counts only the items actually placed on this page. Skipped cells are not
                    // counted.
                    int i3 = 0;
                    for (int i = index2; i < ItemsList.Count; i++)
                    {
                        // Verificar se já existe um objectButton nesta posição, só adiciona caso não exista um objecto
                        if (PageBO.GetInstance().FindMatrix(MainWindow.listMatrixBE, vp).Matrix[bottom - 1, right - 1] == null)
                        {
                            // Settings come from the item itself if it has its own, else from its
                            // group's ItemDisplaySettings, else from the nearest ancestor group
                            // that has settings.
                            if (GlobalVars.GlobalItemDisplaySettings.ContainsKey(ItemsList[i].KeyId))
                            {
                                // The label is ShortName1 or Description, depending on
                                // UseShortDescription. The parameter is the item's KeyId, which
                                // AddItem also uses to look up the price.
                                AddItem(GlobalVars.GlobalItemDisplaySettings[ItemsList[i].KeyId].Clone(), vp, Localization.TranslateFunction("ITEM_N"), IniFile.TerminalConfiguration.TerminalMisc.UseShortDescription ? ItemsList[i].ShortName1 : ItemsList[i].Description, ItemsList[i].KeyId, left, right, top, bottom, "");
                            }
                            else  //Caso não tenha, há que subir na árvore dos pais para encontrar
                            {
                                if (GlobalVars.GlobalItemGroupDisplaySettings.ContainsKey(familyId))
                                {
                                    AddItem(GlobalVars.GlobalItemGroupDisplaySettings[familyId].ItemDisplaySettings.Clone(), vp, Localization.TranslateFunction("ITEM_N"), IniFile.TerminalConfiguration.TerminalMisc.UseShortDescription ? ItemsList[i].ShortName1 : ItemsList[i].Description, ItemsList[i].KeyId, left, right, top, bottom, "");
                                }
                                else
                                {
                                    // Walks up from familyId through the unfiltered group list and
                                    // leaves the result in _currentItemGroupDisplaySettings, which
                                    // the next line reads.
                                    GetItemGroupDisplaySettingsRecursive(familyId);
                                    AddItem(_currentItemGroupDisplaySettings.ItemDisplaySettings.Clone(), vp, Localization.TranslateFunction("ITEM_N"), IniFile.TerminalConfiguration.TerminalMisc.UseShortDescription ? ItemsList[i].ShortName1 : ItemsList[i].Description, ItemsList[i].KeyId, left, right, top, bottom, "");
                                }
                            }
                            // Only a placed item advances the count.
                            i3++;
                        }
                        else
                        {
                            /*Caso já exista um botão nos lugares definidos pelo gerador, 
                            * irá atualizar na próxima página limpa.
                            */
                            i--;
                        }
                        // The cursor moves one cell whether the cell was filled or skipped. A
                        // skipped cell undoes the loop step with i--, so the same item is tried
                        // again at the next cell.
                        if (right == nCols)
                        {
                            left = 0;
                            right = 1;
                            top++;
                            bottom++;
                        }
                        else
                        {
                            left++;
                            right++;
                        }
                        // Once the cursor passes the last row, the page is full and the loop
                        // stops. On a 6 x 6 page, after the cell at left 5, top 5, bottom becomes
                        // 7.
                        if (bottom > nRows)
                        {
                            break;
                        }
                    }
                    // The cursor is reset to the top-left cell for the next page.
                    left = 0;
                    right = 1;
                    top = 0;
                    bottom = 1;
                    // index2 advances by the number of items placed, so the next page starts with
                    // the first item that did not fit.
                    index2 += i3;
                    if (index2 < ItemsList.Count)
                    {
                        // The next page takes the next free number above vp, skipping any numbers
                        // other pages already use.
                        while (ItemsSelectionWT.ListOfPages.Contains(vp))
                        {
                            vp++;
                        }
                        index++;
                        // If nothing fit on the page just handled (a subgroup page with no free
                        // cell), the returned page moves to the new one, so the group button skips
                        // the full page. For example, a subgroup page 2 filled by 36 subgroups
                        // returns the first free number after it.
                        if (i3 == 0)
                        {
                            pag_count = vp;
                        }
                    }
                }
                return pag_count;
            }
            catch (Exception ex)
            {
                // Rethrown with only the message, and nothing is logged at this point.
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Cria uma nova página de artigos e grupos na lista de páginas
        /// </summary>
        /// <param name="pageNumber">número da página</param>
        /// <param name="nRows">número de linhas</param>
        /// <param name="nCols">número de colunas</param>
        private void NewPage(int pageNumber, int nRows, int nCols)
        {
            // Criar uma table(tabela) do GTK mãe, para albergar os botões
            var table = new Table((uint)nRows, (uint)nCols, true)
            {
                RowSpacing = Constant.TableSpacing,
                ColumnSpacing = Constant.TableSpacing,
                BorderWidth = Constant.TableSpacing
            };
            // Nova página (matriz de botões)
            ButtonMatrixBE bm = new ButtonMatrixBE(nRows, nCols, pageNumber);
            // Adiciona-a á lista existente
            MainWindow.listMatrixBE.Add(bm);
            // Adiciona a página (mãe GTK) à lista de páginas existentes
            MainWindow.GlobalPages.Add(pageNumber, table);
            // Adiciona o número da página, relativo a este contexto, ao array de páginas
            ItemsSelectionWT.ListOfPages.Add(pageNumber);
            // Por ordem
            ItemsSelectionWT.ListOfPages.Sort((X, Y) => X.CompareTo(Y));
        }
        /// <summary>
        /// Creates one button on page pNumber within the cell bounds left to right and top to
        /// bottom, then records it in that page's matrix. buttonId chooses a fixed icon for
        /// function buttons, and family is the group the button opens. Any exception inside the try
        /// block is logged and swallowed, so a failed button leaves its cell empty while generation
        /// continues.
        /// </summary>
        private void AddItem(DisplaySettings displaySettings, int pNumber, String function, String buttonText, String parameter, uint left, uint right, uint top, uint bottom, string buttonId, ItemGroupBE family = null)
        {
            // When no settings are given, a default ItemGroupDisplaySettings is used. All blank
            // buttons and function buttons come through this path.
            if (displaySettings == null)
            {
                displaySettings = new ItemGroupDisplaySettings();
            }

            // The type check is exact. Group settings keep their configured text only when they
            // belong to this very group. Settings inherited from an ancestor, or defaults, show
            // buttonText instead, which is the group description.
            if (family != null && displaySettings.GetType().Equals(typeof(ItemGroupDisplaySettings)))
            {
                if (((ItemGroupDisplaySettings)displaySettings).ItemGroupId != family.Id)
                {
                    displaySettings.Text = buttonText;
                }
            }
            else if (displaySettings.Text.Equals("Example", StringComparison.InvariantCultureIgnoreCase))
            {
                // Other settings keep their own text unless it equals Example, ignoring case, in
                // which case buttonText is used.
                displaySettings.Text = buttonText;
            }
            try
            {

                // Set by each function-button branch and passed to ItemTextBE together with the
                // label.
                bool isOperatorButton = false;

                /*Configurações do button*/
                ButtonMatrixBE bm = PageBO.GetInstance().FindMatrix(MainWindow.listMatrixBE, pNumber);
                int wButtonSize = 0;
                int hButtonSize = 0;

                // Width is (allocated window width - 250) / columns, or its scaled form when width
                // scaling is active. For example, 1274 px over 6 columns gives (1274 - 250) / 6 =
                // 170 with integer division.
                if (ViewUtils.scaleSizeWidth == 0)
                {
                    wButtonSize = (((Gtk.Widget)ItemsSelectionWT.GetInstance().mainWindow).Allocation.Width - 250) / bm.Columns;
                }
                else
                {
                    wButtonSize = ViewUtils.scaleBase((((Gtk.Widget)ItemsSelectionWT.GetInstance().mainWindow).Allocation.Width - ViewUtils.scale(250)) / bm.Columns);
                }

                // Height is the allocated window height divided by the number of rows, or its
                // scaled form. For example, 768 / 6 = 128.
                if (ViewUtils.scaleSizeHeight == 0)
                {
                    hButtonSize = ((Gtk.Widget)ItemsSelectionWT.GetInstance().mainWindow).Allocation.Height / bm.Rows;
                }
                else
                {
                    hButtonSize = ViewUtils.scaleBaseHeight(((Gtk.Widget)ItemsSelectionWT.GetInstance().mainWindow).Allocation.Height / bm.Rows);
                }

                ButtonBE button = new ButtonBE();
                //Id do botão é gerado a partir de uma guid
                String guidStr = Guid.NewGuid().ToString();

                /* Cores de fundo e de letra */
                Gdk.Color fontColor = new Gdk.Color();
                fontColor.Red = (ushort)displaySettings.FontColor.Red;
                fontColor.Green = (ushort)displaySettings.FontColor.Green;
                fontColor.Blue = (ushort)displaySettings.FontColor.Blue;
                fontColor.Pixel = (uint)displaySettings.FontColor.Pixel;

                Pango.FontDescription fontD = Pango.FontDescription.FromString(displaySettings.Font);

                String imageBack = Constant.PathStyleImageColor + "2.png";

                // Outside Totem, the payment button spans 2 x 2 cells and the order button spans 2
                // x 1 cells, so their sizes are doubled to match. Payment grows from 170 x 128 to
                // 340 x 256.
                if (SolroMex.XDProgram != XDProg.Totem)
                {
                    if (buttonId.Equals("PAGAMENTO"))
                    {
                        wButtonSize += wButtonSize;
                        hButtonSize += hButtonSize;
                    }
                    if (buttonId.Equals("REGISTRAR_PEDIDO"))
                    {
                        wButtonSize += wButtonSize;
                    }
                }

                // Margens
                wButtonSize -= 5;
                // 5 px are taken off each dimension as the margin, so 170 x 128 becomes 165 x 123.
                hButtonSize -= 5;

                CustomButtonCC.ItemImageBE itemImageBE = null;

                /*definições gerais do button*/
                button.PageNumber = pNumber;
                button.Width = wButtonSize;
                button.Height = hButtonSize;
                button.Left = left;
                button.Top = top;
                button.Right = right;
                button.Bottom = bottom;
                button.Id = guidStr;
                // This is the text after the adjustment above, so it is either the configured text
                // or buttonText.
                button.Text = displaySettings.Text;
                button.FontColor = fontColor;
                button.FontDescription = displaySettings.Font;
                button.Align = displaySettings.FontPosition.ToString();
                button.Image = displaySettings.ImagePath;
                button.Style = displaySettings.BackgroudImagePath;
                button.Function = function;
                button.Script = "[ Select ]";
                button.Parameter = parameter;


                // Both crop sizes are worked out from the button size and its text. They go to
                // GetItemImageOnButtonSize, which returns the image width and height through its
                // out parameters.
                int CrpSizeW = Function.GetCropSizeWidth(button.Width, button.Text);
                int CrpSizeH = Function.GetCropSizeHeight(button.Height, button.Text);

                //Obtém o tamanho da imagem
                int WSizeImage = 0;
                int HSizeImage = 0;
                ButtonBO.GetInstance().GetItemImageOnButtonSize(button.Width, button.Height, CrpSizeW, CrpSizeH, out WSizeImage, out HSizeImage);

                //Configurar o botão dependendo da função atribuida
                if (SolroMex.XDProgram == XDProg.Totem)
                {
                    if (buttonId == "TALAO_ESPERA")
                    {
                        itemImageBE = new CustomButtonCC.ItemImageBE(Constant.PathStyleImageIcon + "temporder_save.png", WSizeImage, HSizeImage, CustomButtonCC.Position.TopCenter);
                        button.Style = "3";
                        button.Image = "temporder_save";
                        isOperatorButton = true;
                        imageBack = Constant.PathStyleImageColor + "3.png";
                    }
                    else if (buttonId == "TALAO_REPOSICAO")
                    {
                        itemImageBE = new CustomButtonCC.ItemImageBE(Constant.PathStyleImageIcon + "temporder_load.png", WSizeImage, HSizeImage, CustomButtonCC.Position.TopCenter);
                        button.Style = "3";
                        button.Image = "temporder_load";
                        isOperatorButton = true;
                        imageBack = Constant.PathStyleImageColor + "3.png";
                    }
                    else if (buttonId == "CLIENTE")
                    {
                        itemImageBE = new CustomButtonCC.ItemImageBE(Constant.PathStyleImageIcon + "customers.png", WSizeImage, HSizeImage, CustomButtonCC.Position.TopCenter);
                        button.Style = "3";
                        button.Image = "customers";
                        isOperatorButton = true;
                        imageBack = Constant.PathStyleImageColor + "3.png";
                    }
                    else if (buttonId == "ANULAR")
                    {
                        itemImageBE = new CustomButtonCC.ItemImageBE(Constant.PathStyleImageIcon + "clear.png", WSizeImage, HSizeImage, CustomButtonCC.Position.TopCenter);
                        button.Style = "3";
                        button.Image = "clear";
                        isOperatorButton = true;
                        imageBack = Constant.PathStyleImageColor + "3.png";
                    }
                    else if (buttonId == "BALANCA")
                    {
                        itemImageBE = new CustomButtonCC.ItemImageBE(Constant.PathStyleImageIcon + "scale.png", WSizeImage, HSizeImage, CustomButtonCC.Position.TopCenter);
                        button.Style = "3";
                        button.Image = "scale";
                        isOperatorButton = true;
                        imageBack = Constant.PathStyleImageColor + "3.png";
                    }
                    else if (buttonId == "PAGAMENTO")
                    {
                        itemImageBE = new CustomButtonCC.ItemImageBE(Constant.PathStyleImageIcon + "total.png", WSizeImage, HSizeImage, CustomButtonCC.Position.TopCenter);
                        button.Style = "3";
                        button.Image = "total";
                        isOperatorButton = true;
                        imageBack = Constant.PathStyleImageColor + "3.png";
                    }
                    else if (buttonId == "QUANTIDADE")
                    {
                        itemImageBE = new CustomButtonCC.ItemImageBE(Constant.PathStyleImageIcon + "quantity.png", WSizeImage, HSizeImage, CustomButtonCC.Position.TopCenter);
                        button.Style = "3";
                        button.Image = "quantity";
                        isOperatorButton = true;
                        imageBack = Constant.PathStyleImageColor + "3.png";
                    }
                    else if (buttonId == "EMPREGADO")
                    {
                        itemImageBE = new CustomButtonCC.ItemImageBE(Constant.PathStyleImageIcon + "employee.png", WSizeImage, HSizeImage, CustomButtonCC.Position.TopCenter);
                        button.Style = "3";
                        button.Image = "employee";
                        isOperatorButton = true;
                        imageBack = Constant.PathStyleImageColor + "3.png";
                    }
                    else if (buttonId == "CAIXA_ENTRADA")
                    {
                        itemImageBE = new CustomButtonCC.ItemImageBE(Constant.PathStyleImageIcon + "cashier_in.png", WSizeImage, HSizeImage, CustomButtonCC.Position.TopCenter);
                        button.Style = "3";
                        button.Image = "cashier_in";
                        isOperatorButton = true;
                        imageBack = Constant.PathStyleImageColor + "3.png";
                    }
                    else if (buttonId == "CAIXA_SAIDA")
                    {
                        itemImageBE = new CustomButtonCC.ItemImageBE(Constant.PathStyleImageIcon + "cashier_out.png", WSizeImage, HSizeImage, CustomButtonCC.Position.TopCenter);
                        button.Style = "3";
                        button.Image = "cashier_out";
                        isOperatorButton = true;
                        imageBack = Constant.PathStyleImageColor + "3.png";
                    }
                    else if (buttonId == "COD_BARRAS")
                    {
                        itemImageBE = new CustomButtonCC.ItemImageBE(Constant.PathStyleImageIcon + "barcode.png", WSizeImage, HSizeImage, CustomButtonCC.Position.TopCenter);
                        button.Style = "3";
                        button.Image = "barcode";
                        isOperatorButton = true;
                        imageBack = Constant.PathStyleImageColor + "3.png";
                    }
                    else if (String.IsNullOrEmpty(function))
                    {
                        // Blank filler buttons, which have an empty function, get no icon but the
                        // same function-button styling.
                        button.Style = "3";
                        button.Image = "[ Select ]";
                        isOperatorButton = true;
                        imageBack = Constant.PathStyleImageColor + "3.png";
                    }
                    else
                    {
                        // For item and group buttons, an ImagePath of [ Select ] adds no image.
                        // Otherwise the PNG is looked for in the user items folder first, then in
                        // the style icon folder.
                        if (displaySettings.ImagePath != "[ Select ]")
                        {
                            string imageTest = Path.Combine(Constant.PathUserItems, displaySettings.ImagePath + ".png");
                            if (!File.Exists(imageTest))
                            {
                                imageTest = Path.Combine(Constant.PathStyleImageIcon, displaySettings.ImagePath + ".png");
                            }

                            itemImageBE = new CustomButtonCC.ItemImageBE(imageTest, WSizeImage, HSizeImage, ToPosition(displaySettings.ImagePosition));
                        }
                        // The background is the style colour image named by BackgroudImagePath.
                        // When that file is missing, the user buttons image of the same name is
                        // used, and that second path is not checked.
                        imageBack = Constant.PathStyleImageColor + displaySettings.BackgroudImagePath + ".png";
                        if (!File.Exists(imageBack))
                        {
                            imageBack = Constant.PathUserButtons + displaySettings.BackgroudImagePath + ".png";
                        }

                    }
                }
                else if (buttonId == "EMPREGADO")
                {
                    // Outside Totem, the function buttons take their icon position from the
                    // display settings instead of a fixed top centre.
                    itemImageBE = new CustomButtonCC.ItemImageBE(Constant.PathStyleImageIcon + "employee.png", WSizeImage, HSizeImage, ToPosition(displaySettings.ImagePosition));
                    button.Style = "3";
                    button.Image = "employee";
                    isOperatorButton = true;
                    imageBack = Constant.PathStyleImageColor + "3.png";
                }
                else if (buttonId == "MESA")
                {
                    itemImageBE = new CustomButtonCC.ItemImageBE(Constant.PathStyleImageIcon + "tables.png", WSizeImage, HSizeImage, ToPosition(displaySettings.ImagePosition));
                    button.Style = "3";
                    button.Image = "tables";
                    isOperatorButton = true;
                    imageBack = Constant.PathStyleImageColor + "3.png";
                }
                else if (buttonId == "CODIGO_BARRAS")
                {
                    itemImageBE = new CustomButtonCC.ItemImageBE(Constant.PathStyleImageIcon + "barcode.png", WSizeImage, HSizeImage, ToPosition(displaySettings.ImagePosition));
                    button.Style = "3";
                    button.Image = "barcode";
                    isOperatorButton = true;
                    imageBack = Constant.PathStyleImageColor + "3.png";
                }
                else if (buttonId == "CLIENTE")
                {
                    itemImageBE = new CustomButtonCC.ItemImageBE(Constant.PathStyleImageIcon + "customers.png", WSizeImage, HSizeImage, ToPosition(displaySettings.ImagePosition));
                    button.Style = "3";
                    button.Image = "customers";
                    isOperatorButton = true;
                    imageBack = Constant.PathStyleImageColor + "3.png";
                }
                else if (buttonId == "ANULAR")
                {
                    itemImageBE = new CustomButtonCC.ItemImageBE(Constant.PathStyleImageIcon + "clear.png", WSizeImage, HSizeImage, ToPosition(displaySettings.ImagePosition));
                    button.Style = "3";
                    button.Image = "clear";
                    isOperatorButton = true;
                    imageBack = Constant.PathStyleImageColor + "3.png";
                }
                else if (buttonId == "CONSULTA")
                {
                    itemImageBE = new CustomButtonCC.ItemImageBE(Constant.PathStyleImageIcon + "subtotal.png", WSizeImage, HSizeImage, ToPosition(displaySettings.ImagePosition));
                    button.Style = "3";
                    button.Image = "subtotal";
                    isOperatorButton = true;
                    imageBack = Constant.PathStyleImageColor + "3.png";
                }
                else if (buttonId == "REGISTRAR_PEDIDO")
                {
                    itemImageBE = new CustomButtonCC.ItemImageBE(Constant.PathStyleImageIcon + "order.png", WSizeImage, HSizeImage, ToPosition(displaySettings.ImagePosition));
                    button.Style = "3";
                    button.Image = "order";
                    isOperatorButton = true;
                    imageBack = Constant.PathStyleImageColor + "3.png";
                }
                else if (buttonId == "PAGAMENTO")
                {
                    itemImageBE = new CustomButtonCC.ItemImageBE(Constant.PathStyleImageIcon + "total.png", WSizeImage, HSizeImage, ToPosition(displaySettings.ImagePosition));
                    button.Style = "3";
                    button.Image = "total";
                    isOperatorButton = true;
                    imageBack = Constant.PathStyleImageColor + "3.png";
                }
                else if (buttonId == "QUANTIDADE")
                {
                    itemImageBE = new CustomButtonCC.ItemImageBE(Constant.PathStyleImageIcon + "quantity.png", WSizeImage, HSizeImage, ToPosition(displaySettings.ImagePosition));
                    button.Style = "3";
                    button.Image = "quantity";
                    isOperatorButton = true;
                    imageBack = Constant.PathStyleImageColor + "3.png";
                }
                else if (buttonId == "ALTERA_PRECO")
                {
                    itemImageBE = new CustomButtonCC.ItemImageBE(Constant.PathStyleImageIcon + "price.png", WSizeImage, HSizeImage, ToPosition(displaySettings.ImagePosition));
                    button.Style = "3";
                    button.Image = "price";
                    isOperatorButton = true;
                    imageBack = Constant.PathStyleImageColor + "3.png";
                }
                else if (buttonId == "TRANSFERENCIA")
                {
                    itemImageBE = new CustomButtonCC.ItemImageBE(Constant.PathStyleImageIcon + "transfers.png", WSizeImage, HSizeImage, ToPosition(displaySettings.ImagePosition));
                    button.Style = "3";
                    button.Image = "transfers";
                    isOperatorButton = true;
                    imageBack = Constant.PathStyleImageColor + "3.png";
                }
                else if (buttonId == "TAKE_AWAY" || buttonId == "DELIVERY_NOVO")
                {
                    // Both delivery variants chosen in the Create methods get the same takeaway
                    // icon.
                    itemImageBE = new CustomButtonCC.ItemImageBE(Constant.PathStyleImageIcon + "takeaway.png", WSizeImage, HSizeImage, ToPosition(displaySettings.ImagePosition));
                    button.Style = "3";
                    button.Image = "takeaway";
                    isOperatorButton = true;
                    imageBack = Constant.PathStyleImageColor + "3.png";
                }
                else if (String.IsNullOrEmpty(function))
                {
                    // Blank filler buttons outside Totem are styled the same way as on Totem.
                    button.Style = "3";
                    button.Image = "[ Select ]";
                    isOperatorButton = true;
                    imageBack = Constant.PathStyleImageColor + "3.png";
                }
                else
                {
                    // Uses the same image and background lookup as the Totem branch above.
                    if (displaySettings.ImagePath != "[ Select ]")
                    {
                        string imageTest = Path.Combine(Constant.PathUserItems, displaySettings.ImagePath + ".png");
                        if (!File.Exists(imageTest))
                        {
                            imageTest = Path.Combine(Constant.PathStyleImageIcon, displaySettings.ImagePath + ".png");
                        }

                        itemImageBE = new CustomButtonCC.ItemImageBE(imageTest, WSizeImage, HSizeImage, ToPosition(displaySettings.ImagePosition));
                    }
                    imageBack = Constant.PathStyleImageColor + displaySettings.BackgroudImagePath + ".png";
                    if (!File.Exists(imageBack))
                    {
                        imageBack = Constant.PathUserButtons + displaySettings.BackgroudImagePath + ".png";
                    }

                }

                /*Criar botão*/
                CustomButtonCC buttoncc = new CustomButtonCC(imageBack, wButtonSize, hButtonSize);

                #region Price
                // A price is shown only when either price flag is set and the function string
                // equals ITEM_N. The item is found where KeyId equals parameter, so an unknown key
                // shows no price.
                if (IniFile.TerminalConfiguration.TerminalMisc.ShowPriceInItemsButtons || IniFile.TerminalConfiguration.TerminalMisc.ShowCurrencyPriceInItemsButtons)
                {
                    if (function.Equals("ITEM_N"))
                    {
                        ItemBE item = GlobalVars.GlobalListItemBE.FirstOrDefault(x => x.KeyId == parameter);

                        if (item != null)
                        {
                            // The format pattern comes from the current currency's MaskCurrency.
                            // Spaces are stripped from the formatted price afterwards.
                            buttoncc.SetPrice(string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(IniFile.TerminalConfiguration.TerminalMisc.ShowPriceInItemsButtons, true) + "}", item.RetailPrice1).Replace(" ", ""));
                        }
                    }
                }
                #endregion

                // The alignments are set again here together with AlignImage. The label position
                // uses the same enum mapping as the image.
                button.Align = displaySettings.FontPosition.ToString();
                button.AlignImage = displaySettings.ImagePosition.ToString();

                // The label is built from the final button text, the font and colour from the
                // settings, and the function-button flag.
                CustomButtonCC.ItemTextBE itemTextBE = new CustomButtonCC.ItemTextBE(button.Text, ToPosition(displaySettings.FontPosition), isOperatorButton, fontD, fontColor);

                if (itemImageBE != null)
                {
                    buttoncc.AddItemImageBE(itemImageBE);
                }
                if (itemTextBE != null)
                {
                    buttoncc.AddItemTextBE(itemTextBE);
                }

                // A long press runs ARTIGOS for this button on the GTK main loop. A plain click
                // goes to ButtonClicked.
                buttoncc.LongPress += delegate
                {
                    Gtk.Application.Invoke(delegate
                    {
                        ItemsSelectionWT.GetInstance().ARTIGOS(buttoncc);
                    });

                };

                /*atribuir ao button*/
                button.Button = buttoncc;
                // The same GUID identifies both the ButtonBE and its widget.
                buttoncc.Id = guidStr;
                ((Gtk.Widget)buttoncc).HeightRequest = 10;

                //añadir evento click
                buttoncc.Clicked += new EventHandler(ItemsSelectionWT.GetInstance().ButtonClicked);

                //adicionar button à página, e refrescar
                MainWindow.GlobalPages[pNumber].Attach(button.Button, left, right, top, bottom);

                /*guardar na estrutura da página*/
                bm.PageNumber = pNumber;
                // Number counts the buttons added to this page, including blank ones.
                bm.Number += 1;
                // Cells are marked so that CreateItemPages can skip them. Outside Totem, the
                // payment button marks the four cells [top to top + 1, left to left + 1], which on
                // 6 x 6 means rows 4 to 5 and columns 4 to 5. The order button marks [top, left]
                // and [top, left + 1], and every other button marks the single cell [bottom - 1,
                // right - 1].
                if (SolroMex.XDProgram != XDProg.Totem)
                {
                    if (buttonId.Equals("PAGAMENTO"))
                    {
                        bm.Matrix[Convert.ToInt32(top), Convert.ToInt32(left)] = button;
                        bm.Matrix[Convert.ToInt32(top), Convert.ToInt32((left + 1))] = button;
                        bm.Matrix[Convert.ToInt32((top + 1)), Convert.ToInt32(left)] = button;
                        bm.Matrix[Convert.ToInt32((top + 1)), Convert.ToInt32((left + 1))] = button;
                    }
                    else if (buttonId.Equals("REGISTRAR_PEDIDO"))
                    {
                        bm.Matrix[Convert.ToInt32(top), Convert.ToInt32(left)] = button;
                        bm.Matrix[Convert.ToInt32(top), Convert.ToInt32((left + 1))] = button;
                    }
                    else
                    {
                        bm.Matrix[Convert.ToInt32((bottom - 1)), Convert.ToInt32((right - 1))] = button;
                    }
                }
                else
                {
                    // On Totem, every call in this class passes one-cell bounds, so one cell is
                    // marked per button.
                    bm.Matrix[Convert.ToInt32(bottom - 1), Convert.ToInt32((right - 1))] = button;
                }
            }
            catch (Exception ex)
            {
                // Logged and not rethrown, so the calling loop moves on to the next cell.
                Log.Write(ex);
            }
        }
        /// <summary>
        /// Cria os botões dos grupos de artigos, todos na mesma página.
        /// </summary>
        /// <param name="pageGeneratorOptions">Tipo de página. FamI ou FamiXplus</param>
        /// <param name="orderById">Ordenar por ID</param>
        public void CreateFamiPage(PageGeneratorOptions.GeneratorType pageGeneratorOptions, bool orderById, int nColumn = 6, int nRows = 6)
        {
            ItemProvider dp = new ItemProvider();
            // Obter os artigos
            string actionType = "FAMI_N";
            // AUTOFAMIXPLUS gives the group buttons the FAMI_XPLUS function. Any other option uses
            // FAMI_N.
            if (pageGeneratorOptions == PageGeneratorOptions.GeneratorType.AUTOFAMIXPLUS)
            {
                actionType = "FAMI_XPLUS";
            }
            try
            {
                NColumns = nColumn;
                NRows = nRows;

                // Uses the same reserved-cell count as CreateFirstPage: 20 group cells for 6 x 6
                // outside Totem, and 25 on Totem.
                int totalButtonRows = NColumns * NRows - (2 * NColumns + (nRows - 2));
                if (SolroMex.XDProgram == XDProg.Totem)
                {
                    totalButtonRows = NColumns * NRows - (NColumns + (nRows - 1));
                }
                uint left = 0;
                uint right = 1;
                uint top = 0;
                uint bottom = 1;

                if (orderById)
                {
                    listItemGroup = GlobalVars.GlobalListItemGroups.Where(g => g.IsVisibleOnCurrentTerminal(ItemGroupVisibilityType.AdditionalPLU)).OrderBy(g => g.Id).ToList();
                }
                else
                {
                    listItemGroup = GlobalVars.GlobalListItemGroups.Where(g => g.IsVisibleOnCurrentTerminal(ItemGroupVisibilityType.AdditionalPLU)).OrderBy(g => g.Description).ToList();
                }

                //Obtém a lista de artigos que serão distribuídos pelas páginas. Visível e não descontinuado.
                ALLItemsList = dp.GetAll().Where(v => !v.Discontinued && v.ItemType != (int)ItemType.EcoTax).OrderBy(w => w.Description).ToList();
                //Apenas do tipo pai
                List<ItemGroupBE> itemGroupList = listItemGroup.Where(n => n.IdParent == 0).ToList();

                // Apagar as páginas de generator
                for (int i = 0; i < 999; i++)
                {
                    // Every page from 0 to 998 is removed, page 1 included, and only page 1 is
                    // recreated. This method builds no subgroup pages and no item pages.
                    if (MainWindow.GlobalPages.ContainsKey(i))
                    {
                        ButtonMatrixBE mat = PageBO.GetInstance().FindMatrix(MainWindow.listMatrixBE, i);
                        MainWindow.listMatrixBE.Remove(mat);
                        MainWindow.GlobalPages.Remove(i);
                        ItemsSelectionWT.ListOfPages.Remove(i);
                    }
                }

                NewPage(1, NRows, NColumns);

                // Criar os botões baseado na matriz 
                for (int i = 0; i < totalButtonRows; i++)
                {
                    if (i < itemGroupList.Count)
                    {
                        if (pageGeneratorOptions == PageGeneratorOptions.GeneratorType.AUTOFAMI)
                        {
                            List<ItemBE> buttonList = ALLItemsList.Where(it => it.GroupId == itemGroupList[i].Id && (it.VisibleOnFamiN || (itemGroupList[i].VisibleOnAUTOPLU && it.VisibleOnFamiN))).OrderBy(it => it.Description).Distinct().ToList();
                        }
                        else if (pageGeneratorOptions == PageGeneratorOptions.GeneratorType.AUTOFAMIXPLUS)
                        {
                            List<ItemBE> buttonList = ALLItemsList.Where(it => it.GroupId == itemGroupList[i].Id && (it.VisibleOnFamiX == 1 || (itemGroupList[i].VisibleOnFAMIX && it.VisibleOnFamiX != 2))).OrderBy(it => it.Description).Distinct().ToList();

                        }
                        // The button parameter is the group Id itself, not a page number. No
                        // family is passed, so AddItem keeps the configured or inherited text
                        // unless that text equals Example.
                        if (GlobalVars.GlobalItemGroupDisplaySettings.ContainsKey(itemGroupList[i].Id))
                        {
                            //Cria o botão do grupo definido, com os displaySettings específicos
                            AddItem(GlobalVars.GlobalItemGroupDisplaySettings[itemGroupList[i].Id].Clone(), 1, Localization.TranslateFunction(actionType), itemGroupList[i].Description != null ? itemGroupList[i].Description : Localization.Language.Translate(12359), itemGroupList[i].Id.ToString(), left, right, top, bottom, "");
                        }
                        else
                        {
                            // Writes _currentItemGroupDisplaySettings, which the next line clones
                            // at once.
                            GetParentDisplaySettingsRecursive(itemGroupList[i]);
                            AddItem(_currentItemGroupDisplaySettings.Clone(), 1, Localization.TranslateFunction(actionType), itemGroupList[i].Description != null ? itemGroupList[i].Description : Localization.Language.Translate(12359), itemGroupList[i].Id.ToString(), left, right, top, bottom, "");
                        }

                    }
                    else 									//Celulas sem familias associadas
                    {
                        // Cells after the last group get blank ITEM_N buttons with default
                        // settings.
                        AddItem(null, 1, Localization.TranslateFunction("ITEM_N"), "", "", left, right, top, bottom, "");
                    }
                    // The cursor wraps at the same edge as in CreateFirstPage: NColumns - 2
                    // outside Totem and NColumns - 1 on Totem.
                    int index = SolroMex.XDProgram == XDProg.Totem ? 1 : 2;
                    if (right == NColumns - index)
                    {
                        left = 0;
                        right = 1;
                        top++;
                        bottom++;
                    }
                    else
                    {
                        left++;
                        right++;
                    }
                }


                // TOTEM
                if (SolroMex.XDProgram == XDProg.Totem)
                {
                    // The Totem function buttons use the same cells as in CreateFirstPage, so the
                    // last column and the bottom row are filled on 6 x 6.
                    AddItem(null, 1, Localization.TranslateFunction("GRAVATMP"), Localization.Language.Translate(12365).ToUpper(), "", (uint)(NColumns - 1), (uint)NColumns, 0, 1, "TALAO_ESPERA");
                    AddItem(null, 1, Localization.TranslateFunction("REPOEMTMP"), Localization.Language.Translate(12366).ToUpper(), "", (uint)(NColumns - 1), (uint)NColumns, 1, 2, "TALAO_REPOSICAO");
                    AddItem(null, 1, Localization.TranslateFunction("CLIE"), Localization.Language.Translate(100).ToUpper(), "", (uint)(NColumns - 1), (uint)NColumns, 2, 3, "CLIENTE");
                    AddItem(null, 1, Localization.TranslateFunction("APAGAT"), Localization.Language.Translate(10751).ToUpper(), "", (uint)(NColumns - 1), (uint)NColumns, 3, 4, "ANULAR");
                    AddItem(null, 1, Localization.TranslateFunction("BALANCA"), Localization.Language.Translate(12367).ToUpper(), "", (uint)(NColumns - 1), (uint)NColumns, 4, 5, "BALANCA");
                    AddItem(null, 1, Localization.TranslateFunction("PAG_N"), Localization.Language.Translate(12362).ToUpper(), "1002", (uint)(NColumns - 1), (uint)NColumns, (uint)(NRows - 1), (uint)NRows, "PAGAMENTO");
                    AddItem(null, 1, Localization.TranslateFunction("QNT"), Localization.Language.Translate(10302).ToUpper(), "", 0, 1, (uint)(NRows - 1), (uint)NRows, "QUANTIDADE");
                    AddItem(null, 1, Localization.TranslateFunction("PAG_N"), Localization.Language.Translate(10325).ToUpper(), "1001", 1, 2, (uint)(NRows - 1), (uint)NRows, "EMPREGADO");
                    AddItem(null, 1, Localization.TranslateFunction("CAIXA"), Localization.Language.Translate(12368).ToUpper(), "2", 2, 3, (uint)(NRows - 1), (uint)NRows, "CAIXA_ENTRADA");
                    AddItem(null, 1, Localization.TranslateFunction("CAIXA"), Localization.Language.Translate(12369).ToUpper(), "3", 3, 4, (uint)(NRows - 1), (uint)NRows, "CAIXA_SAIDA");
                    AddItem(null, 1, Localization.TranslateFunction("CODBAR"), Localization.Language.Translate(12370).ToUpper(), "", 4, 5, (uint)(NRows - 1), (uint)NRows, "COD_BARRAS");

                    // Fill the empty spaces in the panel.
                    for (int i = 5; i < (NRows - 1); i++)
                    {
                        // Grids taller than 6 rows get blank buttons in rows 5 to NRows - 2 of the
                        // last column.
                        AddItem(null, 1, "", "", "", (uint)(NColumns - 1), (uint)NColumns, (uint)i, (uint)(i + 1), "ITEM_N"); // Right side
                    }

                    for (int i = 5; i < (NColumns - 1); i++)
                    {
                        // Bottom-row columns 5 to NColumns - 2 get blank buttons. For 6 columns
                        // there are none.
                        AddItem(null, 1, "", "", "", (uint)i, (uint)(i + 1), (uint)(NRows - 1), (uint)NRows, "ITEM_N"); // Bottom
                    }

                }
                else
                {
                    // RESTAURANT
                    AddItem(null, 1, Localization.TranslateFunction("PAG_N"), Localization.Language.Translate(10325).ToUpper(), "1001", (uint)(NColumns - 2), (uint)(NColumns - 1), 0, 1, "EMPREGADO"); // Empregado
                    // The restaurant function buttons fill the two right columns and the left part
                    // of the bottom row, as in CreateFirstPage.
                    AddItem(null, 1, Localization.TranslateFunction("MESA_PNL"), Localization.Language.Translate(4073).ToUpper(), "", (uint)(NColumns - 1), (uint)NColumns, 0, 1, "MESA"); // Mesa
                    AddItem(null, 1, Localization.TranslateFunction("CODBAR"), Localization.Language.Translate(12370).ToUpper(), "", (uint)(NColumns - 2), (uint)(NColumns - 1), 1, 2, "CODIGO_BARRAS"); // Código de barras
                    AddItem(null, 1, Localization.TranslateFunction("CLIE"), Localization.Language.Translate(100).ToUpper(), "", (uint)(NColumns - 1), (uint)NColumns, 1, 2, "CLIENTE"); // Cliente
                    AddItem(null, 1, Localization.TranslateFunction("APAGAT"), Localization.Language.Translate(10751).ToUpper(), "", (uint)(NColumns - 2), (uint)(NColumns - 1), 2, 3, "ANULAR"); // Apagar      
                    AddItem(null, 1, Localization.TranslateFunction("SCONTA"), Localization.Language.Translate(12360).ToUpper(), "", (uint)(NColumns - 1), (uint)NColumns, 2, 3, "CONSULTA"); // Conta
                    AddItem(null, 1, Localization.TranslateFunction("ENVIA"), Localization.Language.Translate(12361).ToUpper(), "", (uint)(NColumns - 2), (uint)NColumns, 3, 4, "REGISTRAR_PEDIDO"); // Criar

                    // Pagamento
                    AddItem(null, 1, Localization.TranslateFunction("PAG_N"), Localization.Language.Translate(12362).ToUpper(), "1002", (uint)(NColumns - 2), (uint)NColumns, (uint)(NRows - 2), (uint)NRows, "PAGAMENTO");

                    // Take Away
                    if (SolroMex.ClientCountryCode == 351)
                    {
                        // Here country code 351 selects DELIVERY_NOVO, and any other code selects
                        // DELIVERY with the TAKE_AWAY id.
                        AddItem(null, 1, Localization.TranslateFunction("DELIVERY_NOVO"), Localization.Language.Translate(12363).ToUpper(), "", 0, 1, (uint)(NRows - 1), (uint)NRows, "DELIVERY_NOVO");
                    }
                    else
                    {
                        AddItem(null, 1, Localization.TranslateFunction("DELIVERY"), Localization.Language.Translate(12363).ToUpper(), "", 0, 1, (uint)(NRows - 1), (uint)NRows, "TAKE_AWAY");
                    }
                    // Transferência
                    AddItem(null, 1, Localization.TranslateFunction("TRANMESA"), Localization.Language.Translate(12364).ToUpper(), "", 1, 2, (uint)(NRows - 1), (uint)NRows, "TRANSFERENCIA");
                    // Alterar preço unitário
                    AddItem(null, 1, Localization.TranslateFunction("PUNIT"), Localization.Language.Translate(10672).ToUpper(), "", 2, 3, (uint)(NRows - 1), (uint)NRows, "ALTERA_PRECO");
                    // Alterar quantidade do artigo
                    AddItem(null, 1, Localization.TranslateFunction("QNT"), Localization.Language.Translate(10302).ToUpper(), "", 3, 4, (uint)(NRows - 1), (uint)NRows, "QUANTIDADE");

                    // Fill the empty spaces in the panel.
                    for (int i = 4; i < (NRows - 2); i++)
                    {
                        // Grids taller than 6 rows get blank buttons in rows 4 to NRows - 3 of
                        // both right columns.
                        AddItem(null, 1, "", "", "", (uint)(NColumns - 2), (uint)(NColumns - 1), (uint)i, (uint)(i + 1), "ITEM_N"); // Right side
                        AddItem(null, 1, "", "", "", (uint)(NColumns - 1), (uint)NColumns, (uint)i, (uint)(i + 1), "ITEM_N"); // Right side
                    }

                    for (int i = 4; i < (NColumns - 2); i++)
                    {
                        // Bottom-row columns 4 to NColumns - 3 get blank buttons. For 6 columns
                        // there are none.
                        AddItem(null, 1, "", "", "", (uint)i, (uint)(i + 1), (uint)(NRows - 1), (uint)NRows, "ITEM_N"); // Bottom
                        AddItem(null, 1, "", "", "", (uint)i, (uint)(i + 1), (uint)(NRows - 1), (uint)NRows, "ITEM_N"); // Bottom
                    }
                }

                // Page 1 is loaded on the GTK main loop once it is complete.
                Gtk.Application.Invoke(delegate
                {
                    ItemsSelectionWT.GetInstance().LoadPage(1, "");
                });
            }
            catch (Exception ex)
            {
                // Logged, then rethrown as a new exception that carries only the message.
                Log.Write(ex);
                throw new Exception(ex.Message);
            }
            finally
            {
                // Runs on success and on failure alike, destroying the ItemsSelectionWT dialog on
                // the GTK main loop.
                Gtk.Application.Invoke(delegate
                {
                    ((Gtk.Object)ItemsSelectionWT.GetInstance().dialog).Destroy();
                });
            }
        }
        /// <summary>
        /// Preenche os displaysettings recursivamente (se for null), se encontrar um displaysettings com valor
        /// guarda na variável global do pagegeneratorbo e termina.
        /// </summary>
        /// <param name="family">grupo a procurar displaysettings, podendo fazer a procura nas famílias superiores</param>
        private void GetParentDisplaySettingsRecursive(ItemGroupBE family)
        {
            // The walk stops at the first group on the path to the root that has settings, and a
            // clone of those settings is stored. For example, if group 7 has no settings and its
            // parent 3 has some, the field gets group 3's settings. Their ItemGroupId of 3 later
            // makes AddItem show group 7's own description.
            if (GlobalVars.GlobalItemGroupDisplaySettings.ContainsKey(family.Id))
            {
                _currentItemGroupDisplaySettings = GlobalVars.GlobalItemGroupDisplaySettings[family.Id].Clone();
            }
            else
            {
                //Caso ainda exista uma família pai e esta não tenha displaysettings, volta a chamar a função, para por na variável o displaysettings da família de nível mais acima.
                if (family.IdParent > 0)
                {
                    // Parents are looked up in listItemGroup. A parent filtered out for this
                    // terminal therefore ends the walk with default settings, even if an ancestor
                    // above it has settings.
                    var ibe = listItemGroup.FirstOrDefault(x => x.Id == family.IdParent);
                    if (ibe != null)
                    {
                        GetParentDisplaySettingsRecursive(ibe);
                    }
                    else //Variável a null, será preenchida com displaysettings vazio.
                    {
                        _currentItemGroupDisplaySettings = new ItemGroupDisplaySettings();
                    }
                }
                else
                {
                    // A top-level group without settings, one whose IdParent is 0 or less, gets
                    // default settings.
                    _currentItemGroupDisplaySettings = new ItemGroupDisplaySettings();
                }
            }
        }
        /// <summary>
        /// Performs the same walk as GetParentDisplaySettingsRecursive, but it starts from an Id
        /// and searches the unfiltered GlobalListItemGroups, so parents hidden on this terminal
        /// still pass on their settings. The result is left in _currentItemGroupDisplaySettings,
        /// and CreateItemPages reads its ItemDisplaySettings.
        /// </summary>
        private void GetItemGroupDisplaySettingsRecursive(int familyId)
        {
            if (GlobalVars.GlobalItemGroupDisplaySettings.ContainsKey(familyId))
            {
                _currentItemGroupDisplaySettings = GlobalVars.GlobalItemGroupDisplaySettings[familyId].Clone();
            }
            else
            {
                // SingleOrDefault throws if two groups share the Id. An unknown Id, or a group
                // without a parent, ends the walk with default settings.
                ItemGroupBE family = GlobalVars.GlobalListItemGroups.SingleOrDefault(x => x.Id == familyId);
                if (family != null && family.IdParent > 0)
                {
                    GetItemGroupDisplaySettingsRecursive(family.IdParent);
                }
                else
                {
                    _currentItemGroupDisplaySettings = new ItemGroupDisplaySettings();
                }
            }
        }
    }
}
