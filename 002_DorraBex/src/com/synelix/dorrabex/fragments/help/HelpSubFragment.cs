/*
 * Shows the detail page for the help row stored in HelpFragment.ACTIVE_HELP_ROW. Ordinary rows
 * inflate one shared layout and get a title and text chosen by the row's view id. The version row
 * fills a template with the installed package's version name and code. Row 032 uses its own layout
 * with an image whose taps are counted; enough taps switch on the internal test site in the stored
 * settings and hide the image. With no row stored, the fragment navigates back to the help list.
 */
using System;
using System.Text;
using Android.Content;
using Android.Content.PM;
using Android.Text;
using Android.Text.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content.PM;
using com.synelix.dorrabex.core;
using SynelixLogger = QualeVel.SynelixLogger;

namespace com.synelix.dorrabex.fragments.help
{
  public class HelpSubFragment : ServtoothFragment
  {
    private static readonly SynelixLogger LOGGER = new SynelixLogger(typeof(HelpSubFragment));
    
    public HelpSubFragment()
    {
      // Counts taps on the image of row 032; the count is also reset whenever that layout is
      // built.
      _clickCount = 0;
    }

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
        Android.OS.Bundle savedInstanceState)
    {
      // A plain layout is still returned while the navigation back to the list takes place.
      if (!HelpFragment.ACTIVE_HELP_ROW.HasValue)
      {
        Core.NavigateTo(ServtoothCore.NAV_HELP);
        return inflater.Inflate(Resource.Layout.fragment_help_sub_screen, container, false);
      }

      View view;
      // Row 032 bypasses InitHeader and InitText; GetTitleForPage supplies its title instead.
      if (HelpFragment.ACTIVE_HELP_ROW == Resource.Id.help_row032)
      {
        view = InitHelpSubDevBy(inflater, container);
      }
      else
      {
        view = inflater.Inflate(Resource.Layout.fragment_help_sub_screen, container, false);
        InitHeader(view, HelpFragment.ACTIVE_HELP_ROW.Value);
        InitText(view, HelpFragment.ACTIVE_HELP_ROW.Value);
      }

      return view;
    }

    private void InitHeader(View view, int activeRow)
    {
      var textView = (TextView)view.FindViewById(Resource.Id.help_title);
      // A missing title view leaves the page untitled rather than failing.
      if (textView == null)
      {
          return;
      }
      
      int resId;
        
      // Each help_rowNNN maps to help_sub_title_NNN, except the version row, which reuses the
      // version label string. Unknown ids keep the layout's own title.
      switch(activeRow)
      {
        case Resource.Id.help_row001:
            resId = Resource.String.help_sub_title_001;
            break;
        case Resource.Id.help_row002:
            resId = Resource.String.help_sub_title_002;
            break;
        case Resource.Id.help_row003:
            resId = Resource.String.help_sub_title_003;
            break;
        case Resource.Id.help_row004:
            resId = Resource.String.help_sub_title_004;
            break;
        case Resource.Id.help_row005:
            resId = Resource.String.help_sub_title_005;
            break;
        case Resource.Id.help_row006:
            resId = Resource.String.help_sub_title_006;
            break;
        case Resource.Id.help_row007:
            resId = Resource.String.help_sub_title_007;
            break;
        case Resource.Id.help_row008:
            resId = Resource.String.help_sub_title_008;
            break;
        case Resource.Id.help_row009:
            resId = Resource.String.help_sub_title_009;
            break;
        case Resource.Id.help_row010:
            resId = Resource.String.help_sub_title_010;
            break;
        case Resource.Id.help_row011:
            resId = Resource.String.help_sub_title_011;
            break;
        case Resource.Id.help_row012:
            resId = Resource.String.help_sub_title_012;
            break;
        case Resource.Id.help_row013:
            resId = Resource.String.help_sub_title_013;
            break;
        case Resource.Id.help_row014:
            resId = Resource.String.help_sub_title_014;
            break;
        case Resource.Id.help_row015:
            resId = Resource.String.help_sub_title_015;
            break;
        case Resource.Id.help_row016:
            resId = Resource.String.help_sub_title_016;
            break;
        case Resource.Id.help_row017:
            resId = Resource.String.help_sub_title_017;
            break;
        case Resource.Id.help_row018:
            resId = Resource.String.help_sub_title_018;
            break;
        case Resource.Id.help_row019:
            resId = Resource.String.help_sub_title_019;
            break;
        case Resource.Id.help_row020:
            resId = Resource.String.help_sub_title_020;
            break;
        case Resource.Id.help_row021:
            resId = Resource.String.help_sub_title_021;
            break;
        case Resource.Id.help_row022:
            resId = Resource.String.help_sub_title_022;
            break;
        case Resource.Id.help_row023:
            resId = Resource.String.help_sub_title_023;
            break;
        case Resource.Id.help_row024:
            resId = Resource.String.help_sub_title_024;
            break;
        case Resource.Id.help_row025:
            resId = Resource.String.help_sub_title_025;
            break;
        case Resource.Id.help_row026:
            resId = Resource.String.help_sub_title_026;
            break;
        case Resource.Id.help_row027:
            resId = Resource.String.help_sub_title_027;
            break;
        case Resource.Id.help_row028:
            resId = Resource.String.help_sub_title_028;
            break;
        case Resource.Id.help_row029:
            resId = Resource.String.help_sub_title_029;
            break;
        case Resource.Id.help_row030:
            resId = Resource.String.help_sub_title_030;
            break;
        case Resource.Id.help_row031:
            resId = Resource.String.help_sub_title_031;
            break;
        case Resource.Id.help_row033:
            resId = Resource.String.help_sub_title_033;
            break;
        case Resource.Id.help_row034:
            resId = Resource.String.help_sub_title_034;
            break;
        case Resource.Id.help_row_version_info:
            resId = Resource.String.help_sub_data_version_label;
            break;
        default:
            return;
      }
      
      textView.SetText(resId);
    }

    private void InitText(View view, int activeRow)
    {
        var helpText = (TextView)view.FindViewById(Resource.Id.help_text);
        var helpDiagram = (LinearLayout)view.FindViewById(Resource.Id.help_diagram);

        // Both views must exist, or no text is set.
        if (helpText == null || helpDiagram == null)
        {
            return;
        }
        
        string s;

        // Row ids map to help_sub_data_NNN strings, and the version row builds its text at run
        // time. Row 032 and unknown ids leave the inflated text unchanged.
        switch (activeRow)
        {
            case Resource.Id.help_row001:
                s = GetString(Resource.String.help_sub_data_001);
                break;
            case Resource.Id.help_row002:
                s = GetString(Resource.String.help_sub_data_002);
                break;
            case Resource.Id.help_row003:
                s = GetString(Resource.String.help_sub_data_003);
                break;
            case Resource.Id.help_row004:
                s = GetString(Resource.String.help_sub_data_004);
                break;
            case Resource.Id.help_row005:
                s = GetString(Resource.String.help_sub_data_005);
                break;
            case Resource.Id.help_row006:
                s = GetString(Resource.String.help_sub_data_006);
                break;
            case Resource.Id.help_row007:
                s = GetString(Resource.String.help_sub_data_007);
                break;
            case Resource.Id.help_row008:
                s = GetString(Resource.String.help_sub_data_008);
                break;
            case Resource.Id.help_row009:
                s = GetString(Resource.String.help_sub_data_009);
                break;
            case Resource.Id.help_row010:
                s = GetString(Resource.String.help_sub_data_010);
                break;
            case Resource.Id.help_row011:
                s = GetString(Resource.String.help_sub_data_011);
                break;
            case Resource.Id.help_row012:
                s = GetString(Resource.String.help_sub_data_012);
                break;
            case Resource.Id.help_row013:
                s = GetString(Resource.String.help_sub_data_013);
                break;
            case Resource.Id.help_row014:
                s = GetString(Resource.String.help_sub_data_014);
                break;
            case Resource.Id.help_row015:
                s = GetString(Resource.String.help_sub_data_015);
                break;
            case Resource.Id.help_row016:
                s = GetString(Resource.String.help_sub_data_016);
                break;
            case Resource.Id.help_row017:
                s = GetString(Resource.String.help_sub_data_017);
                break;
            case Resource.Id.help_row018:
                s = GetString(Resource.String.help_sub_data_018);
                break;
            case Resource.Id.help_row019:
                s = GetString(Resource.String.help_sub_data_019);
                break;
            case Resource.Id.help_row020:
                s = GetString(Resource.String.help_sub_data_020);
                break;
            case Resource.Id.help_row021:
                s = GetString(Resource.String.help_sub_data_021);
                break;
            case Resource.Id.help_row022:
                s = GetString(Resource.String.help_sub_data_022);
                break;
            case Resource.Id.help_row023:
                s = GetString(Resource.String.help_sub_data_023);
                break;
            case Resource.Id.help_row024:
                s = GetString(Resource.String.help_sub_data_024);
                break;
            case Resource.Id.help_row025:
                s = GetString(Resource.String.help_sub_data_025);
                break;
            case Resource.Id.help_row026:
                s = GetString(Resource.String.help_sub_data_026);
                break;
            case Resource.Id.help_row027:
                s = GetString(Resource.String.help_sub_data_027);
                break;
            case Resource.Id.help_row028:
                s = GetString(Resource.String.help_sub_data_028);
                break;
            case Resource.Id.help_row029:
                s = GetString(Resource.String.help_sub_data_029);
                break;
            case Resource.Id.help_row030:
                s = GetString(Resource.String.help_sub_data_030);
                break;
            case Resource.Id.help_row031:
                s = GetString(Resource.String.help_sub_data_031);
                break;
            case Resource.Id.help_row032:
                // OnCreateView routes row 032 to InitHelpSubDevBy, so this case only applies to
                // other callers.
                return;
            case Resource.Id.help_row033:
                s = GetString(Resource.String.help_sub_data_033);
                break;
            case Resource.Id.help_row034:
                s = GetString(Resource.String.help_sub_data_034);
                break;
            case Resource.Id.help_row_version_info:
                s = InitVersion();
                break;
            default:
                return;
        }
        
        helpText.Text = s;
    }

    private string InitVersion()
    {
      try
      {
        // Flags of 0 request only the basic package info, which holds the version fields.
        PackageInfo packageInfo = Context.PackageManager.GetPackageInfo(Context.PackageName, 0);
        string versionName = packageInfo.VersionName;
        // The version code comes as a long through the compat helper, whatever the API level.
        long versionCode = PackageInfoCompat.GetLongVersionCode(packageInfo);

        
        string versionText = GetString(Resource.String.help_sub_data_version_info);
        string versionLabel = GetString(Resource.String.help_sub_data_version_label);
        // Fills the template's three placeholders. For example, label "Version", name "1.2.0" and
        // code 45 turn "##version_label##: ##version## (##build_code##)" into "Version: 1.2.0
        // (45)".
        return versionText.Replace("##version_label##", versionLabel).Replace("##version##", versionName).Replace("##build_code##", versionCode + "");
      }
      catch (PackageManager.NameNotFoundException e)
      {
          LOGGER.Log(e);
      }

      // Returned when the package lookup fails, so the text view is emptied instead of showing
      // placeholders.
      return "";
    }

    private View InitHelpSubDevBy(LayoutInflater inflater, ViewGroup container)
    {
      View view = inflater.Inflate(Resource.Layout.fragment_help_sub_dev_by_screen, container, false);

      var image = (ImageView) view.FindViewById(Resource.Id.helpSubDevByQuanobex);
      // The handler is attached to each newly inflated image and the count restarted, so taps on
      // an earlier view do not carry over.
      image.Click += QuanobexImage_Click;
      _clickCount = 0;

      return view;
    }

    private void QuanobexImage_Click(object sender, EventArgs e)
    {
      // The first ten taps only count up to 10. The eleventh takes the else branch, resets the
      // count and stores ShowInternalTestSite as true.
      if (_clickCount < 10)
      {
        _clickCount++;
      }
      else
      {
        _clickCount = 0;
        try
        {
          // Settings are read, changed and written back as a whole through the data handler. An
          // exception is logged, and if it comes before HideElement the image stays visible.
          DorraBex.objects.ServtoothSettings settings = Core.DataHandler.GetSettings();
          settings.ShowInternalTestSite = true;
          Core.DataHandler.UpdateSettings(settings);
          // Hides the image in the fragment's current view once the setting has been saved.
          HideElement(View, Resource.Id.helpSubDevByQuanobex);
        }
        catch (Exception ex)
        {
          LOGGER.Log(ex);
        }
      }
    }

    internal override int GetNavRuleOfPage()
    {
      return ServtoothCore.NAV_HELP_SUB;
    }

    internal override string GetTitleForPage(Context c)
    {
      // Row 032 takes its title from help_sub_data_032; every other row, and no row at all, shows
      // the general help title.
      if (HelpFragment.ACTIVE_HELP_ROW == Resource.Id.help_row032)
      {
        return c.GetString(Resource.String.help_sub_data_032);
      }

      return c.GetString(Resource.String.nav_help);
    }

    private int _clickCount;
  }
}
