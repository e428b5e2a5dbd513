/*
 * WinForms control that hosts Windows Shell preview handlers. Opening a file first unloads the
 * previous preview. It then looks up the handler's CLSID in the registry by extension and creates
 * the COM object only when that CLSID differs from the last one. It initializes the handler by
 * file, stream or shell item, then parents it to this control's window and renders it. When there
 * is nothing to show, a message is painted centered instead, and setting ErrorMessage repaints. A
 * resize passes the client rectangle on to the handler, and disposal unloads and releases the COM
 * object.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using System.Drawing;
using Microsoft.Win32;



namespace RalnoRa.GC.Utils.PreviewFile
{
    public class PreviewHandlerHost : Control
    {
        /// <summary>
        /// PreserveSig false turns a failing HRESULT into an exception, and IidParameterIndex 2
        /// makes the returned interface the one named by riid.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
        private static extern void SHCreateItemFromParsingName(
            [In, MarshalAs(UnmanagedType.LPWStr)] string pszPath,
            // The following parameter is not used - binding context.
            [In] IntPtr pbc,
            [In, MarshalAs(UnmanagedType.LPStruct)] Guid riid,
            [Out, MarshalAs(UnmanagedType.Interface, IidParameterIndex = 2)] out IShellItem ppv);


        /// <summary>
        /// Setting the name opens the file at once, and the result of Open is discarded. The
        /// backing field is static, so it is shared by every instance, and the getter returns the
        /// last name set on any host.
        /// </summary>
        public string FileName 
        {
            get { return _FileName; }
            set 
            { 
                _FileName = value;
                this.Open(_FileName);
            }
        }

        static string _FileName;


        /// <summary>
        /// Passed as riid so that SHCreateItemFromParsingName returns an IShellItem.
        /// </summary>
        internal const string GUID_ISHELLITEM = "43826d1e-e718-42ee-bc55-a1e261c37bfe";
        /// <summary>
        /// The live handler and its CLSID are kept together, so opening files of the same type one
        /// after another reuses a single COM object.
        /// </summary>
        private object mCurrentPreviewHandler;
        private Guid mCurrentPreviewHandlerGUID;
        /// <summary>
        /// The stream opened for, or handed to, an IInitializeWithStream handler. It is closed by
        /// UnloadPreviewHandler.
        /// </summary>
        private Stream mCurrentPreviewHandlerStream;

        private string mErrorMessage;
        /// <summary>
        /// Each assignment calls Invalidate so OnPaint redraws the text; an empty string means
        /// nothing is drawn.
        /// </summary>
        private string ErrorMessage
        {
            get { return mErrorMessage; }
            set
            {
                mErrorMessage = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// The attribute only informs the designer; the constructor starts with fully transparent
        /// white.
        /// </summary>
        [System.ComponentModel.DefaultValue("White")]
        public override System.Drawing.Color BackColor
        {
            get
            {
                return base.BackColor;
            }
            set
            {
                base.BackColor = value;
            }
        }

        public PreviewHandlerHost()
        {
            // The transparency style must be set before the alpha-0 color below, because WinForms
            // rejects a transparent BackColor without it. UserPaint lets OnPaint draw the message.
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            SetStyle(ControlStyles.UserPaint, true);
            mCurrentPreviewHandlerGUID = Guid.Empty;
            BackColor = Color.FromArgb(0, Color.White);
            ErrorMessage = "Nenhum ficheiro selecionado";
        }

        /// <summary>
        /// Unloads first so that any open stream is closed. It then drops the COM object with
        /// FinalReleaseComObject and forces a garbage collection.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            this.UnloadPreviewHandler();
            if (mCurrentPreviewHandler != null)
            {
                Marshal.FinalReleaseComObject(mCurrentPreviewHandler);
                mCurrentPreviewHandler = null;
                System.GC.Collect();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Looks for the preview-handler shellex subkey under the extension key first. If it is
        /// missing, it tries the same subkey under the file type named by that key's default value.
        /// The subkey's default value is the CLSID. Example: for "a.xyz", ".xyz\shellex\{...}" is
        /// tried first; if that is absent and ".xyz" names type T, then "T\shellex\{...}" is tried.
        /// Guid.Empty means none was found. A value that does not parse as a GUID throws
        /// FormatException, and Open calls this lookup outside its try.
        /// </summary>
        private Guid GetPreviewHandlerGUID(string filename)
        {
            RegistryKey rkRoot = Registry.ClassesRoot;
            RegistryKey rk = rkRoot.OpenSubKey(Path.GetExtension(filename));

            if (rk != null)
            {
                // Are there "Preview Handlers" registered for this file extension?
                RegistryKey rkPreviewHandler = rk.OpenSubKey(@"shellex\{8895b1c6-b41f-4c1c-a562-0d564250836f}");
                if (rkPreviewHandler != null)
                {
                    return new Guid(Convert.ToString(rkPreviewHandler.GetValue(null)));
                }
                else
                {
                    // If not then the is there a "Preview Handler" registered for this file type?
                    string fileType = Convert.ToString(rk.GetValue(null));
                    if (fileType != null)
                    {
                        rkPreviewHandler = rkRoot.OpenSubKey(fileType + @"\shellex\{8895b1c6-b41f-4c1c-a562-0d564250836f}");
                        if (rkPreviewHandler != null)
                        {
                            return new Guid(Convert.ToString(rkPreviewHandler.GetValue(null)));
                        }
                    }
                }
            }
            // there is no preview handler for this file.
            return Guid.Empty;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            if (mErrorMessage != "")
            {
                // The text is centered both ways and cut with an ellipsis when it does not fit.
                TextRenderer.DrawText(
                    e.Graphics,
                    mErrorMessage,
                    this.Font,
                    this.ClientRectangle,
                    this.ForeColor,
                    TextFormatFlags.EndEllipsis | TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Keeps the handler's window sized to the client area; with no handler loaded this
            // does nothing.
            if (mCurrentPreviewHandler is IPreviewHandler)
            {
                Rectangle rect = this.ClientRectangle;
                ((IPreviewHandler)mCurrentPreviewHandler).SetRect(ref rect);
            }
        }

        /// <summary>
        /// Returns true only when the handler is an IPreviewHandler and DoPreview returned. The
        /// other paths set a message, or leave it empty, and return false.
        /// </summary>
        public bool Open(string filename)
        {
            // Unloading first releases the previous preview and closes its stream, even if this
            // open then fails.
            this.UnloadPreviewHandler();
            
            if (string.IsNullOrEmpty(filename))
            {
                this.ErrorMessage = "Nenhum ficheiro selecionado";
                return false;
            }

            Guid guid = this.GetPreviewHandlerGUID(filename);

            // The message is cleared so that nothing is painted over the handler's window while it
            // renders.
            this.ErrorMessage = "";

            if (guid != Guid.Empty)
            {
                try
                {
                    // A matching CLSID reuses the existing object and skips creation; otherwise
                    // the old object is released before the new one is made.
                    if (guid != mCurrentPreviewHandlerGUID)
                    {
                        mCurrentPreviewHandlerGUID = guid;
                        if (mCurrentPreviewHandler != null)
                        {
                            Marshal.FinalReleaseComObject(mCurrentPreviewHandler);
                        }
                        Type t = Type.GetTypeFromCLSID(mCurrentPreviewHandlerGUID);
                        // If creation fails, the handler stays null, none of the branches below
                        // match, and the method returns false.
                        try
                        {
                            mCurrentPreviewHandler = Activator.CreateInstance(t);
                        }
                        catch
                        {
                            mCurrentPreviewHandler = null; //não tem preview para este tipo
                        }
                        
                    }

                    // Initialization prefers the file path, then a read-only stream, then a shell
                    // item; mode 0 asks for read access.
                    if (mCurrentPreviewHandler is IInitializeWithFile)
                    {
                        ((IInitializeWithFile)mCurrentPreviewHandler).Initialize(filename, 0);
                    }
                    else
                    {
                        if (mCurrentPreviewHandler is IInitializeWithStream)
                        {
                            if (File.Exists(filename))
                            {
                                // The opened stream is kept so that UnloadPreviewHandler closes it
                                // on the next open or on disposal. StreamWrapper adapts it for the
                                // COM call.
                                mCurrentPreviewHandlerStream =
                                    File.Open(filename, FileMode.Open, FileAccess.Read);
                                StreamWrapper sw =
                                    new StreamWrapper(mCurrentPreviewHandlerStream);
                                ((IInitializeWithStream)mCurrentPreviewHandler).Initialize(sw, 0);
                            }
                            else
                            {
                                this.ErrorMessage = "File not found.";
                            }
                        }
                        else
                        {
                            if (mCurrentPreviewHandler is IInitializeWithItem)
                            {
                                IShellItem shellItem;
                                SHCreateItemFromParsingName(filename, IntPtr.Zero,
                                    new Guid(GUID_ISHELLITEM), out shellItem);
                                ((IInitializeWithItem)mCurrentPreviewHandler).Initialize(shellItem, 0);
                            }
                        }
                    }

                    if (mCurrentPreviewHandler is IPreviewHandler)
                    {
                        // SetWindow makes this control's handle the parent of the preview, sized
                        // to the client rectangle; reading Handle creates the window if it does
                        // not exist yet.
                        Rectangle rect = ClientRectangle;
                        ((IPreviewHandler)mCurrentPreviewHandler).SetWindow(Handle, ref rect);
                        ((IPreviewHandler)mCurrentPreviewHandler).DoPreview();
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    // COM and I/O failures become the painted message instead of an exception.
                    ErrorMessage = ("Preview could not be generated.\n" + ex.Message);
                }
            }
            else
            {
                ErrorMessage = "Sem pré-visualização";
            }
            return false;
        }

        /// <summary>
        /// Follows the same flow for a stream the caller has already opened and a CLSID the caller
        /// chooses. The stream is stored, and later closed on unload, only when the handler accepts
        /// streams; otherwise it stays with the caller. Here a creation failure goes to the outer
        /// catch.
        /// </summary>
        public bool Open(Stream stream, Guid previewHandler)
        {
            this.UnloadPreviewHandler();

            if (stream == null)
            {
                this.ErrorMessage = "No file loaded.";
                return false;
            }

            this.ErrorMessage = "";

            if (previewHandler != Guid.Empty)
            {
                try
                {
                    if (previewHandler != mCurrentPreviewHandlerGUID)
                    {
                        mCurrentPreviewHandlerGUID = previewHandler;
                        if (mCurrentPreviewHandler != null)
                        {
                            Marshal.FinalReleaseComObject(mCurrentPreviewHandler);
                        }
                        Type t = Type.GetTypeFromCLSID(mCurrentPreviewHandlerGUID);
                        mCurrentPreviewHandler = Activator.CreateInstance(t);
                    }

                    if (mCurrentPreviewHandler is IInitializeWithStream)
                    {
                        this.mCurrentPreviewHandlerStream = stream;
                        StreamWrapper sw = new StreamWrapper(mCurrentPreviewHandlerStream);
                        ((IInitializeWithStream)mCurrentPreviewHandler).Initialize(sw, 0);
                    }

                    if (mCurrentPreviewHandler is IPreviewHandler)
                    {
                        Rectangle rect = ClientRectangle;
                        ((IPreviewHandler)mCurrentPreviewHandler).SetWindow(Handle, ref rect);
                        ((IPreviewHandler)mCurrentPreviewHandler).DoPreview();
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    ErrorMessage = ("Preview could not be generated.\n" + ex.Message);
                }
            }
            else
            {
                ErrorMessage = "No preview available.";
            }
            return false;
        }

        /// <summary>
        /// If Unload throws, the reference to the handler is dropped. The stream is closed either
        /// way and then cleared so it is not closed twice.
        /// </summary>
        public void UnloadPreviewHandler()
        {
            if (mCurrentPreviewHandler is IPreviewHandler)
            {
                try
                {
                    ((IPreviewHandler)this.mCurrentPreviewHandler).Unload();
                }
                catch
                {
                    this.mCurrentPreviewHandler = null; //não tem preview para este tipo
                }
            }
            if (mCurrentPreviewHandlerStream != null)
            {
                mCurrentPreviewHandlerStream.Close();
                mCurrentPreviewHandlerStream = null;
            }
        }

        

    }
}
