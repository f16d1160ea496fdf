/*
 * Shows the privacy statement and records the user's acceptance. With the internal viewer setting,
 * the base PDF fragment renders the file, and a successful render counts as viewing it. Otherwise
 * a panel with a button opens the file externally, which also counts as viewing. Viewing stores a
 * placeholder version so the accept button appears; accepting stores version "4", saves the
 * settings and goes to the start page.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using com.synelix.dorrabex.core;
using com.synelix.dorrabex.core.helper;
using com.synelix.dorrabex.uihandler;
using DorraBex.enums;
using DorraBex.objects;

namespace com.synelix.dorrabex.fragments.help
{
    public class PrivacyFragment : ServtoothPdfFragment, ViewPagerAdapter.IViewPagerFragmnent{
        
        /// <summary>
        /// The language placeholder is replaced by the first two characters of the current locale,
        /// e.g. "en-US" gives "privacy_en.pdf".
        /// </summary>
        private const string PRIVACY_FILE_NAME = "privacy_##language##.pdf";
        private const string LANGUAGE_PLACHOLDER = "##language##";
        /// <summary>
        /// Stored in AcceptedVersionOfPrivacy once the PDF has been viewed but not yet accepted;
        /// the accept button is shown only for this value.
        /// </summary>
        private const string PRIVACY_VIEWED_PROOF_STUB = "-1";

        /// <summary>
        /// Read once in the constructor; every later change is saved through UpdateSettings with
        /// this same object.
        /// </summary>
        private readonly ServtoothSettings _settings;
        
        public PrivacyFragment()
        {
            _settings = Core.DataHandler.GetSettings();
            
            _activeDocument = HelpDocument.PRIVACY;
            ACTIVE_LAYOUT_ID = Resource.Layout.fragment_help_privacy;
            if (_settings.UseInternalPdfViewer)
            {
                _activeDocumentMode = HelpDocumentMode.PDF;    
            }
            else
            {
                _activeDocumentMode = HelpDocumentMode.NONE;
            }
        }
        
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Routes render results to OnPdfRendered; it is assigned before the base view is
            // built.
            PdfRendered = new Action<bool>(OnPdfRendered);

            View view;
            if (_settings.UseInternalPdfViewer)
            {
                view = base.OnCreateView(inflater, container, savedInstanceState);
            }
            else
            {
                view = inflater.Inflate(ACTIVE_LAYOUT_ID, container, false);   
                
                // In external mode the float panel with the open button replaces the PDF view.
                ShowElement(view, Resource.Id.panel_float_wrapper);
                HideElement(view, Resource.Id.pdf_view);
            }
            
            InitOnClickListener(view);
            
            return view;
        }

        public override void OnResume()
        {
            // Refreshes the button before the base resume runs, picking up a view proof recorded
            // while no view existed.
            UpdateAcceptButtonState();
            
            base.OnResume();
        }

        private void InitOnClickListener(View view)
        {
            var openPdfExternallyBtn = (Button)view.FindViewById(Resource.Id.open_pdf_externally_btn);
            var acceptPrivacy = (Button)view.FindViewById(Resource.Id.accept_privacy);

            if (!_settings.UseInternalPdfViewer)
            {
                // The external button is wired only in external mode; the accept button is wired
                // in both modes.
                openPdfExternallyBtn.Click += OpenPdfExternallyBtn_Click;
            }
                
            acceptPrivacy.Click += AcceptPrivacyBtn_Click;
        }

        private void OpenPdfExternallyBtn_Click(object sender, EventArgs e)
        {
            OpenPdfExternally(Context, true);
            GotViewProof();
        }
        
        private void AcceptPrivacyBtn_Click(object sender, EventArgs e)
        {
            // Accepting overwrites any view proof with the accepted version.
            _settings.AcceptedVersionOfPrivacy = "4";
            Core.DataHandler.UpdateSettings(_settings);
            NavigateOnAccept();
        }

        /// <summary>
        /// Subclasses may override this to choose a different destination after acceptance.
        /// </summary>
        protected virtual void NavigateOnAccept()
        {
            Core.NavigateTo(ServtoothCore.NAV_START);
        }

        private void OnPdfRendered(bool isRendered)
        {
            if (isRendered)
            {
                GotViewProof();
            }
        }

        private void GotViewProof()
        {
            // Viewing again never turns an accepted version back into the placeholder.
            if ("4".Equals(_settings.AcceptedVersionOfPrivacy))
            {
                return;
            }
            
            _settings.AcceptedVersionOfPrivacy = PRIVACY_VIEWED_PROOF_STUB;
            Core.DataHandler.UpdateSettings(_settings);
            UpdateAcceptButtonState();
        }

        private void UpdateAcceptButtonState()
        {
            if (View == null)
            {
                // rendered while the view is still being created: OnResume shows the state
                return;
            }

            var acceptedVersion = _settings.AcceptedVersionOfPrivacy;
            // Accept is shown only while the stored value is exactly the placeholder; null, "4" or
            // any other value hides it.
            if (acceptedVersion != null && acceptedVersion.Equals(PRIVACY_VIEWED_PROOF_STUB) && !acceptedVersion.Equals("4"))
            {
                ShowElement(View, Resource.Id.accept_privacy);
            }
            else
            {
                HideElement(View, Resource.Id.accept_privacy);
            }
        }
        
        public override (bool, string) GetPdfNameToBeOpened(Context c)
        {
            var resLocale = Context.GetString(Resource.String.current_locale);
            
            // Only the privacy document has a name here; any other document gives (false, null).
            // The false flag matches the bundled documents in DocumentsSubFragment, not the
            // downloaded manuals.
            if (_activeDocument != HelpDocument.PRIVACY)
            {
                return (false, null);
            }
            
            return (false, PRIVACY_FILE_NAME.Replace(LANGUAGE_PLACHOLDER, resLocale[..2]));
        }

        public ServtoothFragment GetNewInstance()
        {
            return new PrivacyFragment();
        }

        public override bool IsPartOfTabGroup()
        {
            return true;
        }
    }
}
