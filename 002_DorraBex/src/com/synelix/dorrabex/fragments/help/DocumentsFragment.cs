/*
 * Shows a table of help documents and opens the one a row names, either inside the app or in an
 * external PDF viewer. Each row click, and the service-plan dialog's callback, goes through
 * ShowPdfOrImage, which records the choice in the two static fields before deciding how to open
 * it. The plan document is treated as an image and always opens in-app; other documents open
 * in-app only when the internal PDF viewer setting is on. Because the fields are static, the last
 * choice is shared across instances until OnCreateView resets it to NONE.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using AndroidX.Core.Content;
using com.synelix.dorrabex.core;
using com.synelix.dorrabex.fragments.dialogs;
using com.synelix.dorrabex.fragments.sitestatus;
using com.synelix.dorrabex.uihandler;
using DorraBex.enums;
using DorraBex.objects;
using System;

namespace com.synelix.dorrabex.fragments.help
{
    public class DocumentsFragment : ServtoothFragment, ViewPagerAdapter.IViewPagerFragmnent
    {
        /// <summary>
        /// Shared between instances and visible elsewhere in the assembly; written by
        /// ShowPdfOrImage and reset to NONE whenever this page's view is created.
        /// </summary>
        internal static HelpDocument ACTIVE_DOCUMENT;
        /// <summary>
        /// Set together with ACTIVE_DOCUMENT: IMAGE for the plan document, PDF for any other.
        /// </summary>
        internal static HelpDocumentMode ACTIVE_DOCUMENT_MODE;

        public DocumentsFragment() : base()
        {
        }

        #region overridden methods

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.page_documents_table_view, container, false);

            DocumentsFragment.ACTIVE_DOCUMENT = HelpDocument.NONE;

            InitOnClicks(view);

            return view;
        }

        private void InitOnClicks(View view)
        {
            AddOnClickToElement(view, Resource.Id.documentation_pcm, HelpDocument.MANUAL_PCM);
            AddOnClickToElement(view, Resource.Id.extra_cinfiguration_plan, HelpDocument.PLAN);

            // The service plan row does not open a document directly; it shows a chooser dialog
            // that reports back through ChooseServicePlanFragmentCallBack.
            view.FindViewById(Resource.Id.service_msp).Click += (sender, e) =>
            {
                // ParentFragmentManager is only usable while the fragment is attached, so clicks
                // arriving after detachment are ignored.
                if (IsAdded)
                {
                    ChooseServicePlanFragment.Show(ParentFragmentManager, this);
                }
            };
        }

        /// <summary>
        /// Binds a row to a fixed document; the document value is captured by the click handler
        /// when the row is set up.
        /// </summary>
        private void AddOnClickToElement(View view, int rowId, HelpDocument document)
        {
            view.FindViewById(rowId).Click += (sender, e) =>
            {
                ShowPdfOrImage(document);
            };
        }

        private void ShowPdfOrImage(HelpDocument document)
        {
            ServtoothCore core = this.Core;

            ServtoothSettings settings = core.DataHandler.GetSettings();

            ACTIVE_DOCUMENT = document;

            if (document != HelpDocument.PLAN) 
            { 
                ACTIVE_DOCUMENT_MODE = HelpDocumentMode.PDF; 
            }
            else 
            { 
                ACTIVE_DOCUMENT_MODE = HelpDocumentMode.IMAGE; 
            }

            // Images have no external-viewer path, so the setting only matters for PDFs. Example:
            // MANUAL_PCM with UseInternalPdfViewer false goes to OpenPdfExternally, while PLAN
            // with the same setting navigates in-app.
            if (settings.UseInternalPdfViewer || ACTIVE_DOCUMENT_MODE == HelpDocumentMode.IMAGE)
            {
                core.NavigateTo(ServtoothCore.NAV_DOCUMENTS_SUB);
            }
            else
            {
                OpenPdfExternally();
            }
        }

        /// <summary>
        /// Uses a throwaway DocumentsSubFragment only to run its external-open logic; on a false
        /// result an error dialog about a missing PDF viewer is shown, if the fragment is still
        /// attached.
        /// </summary>
        private void OpenPdfExternally()
        {
            DocumentsSubFragment tmpSubFragment = new DocumentsSubFragment();
            if (!tmpSubFragment.OpenPdfExternally(Context, false))
            {
                if (IsAdded)
                {
                    CommonAlertDialog.Show(ParentFragmentManager, Resource.String.title_error, GetString(Resource.String.error_no_pdf_viewer_installed));
                }
            }
        }

        #endregion overridden methods

        #region abstract methods

        /// <summary>
        /// Returns flag for the navigation map, which defines 
        /// which view should be active when user presses the back button.
        /// </summary>
        /// <returns>flag</returns>
        internal override int GetNavRuleOfPage()
        {
            return ServtoothCore.NAV_DOCUMENTS;
        }

        /// <summary>
        /// Fills the action bar title with name of the page.
        /// </summary>
        /// <param name="c">the context of the view</param>
        /// <returns>title as string</returns>
        internal override string GetTitleForPage(Context c)
        {
            return c.GetString(Resource.String.page_manuals_title);
        }

        #endregion abstract methods

        /// <summary>
        /// NONE means the dialog closed without a choice, so nothing is opened.
        /// </summary>
        internal void ChooseServicePlanFragmentCallBack(HelpDocument chosenDocument)
        {
            if (chosenDocument != HelpDocument.NONE)
            {
                ShowPdfOrImage(chosenDocument);
            }
        }

        public ServtoothFragment GetNewInstance()
        {
            return new DocumentsFragment();
        }
    }
}
