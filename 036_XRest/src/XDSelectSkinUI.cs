/*
 * A modal, undecorated dialog that imports a skin from a zip file into the skins folder. When a
 * file is chosen, a BackgroundWorker extracts each entry through TreatEntry, and every widget
 * update is sent to the GTK main loop with Application.Invoke. While extracting, it writes a log,
 * shows preview.png, reads skin.cfg to label the skin, and advances a progress bar. Back removes
 * the folder named by the first zip entry, while Add keeps the files. Both close the dialog and
 * its parent and open a new skins window.
 */
using System;
using System.ComponentModel;
using System.IO;
using Gdk;
using Gtk;
using ICSharpCode.SharpZipLib.Zip;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    public class XDSelectSkinUI : Gtk.Window
    {
        private VBox vbox2;

        private Label label2;

        private Fixed fixed2;

        private FileChooserButton fcbImportSkinZip;

        private ProgressBar progressbar1;

        private Table table3;

        private Gtk.Image imgSkinPreview;

        private VBox vbox3;

        private Label lblSkinLoadDetail;

        private ScrolledWindow swSkinLoadDetails;

        private TextView txtViewSkinLoadDetails;

        private HBox hbox1;

        private XDctrButtonWT btnCloseWindow;

        private Fixed fixed1;

        private XDctrButtonWT btnAddSkin;

        /// <summary>
        /// Name of the first zip entry, written from the worker thread. Back uses it as the folder
        /// to delete.
        /// </summary>
        private string pathImportedSkinPath;

        /// <summary>
        /// Hides the inherited ParentWindow property; CloseWindow reads this parent's own
        /// ParentWindow to reopen the skins window over the same owner.
        /// </summary>
        public new XDSkinsUI ParentWindow;

        /// <summary>
        /// MyBuild must run first, because WidgetInitialize and WidgetBehavoir use
        /// fcbImportSkinZip, which MyBuild creates.
        /// </summary>
        public XDSelectSkinUI(XDSkinsUI parent) : base(Gtk.WindowType.Toplevel)
        {
            Decorated = false;
            WindowPosition = WindowPosition.CenterAlways;
            TypeHint = Gdk.WindowTypeHint.Dialog;
            TransientFor = parent;
            Modal = true;
            MyBuild();
            ParentWindow = parent;
            WidgetInitialize();
            WidgetBehavoir();
        }

        /// <summary>
        /// Builds the layout by hand. vbox2 holds, at positions 0 to 5 and none expanding: title,
        /// spacer, file chooser, progress bar, a table with the details on the left and the preview
        /// on the right, and the button row. vbox2 sits at offset 10,10 inside a fixed 510x400 area
        /// that carries the skin background.
        /// </summary>
        private void MyBuild()
        {
      Name = "XRest.XDSelectSkinDG";
      Title = string.Format("XDSelectSkinDG", Array.Empty<object>());
      vbox2 = new VBox();
      vbox2.Name = "vbox2";
      vbox2.Spacing = 6;
      vbox2.BorderWidth = 10u;
      label2 = new Label();
      label2.Name = "label2";
      label2.Xalign = 0f;
      // The translated title is wrapped in Pango markup, and UseMarkup makes the bold and size
      // tags render.
      label2.LabelProp = string.Format("<span font=\"15\"><b>" + Language.Translate(43964) + "</b></span>", Array.Empty<object>());
      label2.UseMarkup = true;
      SkinUtilsUI.Font.SetLabelFont(label2);
      SkinUtilsUI.Font.SetLabelFontColor(label2, "");
			vbox2.Add(label2);

      Box.BoxChild child = (Box.BoxChild)vbox2[label2];

      child.Position = 0;
      child.Expand = false;
      child.Fill = false;
      fixed2 = new Fixed();
      fixed2.HeightRequest = 10;
      fixed2.Name = "fixed2";
      fixed2.HasWindow = false;
			vbox2.Add(fixed2);

      Box.BoxChild child2 = (Box.BoxChild)vbox2[fixed2];

      child2.Position = 1;
      child2.Expand = false;
      child2.Fill = false;
      fcbImportSkinZip = new FileChooserButton(string.Format("Select A File", Array.Empty<object>()), FileChooserAction.Open);
      fcbImportSkinZip.HeightRequest = 40;
      fcbImportSkinZip.Name = "fcbImportSkinZip";
			vbox2.Add(fcbImportSkinZip);

      Box.BoxChild child3 = (Box.BoxChild)vbox2[fcbImportSkinZip];

      child3.Position = 2;
      child3.Expand = false;
      child3.Fill = false;
      progressbar1 = new ProgressBar();
      progressbar1.Name = "progressbar1";
      progressbar1.PulseStep = 0.05;
			vbox2.Add(progressbar1);

      Box.BoxChild child4 = (Box.BoxChild)vbox2[progressbar1];

      child4.Position = 3;
      child4.Expand = false;
      child4.Fill = false;
      // One row and two columns. The preview is attached to column 1 to 2, and vbox3, added with
      // the default attachment, goes to column 0 to 1.
      table3 = new Table(1u, 2u, homogeneous: false);
      table3.Name = "table3";
      table3.RowSpacing = 6u;
      table3.ColumnSpacing = 6u;
      imgSkinPreview = new Gtk.Image();
      imgSkinPreview.WidthRequest = 200;
      imgSkinPreview.HeightRequest = 200;
      imgSkinPreview.Name = "imgSkinPreview";
			table3.Add(imgSkinPreview);

      Table.TableChild tableChild = (Table.TableChild)table3[imgSkinPreview];

      tableChild.LeftAttach = 1u;
      tableChild.RightAttach = 2u;
      tableChild.XOptions = AttachOptions.Fill;
      tableChild.YOptions = AttachOptions.Fill;
      vbox3 = new VBox();
      vbox3.WidthRequest = 270;
      vbox3.Name = "vbox3";
      vbox3.Spacing = 6;
      lblSkinLoadDetail = new Label();
      lblSkinLoadDetail.Name = "lblSkinLoadDetail";
      lblSkinLoadDetail.Xalign = 0f;
      lblSkinLoadDetail.LabelProp = string.Format("<span size='10000'>" + Language.Translate(43963) + "</span>", Array.Empty<object>());
      SkinUtilsUI.Font.SetLabelFont(lblSkinLoadDetail);
      SkinUtilsUI.Font.SetLabelFontColor(lblSkinLoadDetail, "");
      lblSkinLoadDetail.UseMarkup = true;
			vbox3.Add(lblSkinLoadDetail);

      Box.BoxChild child5 = (Box.BoxChild)vbox3[lblSkinLoadDetail];

      child5.Position = 0;
      child5.Expand = false;
      child5.Fill = false;
      swSkinLoadDetails = new ScrolledWindow();
      swSkinLoadDetails.Name = "swSkinLoadDetails";
      swSkinLoadDetails.ShadowType = ShadowType.In;
      txtViewSkinLoadDetails = new TextView();
      // Insensitive so the user cannot edit the log; text is added only through its buffer.
      txtViewSkinLoadDetails.Sensitive = false;
      txtViewSkinLoadDetails.CanFocus = true;
      txtViewSkinLoadDetails.Name = "txtViewSkinLoadDetails";
			swSkinLoadDetails.Add(txtViewSkinLoadDetails);
			vbox3.Add(swSkinLoadDetails);
			((Box.BoxChild)vbox3[swSkinLoadDetails]).Position = 1;
			table3.Add(vbox3);

      Table.TableChild tableChild2 = (Table.TableChild)table3[vbox3];

      tableChild2.XOptions = AttachOptions.Fill;
      tableChild2.YOptions = AttachOptions.Fill;
      vbox2.Add(table3);

      Box.BoxChild child6 = (Box.BoxChild)vbox2[table3];

      child6.Position = 4;
      child6.Expand = false;
      child6.Fill = false;
      hbox1 = new HBox();
      hbox1.Name = "hbox1";
      hbox1.Spacing = 6;
      btnCloseWindow = new XDctrButtonWT(ButtonType.Back);
      btnCloseWindow.HeightRequest = 40;
      btnCloseWindow.CanFocus = true;
      btnCloseWindow.Name = "btnCloseWindow";
			hbox1.Add(btnCloseWindow);

      Box.BoxChild child7 = (Box.BoxChild)hbox1[btnCloseWindow];

      child7.Position = 0;
      child7.Expand = false;
      child7.Fill = false;
      fixed1 = new Fixed();
      fixed1.Name = "fixed1";
      fixed1.HasWindow = false;
			hbox1.Add(fixed1);
			((Box.BoxChild)hbox1[fixed1]).Position = 1;
			btnAddSkin = new XDctrButtonWT(ButtonType.Add);
      btnAddSkin.HeightRequest = 40;
      btnAddSkin.CanFocus = true;
      btnAddSkin.Name = "btnAddSkin";
			hbox1.Add(btnAddSkin);

      Box.BoxChild child8 = (Box.BoxChild)hbox1[btnAddSkin];

      child8.Position = 2;
      child8.Expand = false;
      child8.Fill = false;
			vbox2.Add(hbox1);

      Box.BoxChild child9 = (Box.BoxChild)vbox2[hbox1];

      child9.Position = 5;
      child9.Expand = false;
      child9.Fill = false;
      base.WidthRequest = 510;
      base.HeightRequest = 400;
      base.Resizable = false;
      Fixed mainFixed = new Fixed();
      mainFixed.WidthRequest = 510;
      mainFixed.HeightRequest = 400;
			Add(mainFixed);
      SkinUtilsUI.Background.SetFixedBackgroundColor(mainFixed, 510, 400);
			mainFixed.Put(vbox2, 10, 10);   

			btnCloseWindow.Clicked += OnBtnCloseWindowClicked;
			btnAddSkin.Clicked += OnBtnAddSkinClicked;
		}

        private void WidgetInitialize()
        {
            fcbImportSkinZip.Filter = new FileFilter();
            fcbImportSkinZip.Filter.AddPattern("*.zip");
        }

        private void WidgetBehavoir()
        {
            fcbImportSkinZip.FileSet += HandleFileSet;
        }

        /// <summary>
        /// Starts extraction as soon as a file is chosen. The try below only catches failures while
        /// creating or starting the worker; exceptions inside DoWork reach RunWorkerCompleted as
        /// x.Error.
        /// </summary>
        private void HandleFileSet(object sender, EventArgs e)
        {
            string selectedFilePath = fcbImportSkinZip.Filename;
            try
            {
                BackgroundWorker bgWorker = new BackgroundWorker();
                bgWorker.WorkerReportsProgress = true;
                bgWorker.DoWork += delegate
                {
                    long num = 0L;
                    using (ZipInputStream input = new ZipInputStream(File.OpenRead(selectedFilePath)))
                    {
                        // An empty archive gives a null entry here, so reading Name throws and the
                        // error is shown through RunWorkerCompleted.
                        ZipEntry theEntry = input.GetNextEntry();
                        pathImportedSkinPath = theEntry.Name;
                        FileInfo fileInfo = new FileInfo(selectedFilePath);
                        long length = fileInfo.Length;
                        TreatEntry(theEntry, input);
                        while ((theEntry = input.GetNextEntry()) != null)
                        {
                            num += TreatEntry(theEntry, input);
                            // num counts uncompressed bytes written, but length is the size of the
                            // zip. Example: 1500 bytes written from a 1000-byte zip reports 150,
                            // which ProgressChanged clamps to a full bar.
                            bgWorker.ReportProgress((int)((double)num / (double)length * 100.0));
                        }

                        Gtk.Application.Invoke(delegate
                        {
                            txtViewSkinLoadDetails.Buffer.InsertAtCursor("Completed");
                        });
                        input.Close();
                    }
                };
                bgWorker.ProgressChanged += delegate (object sd, ProgressChangedEventArgs x)
                {
                    // Invoke keeps the widget update on the GTK main loop, whichever thread raises
                    // the event.
                    Gtk.Application.Invoke(delegate
                    {
                        progressbar1.Fraction = Math.Min(1.0, x.ProgressPercentage / 100.0);
                    });
                };
                // Only failures are reported here; the Completed line is written at the end of
                // DoWork.
                bgWorker.RunWorkerCompleted += delegate (object sd, RunWorkerCompletedEventArgs x)
                {
                    if (x.Error != null)
                    {
                        Gtk.Application.Invoke(delegate
                        {
                            MessageDG.ShowError("Skins", x.Error.Message);
                        });
                    }
                };
                bgWorker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                MessageDG.ShowError("Skins", ex.Message);
            }
        }

        /// <summary>
        /// Extracts one entry under Constant.PathSkins and returns the bytes written for a file, or
        /// 0 for a directory or a skipped entry. It runs on the worker thread, so every widget
        /// change inside is passed through Application.Invoke.
        /// </summary>
        private long TreatEntry(ZipEntry theEntry, ZipInputStream ZipStream)
        {
            string pathSkins = Constant.PathSkins;
            long num = 0L;
            if (theEntry.IsFile)
            {
                // A file whose resolved path would land outside the skins folder is skipped
                // entirely and adds nothing to the log.
                if (theEntry.Name != "" && IsUnderSkins(pathSkins + theEntry.Name))
                {
                    string strNewFile = pathSkins + theEntry.Name;
                    string[] array = theEntry.Name.Split(System.IO.Path.DirectorySeparatorChar);
                    // Takes the last path segment for the log; if that segment is empty, as for a
                    // name ending in the separator, the full entry name is shown instead.
                    string fileName = (!array[array.Length - 1].Equals("")) ? array[array.Length - 1] : theEntry.Name;
                    Gtk.Application.Invoke(delegate
                    {
                        txtViewSkinLoadDetails.Buffer.InsertAtCursor("Adding: " + fileName + "...\n");
                        swSkinLoadDetails.Vadjustment.Value = swSkinLoadDetails.Vadjustment.Upper;
                    });
                    using (FileStream fileStream = File.Create(strNewFile))
                    {
                        int num2 = 2048;
                        byte[] buffer = new byte[2048];
                        // Copies in 2048-byte chunks until Read returns 0. num is taken before the
                        // final empty read, so it ends up equal to the total bytes written.
                        while (true)
                        {
                            num2 = ZipStream.Read(buffer, 0, buffer.Length);
                            num = fileStream.Length;
                            if (num2 <= 0)
                            {
                                break;
                            }

                            fileStream.Write(buffer, 0, num2);
                        }

                        fileStream.Close();
                    }

                    // Loaded only after the using block has closed the file, and scaled to the
                    // image widget's current allocation.
                    if (fileName.Equals("preview.png"))
                    {
                        Gtk.Application.Invoke(delegate
                        {
                            imgSkinPreview.Pixbuf = new Pixbuf(strNewFile, imgSkinPreview.Allocation.Width, imgSkinPreview.Allocation.Height);
                        });
                    }

                    if (fileName.Equals("skin.cfg"))
                    {
                        // skin.cfg is parsed on the worker thread. If the result is null, the
                        // null-conditional calls leave the label's name parts blank.
                        SkinBE skinData = SkinBO.GetInstance().GenerateSkinBE(strNewFile);
                        Gtk.Application.Invoke(delegate
                        {
                            lblSkinLoadDetail.LabelProp = "<b>" + skinData?.ToString() + "</b> (" + skinData?.ToString() + ")";
                        });
                    }
                }
            }
            else if (theEntry.IsDirectory)
            {
                string path = pathSkins + theEntry.Name;
                string[] array2 = theEntry.Name.Split(System.IO.Path.DirectorySeparatorChar);
                string fileName = (!array2[array2.Length - 1].Equals("")) ? array2[array2.Length - 1] : theEntry.Name;
                // Directory entries are always logged, but they are created only inside the skins
                // folder and only when they do not exist yet.
                Gtk.Application.Invoke(delegate
                {
                    txtViewSkinLoadDetails.Buffer.InsertAtCursor("Adding: " + fileName + "...\n");
                });
                if (IsUnderSkins(path) && !Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }

            return num;
        }

        /// <summary>
        /// Back acts as a cancel: it recursively deletes the folder named by the first zip entry,
        /// shows any access or IO error, and closes the dialog in every case.
        /// </summary>
        protected void OnBtnCloseWindowClicked(XDctrButtonWT sender)
        {
            if (!string.IsNullOrEmpty(pathImportedSkinPath) && IsUnderSkins(System.IO.Path.Combine(Constant.PathSkins, pathImportedSkinPath)))
            {
                try
                {
                    Directory.Delete(System.IO.Path.Combine(Constant.PathSkins, pathImportedSkinPath), recursive: true);
                }
                catch (UnauthorizedAccessException exception)
                {
                    MessageDG.ShowError(ParentWindow, Constant.ApplicationName, exception.Message);
                }
                catch (IOException exception)
                {
                    MessageDG.ShowError(ParentWindow, Constant.ApplicationName, exception.Message);
                }
            }

            CloseWindow();
        }

        /// <summary>
        /// Keeps the extracted files and only closes, so the skins window that is opened again
        /// includes the imported skin folder.
        /// </summary>
        protected void OnBtnAddSkinClicked(XDctrButtonWT sender)
        {
            CloseWindow();
        }

        /// <summary>
        /// Example: with skins root R, the entry dark/skin.cfg resolves under R/ and passes, while
        /// ../x resolves outside it and fails. The root itself also fails, because the trimmed path
        /// lacks the trailing separator that the prefix has.
        /// </summary>
        private static bool IsUnderSkins(string path)
        {
            string root = System.IO.Path.GetFullPath(Constant.PathSkins).TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            string full = System.IO.Path.GetFullPath(path).TrimEnd(System.IO.Path.DirectorySeparatorChar);
            return full.StartsWith(root, StringComparison.Ordinal);
        }

        /// <summary>
        /// The owner is read before Destroy, then a new modal XDSkinsUI is created over that owner
        /// in place of the one destroyed.
        /// </summary>
        private void CloseWindow()
        {
            global::Gtk.Window parentWindow = ParentWindow.ParentWindow;
            ParentWindow.Destroy();
            Destroy();
            XDSkinsUI xDSkinsUI = new XDSkinsUI(parentWindow);
            xDSkinsUI.Modal = true;
            xDSkinsUI.ShowAll();
        }
    }
}
