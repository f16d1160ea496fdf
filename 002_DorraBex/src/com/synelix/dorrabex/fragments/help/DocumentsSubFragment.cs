/*
 * Displays one help document chosen earlier in the documents list. The constructor copies the
 * static active document and mode from DocumentsFragment. GetPdfNameToBeOpened maps that document
 * to a file name plus a flag saying whether to read it from the downloaded-manuals directory. The
 * two manuals are searched on disk by type and language; every other document has a fixed file
 * name. The options menu and command bar offer only opening the PDF in an external viewer.
 */
using System;
using Android.Content;
using Android.Views;
using com.synelix.dorrabex.core;
using com.synelix.dorrabex.core.helper;
using DorraBex.enums;
using AndroidJavaIO = Java.IO;

namespace com.synelix.dorrabex.fragments.help
{
    public class DocumentsSubFragment : ServtoothPdfFragment
    {
        public DocumentsSubFragment()
        {
            // Read at construction, so DocumentsFragment must set the document before this
            // fragment is created.
            _activeDocument = DocumentsFragment.ACTIVE_DOCUMENT;
            _activeDocumentMode = DocumentsFragment.ACTIVE_DOCUMENT_MODE;
            ACTIVE_LAYOUT_ID = Resource.Layout.fragment_help_documents_sub;
        }
        
        public override bool OnOptionsItemSelected(int itemId)
        {
            if (itemId == Resource.Id.action_open_in_external_viewer)
            {
                OpenPdfExternally(Context, true);
                return true;
            }

            return base.OnOptionsItemSelected(itemId);
        }
        
        /// <summary>
        /// Returns (true, name) for the two manuals, where name is null when no downloaded file
        /// matches. Plans return (false, fixed name), and any document not listed returns (false,
        /// null).
        /// </summary>
        public override (bool, string) GetPdfNameToBeOpened(Context c)
        {
            bool useInternalDocDir = false;
            string fileName = null;
            switch (_activeDocument)
            {
                case HelpDocument.MANUAL_PCM:
                    fileName = FindDownloadedFile(HelpDocument.MANUAL_PCM, c);
                    useInternalDocDir = true;
                    break;
                case HelpDocument.MANUAL_APP:
                    fileName = FindDownloadedFile(HelpDocument.MANUAL_APP, c);
                    useInternalDocDir = true;
                    break;
                case HelpDocument.COMPRESSOR:
                    fileName = "plan_compressor.pdf";
                    break;
                case HelpDocument.CONTROLLER_DELIMITER_PUMP_ONE:
                    fileName = "plan_controller_delimitter_pump_one.pdf";
                    break;
                case HelpDocument.CONTROLLER_DELIMITER_PUMP_TWO:
                    fileName = "plan_controller_delimitter_pump_two.pdf";
                    break;
                case HelpDocument.ENGINE_PROTECTION_PUMP_ONE:
                    fileName = "plan_engine_protection_pump_one.pdf";
                    break;
                case HelpDocument.ENGINE_PROTECTION_PUMP_TWO:
                    fileName = "plan_engine_protection_pump_two.pdf";
                    break;
                case HelpDocument.FLOAT_LEVEL_ONE:
                    fileName = "plan_float_one.pdf";
                    break;
                case HelpDocument.FLOAT_LEVEL_TWO:
                    fileName = "plan_float_two.pdf";
                    break;
                case HelpDocument.FLOAT_LEVEL_THREE:
                    fileName = "plan_float_three.pdf";
                    break;
                case HelpDocument.FLOAT_ALARM:
                    fileName = "plan_float_high_water.pdf";
                    break;
                case HelpDocument.FOUR_TWENTY_MA:
                    fileName = "plan_four_twenty_ma.pdf";
                    break;
                case HelpDocument.RELAY_ALARM:
                    fileName = "plan_relay_alarm.pdf";
                    break;
                case HelpDocument.RELAY_PUMP_ONE:
                    fileName = "plan_relay_pump_one.pdf";
                    break;
                case HelpDocument.RELAY_PUMP_TWO:
                    fileName = "plan_relay_pump_two.pdf";
                    break;
                case HelpDocument.REMOTE_INPUT:
                    fileName = "plan_remote.pdf";
                    break;
            }

            return (useInternalDocDir, fileName);
        }

        private string FindDownloadedFile(HelpDocument helpDocument, Context c)
        {
            string foundFileName = null;
            string filterType;
            
            // Builds a language marker from the first two characters of the current locale string,
            // e.g. "de-DE" gives "_de_". The string needs at least two characters.
            var resLocale = "_" + c.GetString(Resource.String.current_locale)[..2] + "_";

            switch (helpDocument)
            {
                case HelpDocument.MANUAL_APP:
                    filterType = "manual_dorrabex";
                    break;
                case HelpDocument.MANUAL_PCM:
                    filterType = "manual_pcm";
                    break;
                // Only the two manuals are searched in the download directory; any other document
                // returns null.
                default:
                    return null;
            }

            // The using declaration disposes the Java file object when the method returns.
            using var internalManualDir = Core.GetDownloadedManualsDir(c);

            AndroidJavaIO.IFileFilter manualsFilter = new UpdateDocumentsFileFilter();

            // A file matches when its lower-cased name contains both the type and the language
            // marker, e.g. "manual_pcm_de_2.pdf" for the PCM manual under "_de_". The first match
            // in listing order wins, and the name is returned in its original case.
            foreach (var file in internalManualDir.ListFiles(manualsFilter))
            {
                var fileName = file.Name?.ToLower();
                if (fileName == null)
                {
                    continue;
                }
                
                if (fileName.Contains(filterType) && fileName.Contains(resLocale))
                {
                    foundFileName = file.Name;
                    break;
                }
            }

            return foundFileName;
        }
        
        public override bool IsPartOfTabGroup()
        {
            return false;
        }

        internal override CommandBarAction[] RequiredActions()
        {
            // The only command bar action on this page is opening the PDF externally, which
            // OnOptionsItemSelected handles.
            return new[] { CommandBarAction.OpenPdfExternally };
        }
    }
}
