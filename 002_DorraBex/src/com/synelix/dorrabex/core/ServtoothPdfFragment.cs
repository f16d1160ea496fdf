/*
 * Shows a help document on a page built from the subclass's ACTIVE_LAYOUT_ID layout. In IMAGE mode
 * it shows an asset bitmap in a zoomable image view; otherwise it shows a PDF in a WebView through
 * the bundled pdf.js viewer page. Subclasses name the PDF through GetPdfNameToBeOpened, whose flag
 * picks the downloaded-manuals directory or the app's files directory. InitPdfFile copies a
 * bundled PDF from the assets into the files directory before the viewer or an external app opens
 * it. _pdfRendered stops a second viewer load until OnPause resets it, and OpenPdfExternally hands
 * the same file to another app through a FileProvider URI.
 */
using Android.Content;
using Android.Graphics.Pdf;
using Android.Net;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidX.Core.Content;
using QualeVel;
using com.synelix.dorrabex.fragments.dialogs;
using com.synelix.dorrabex.helper;
using DorraBex.enums;
using Java.Nio;
using System;
using System.IO;
using System.Text;
using Uri = Android.Net.Uri;

namespace com.synelix.dorrabex.core
{
    public abstract class ServtoothPdfFragment : ServtoothFragment
    {
        private static readonly SynelixLogger LOGGER = new SynelixLogger(typeof(ServtoothPdfFragment));

        /// <summary>
        /// Selects the page title. When the saved state names a document, this field is restored
        /// from that name.
        /// </summary>
        internal HelpDocument _activeDocument;
        internal HelpDocumentMode _activeDocumentMode;
        /// <summary>
        /// Must name a layout that contains both pdf_fragment_image and pdf_fragment_webview,
        /// because OnCreateView shows and hides both views.
        /// </summary>
        protected int ACTIVE_LAYOUT_ID;

        private const string STATE_CURRENT_DOCUMENT = "current_document";
        private ZoomableImageView _mImageView;
        private bool _pdfRendered;

        /// <summary>
        /// Invoked with true right after LoadUrl has been issued, not after the viewer has finished
        /// loading.
        /// </summary>
        protected Action<bool> PdfRendered;

        /// <summary>
        /// Item1 true means Item2 is a file in the downloaded-manuals directory. False means Item2
        /// is a bundled asset copied into FilesDir. A null Item2 makes InitPdfFile return false.
        /// </summary>
        public abstract (bool, string) GetPdfNameToBeOpened(Context c);

        public abstract bool IsPartOfTabGroup();

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View rootView = inflater.Inflate(ACTIVE_LAYOUT_ID, container, false);
            _mImageView = rootView.FindViewById<ZoomableImageView>(Resource.Id.pdf_fragment_image);

            // The document is parsed by enum member name, and the mode is forced to PDF, so a page
            // saved in IMAGE mode comes back as a PDF page.
            if (savedInstanceState != null && savedInstanceState.GetString(STATE_CURRENT_DOCUMENT) != null)
            {
                _activeDocument = (HelpDocument)Enum.Parse(typeof(HelpDocument), savedInstanceState.GetString(STATE_CURRENT_DOCUMENT));
                _activeDocumentMode = HelpDocumentMode.PDF;
            }

            // Runs once, immediately. IMAGE mode always shows plan_pcm.bmp, whatever
            // _activeDocument is.
            Action displayRenderer = () => {
                if (_activeDocumentMode == HelpDocumentMode.IMAGE)
                {
                    ShowElement(rootView, Resource.Id.pdf_fragment_image);
                    HideElement(rootView, Resource.Id.pdf_fragment_webview);
                    _mImageView.SetImageBitmap(GetBitmapFromAsset("plan_pcm.bmp"));
                }
                else
                {
                    ShowElement(rootView, Resource.Id.pdf_fragment_webview);
                    HideElement(rootView, Resource.Id.pdf_fragment_image);

                    if (IsPartOfTabGroup())
                    {
                        StartInitOfPdfViewer(rootView);
                    }
                    else
                    {
                        // Outside a tab group the viewer is started on the main thread 100 ms
                        // later, after OnCreateView has returned the view.
                        new Handler(Looper.MainLooper).PostDelayed(() =>
                        {
                            StartInitOfPdfViewer(rootView);
                        }, 100);
                    }
                }
            };
            displayRenderer();

            return rootView;
        }

        public override void OnResume()
        {
            base.OnResume();
        }

        private void StartInitOfPdfViewer(View view)
        {
            // Both guards are needed: nothing is loaded in IMAGE mode, and a page already loaded
            // since the last OnPause is not loaded again.
            if (_activeDocumentMode == HelpDocumentMode.PDF && !_pdfRendered)
            {
                InitPdfViewer(view);
            }
        }

        public override void OnPause()
        {
            base.OnPause();
            _pdfRendered = false;
        }

        /// <summary>
        /// An IOException from InitPdfFile is logged and handled like a missing file, with an error
        /// dialog only while attached. The file path is then rebuilt from GetPdfNameToBeOpened,
        /// which must return the same result both times.
        /// </summary>
        private void InitPdfViewer(View view)
        {
            bool pdfVorhanden;
            Context context = Context;

            try
            {
                pdfVorhanden = InitPdfFile(context);
            }
            catch (Java.IO.IOException ioex)
            {
                pdfVorhanden = false;
                LOGGER.Log(ioex);
            }

            if (!pdfVorhanden)
            {
                if (IsAdded)
                {
                    CommonAlertDialog.Show(ParentFragmentManager, Resource.String.title_error, GetString(Resource.String.error_manual));
                }
                return;
            }

            var manualName = GetPdfNameToBeOpened(context);
            Java.IO.File manualFile;

            if (manualName.Item1)
            {
                manualFile = new Java.IO.File(Core.GetDownloadedManualsDir(context), manualName.Item2);
            }
            else
            {
                manualFile = new Java.IO.File(context.FilesDir, manualName.Item2);
            }

            var webView = view.FindViewById<WebView>(Resource.Id.pdf_fragment_webview);
            var webSettings = webView.Settings;
            webSettings.JavaScriptEnabled = true;
            webSettings.AllowFileAccess = true;
            webSettings.AllowFileAccessFromFileURLs = true;
            webSettings.AllowUniversalAccessFromFileURLs = true;
            webSettings.BuiltInZoomControls = false;
            webSettings.DisplayZoomControls = false;
            webView.SetWebChromeClient(new WebChromeClient());

            var webViewerPath = "file:///android_asset/pdfviewer/pdfjs/web/viewer.html?file={0}";
            var manualFilePath = "file://" + manualFile.AbsolutePath;
            var uri = string.Format(webViewerPath, manualFilePath);

            LOGGER.LogVar("uri", uri);

            webView.LoadUrl(uri);

            _pdfRendered = true;
            if (PdfRendered != null)
            {
                PdfRendered(_pdfRendered);
            }
        }

        internal override int GetNavRuleOfPage()
        {
            return ServtoothCore.NAV_DOCUMENTS_SUB;
        }

        /// <summary>
        /// Any document other than the three listed gets the default title.
        /// </summary>
        internal override string GetTitleForPage(Context c)
        {
            string title;

            switch (_activeDocument)
            {
                case HelpDocument.MANUAL_PCM:
                    title = c.GetString(Resource.String.displayed_name_passimat);
                    break;
                case HelpDocument.MANUAL_APP:
                    title = c.GetString(Resource.String.displayed_name_app);
                    break;
                case HelpDocument.PLAN:
                    title = c.GetString(Resource.String.displayed_name_base_plan);
                    break;
                default:
                    title = c.GetString(Resource.String.displayed_name_default);
                    break;
            }
            return title;
        }

        /// <summary>
        /// Checks if the addressed PDF File is already present in the internal data folder.
        /// If not it will be copied.
        /// </summary>
        /// <exception cref="Java.IO.IOException"></exception>
        internal bool InitPdfFile(Context c)
        {
            (var isExternal, var pdfName) = GetPdfNameToBeOpened(c);
            
            if (pdfName == null)
            {
                return false;
            }

            Java.IO.File manual;
            if (isExternal)
            {   
                manual = new Java.IO.File(Core.GetDownloadedManualsDir(c), pdfName);
            }
            else
            {
                manual = new Java.IO.File(c.FilesDir, pdfName);
            }

            // do not extract if file already exists, assuming this is the newest version of the manual
            if (manual.Exists())
            {
                return true;
            } else
            {
                if (!isExternal)
                {
                    Stream input = null;
                    Java.IO.OutputStream output = null;

                    try
                    {
                        // Android's AssetManager.OpenFd works only for assets stored uncompressed
                        // in the package.
                        input = c.Assets.OpenFd(pdfName).CreateInputStream();
                        output = new Java.IO.FileOutputStream(manual);

                        int read;
                        byte[] bytes = new byte[1024];

                        // The file is copied in 1024-byte chunks until Read returns 0 at end of
                        // stream, and each write uses only the bytes actually read.
                        while ((read = input.Read(bytes, 0, bytes.Length)) != 0)
                        {
                            output.Write(bytes, 0, read);
                        }

                        output.Flush();
                    }
                    catch (Exception)
                    {
                        // no half-copied manual may stay behind: the next check would take it as complete
                        manual.Delete();
                        // The rethrow keeps the original exception for callers, which handle
                        // IOException.
                        throw;
                    }
                    finally
                    {
                        // Each close is wrapped on its own, so a failing close neither skips the
                        // other close nor hides the result or the rethrown exception.
                        try 
                        {
                            if (output != null) { output.Close(); }
                        } catch(Exception) {}

                        try
                        {
                            if (input != null) { input.Close(); }
                        } catch (Exception) { }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// A failure to open the asset is logged and not thrown, and the stream is closed after
        /// decoding.
        /// </summary>
        private Android.Graphics.Bitmap GetBitmapFromAsset(string strName)
        {
            Android.Content.Res.AssetManager assetManager = Context.Assets;
            Stream istr = null;

            try
            {
                istr = assetManager.Open(strName);
            }
            catch (Exception ex)
            {
                LOGGER.Log(ex);
            }

            Android.Graphics.Bitmap bitmap = Android.Graphics.BitmapFactory.DecodeStream(istr);
            istr?.Close();
            return bitmap;
        }

        /// <summary>
        /// Returns false when the file is unavailable, showing the dialog only if showError is set
        /// and the page is attached. It returns true once the intent has been handed to
        /// UpdateShareIntent and StartShare, which does not mean an app has opened it.
        /// </summary>
        internal bool OpenPdfExternally(Context c, bool showError)
        {
            bool pdfVorhanden;

            try
            {
                pdfVorhanden = InitPdfFile(c);
            }
            catch (Java.IO.IOException)
            {
                pdfVorhanden = false;
            }

            if (!pdfVorhanden)
            {
                if (showError && IsAdded)
                {
                    CommonAlertDialog.Show(ParentFragmentManager, Resource.String.title_error, GetString(Resource.String.error_manual));
                }
                return false;
            }

            (var isExternal, var pdfName) = GetPdfNameToBeOpened(c);

            Java.IO.File manual;
            if (isExternal)
            {
                manual = new Java.IO.File(Core.GetDownloadedManualsDir(c), pdfName);
            }
            else
            {
                manual = new Java.IO.File(c.FilesDir, pdfName);
            }

            // Android's FileProvider needs this authority to match a provider declared in the
            // manifest, and the file's directory to be covered by that provider's paths.
            Uri path = FileProvider.GetUriForFile(c, "com.synelix.dorrabex.fileprovider", manual);

            Intent shareIntent = new Intent();
            shareIntent.SetAction(Intent.ActionView);

            shareIntent.SetDataAndType(path, c.ContentResolver.GetType(path));
            shareIntent.PutExtra(Intent.ExtraStream, path);
            // GrantReadUriPermission lets the receiving app read the content URI without access to
            // the file path itself.
            shareIntent.SetFlags(ActivityFlags.GrantReadUriPermission);

            UpdateShareIntent(shareIntent);

            StartShare();

            return true;
        }
    }
}
