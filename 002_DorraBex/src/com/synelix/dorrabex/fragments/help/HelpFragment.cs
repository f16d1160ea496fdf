/*
 * Lists the help topics as rows. Tapping a row stores its view id in the static ACTIVE_HELP_ROW
 * and navigates to NAV_HELP_SUB, where HelpSubFragment reads that id to choose the title and text.
 * The value is reset to null each time this list is built, so the sub page only shows a topic
 * picked since then. GetNewInstance lets the pager adapter create fresh copies of the page.
 */
using System;
using Android.Content;
using Android.Views;
using com.synelix.dorrabex.core;
using com.synelix.dorrabex.uihandler;
using DorraBex.enums;

namespace com.synelix.dorrabex.fragments.help
{
  public class HelpFragment : ServtoothFragment, ViewPagerAdapter.IViewPagerFragmnent
  {

    /// <summary>
    /// Null means no row was chosen; HelpSubFragment then sends the user back to this list.
    /// </summary>
    internal static int? ACTIVE_HELP_ROW;
    
    public HelpFragment()
    {
    }

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
        Android.OS.Bundle savedInstanceState)
    {
      View view = inflater.Inflate(Resource.Layout.fragment_help_screen, container, false);

      // Cleared on every rebuild of the list so that a stale topic is not reopened.
      ACTIVE_HELP_ROW = null;

      InitOnClicks(view);

      return view;
    }

    /// <summary>
    /// Each row gets its own listener carrying its id. Row 032 is wired last but behaves like the
    /// others here; HelpSubFragment gives it a separate layout.
    /// </summary>
    private void InitOnClicks(View view)
    {
      AddOnClickToElement(view, Resource.Id.help_row001);
      AddOnClickToElement(view, Resource.Id.help_row002);
      AddOnClickToElement(view, Resource.Id.help_row003);
      AddOnClickToElement(view, Resource.Id.help_row004);
      AddOnClickToElement(view, Resource.Id.help_row005);
      AddOnClickToElement(view, Resource.Id.help_row006);
      AddOnClickToElement(view, Resource.Id.help_row007);
      AddOnClickToElement(view, Resource.Id.help_row008);
      AddOnClickToElement(view, Resource.Id.help_row009);
      AddOnClickToElement(view, Resource.Id.help_row010);
      AddOnClickToElement(view, Resource.Id.help_row011);
      AddOnClickToElement(view, Resource.Id.help_row012);
      AddOnClickToElement(view, Resource.Id.help_row013);
      AddOnClickToElement(view, Resource.Id.help_row014);
      AddOnClickToElement(view, Resource.Id.help_row015);
      AddOnClickToElement(view, Resource.Id.help_row016);
      AddOnClickToElement(view, Resource.Id.help_row017);
      AddOnClickToElement(view, Resource.Id.help_row018);
      AddOnClickToElement(view, Resource.Id.help_row019);
      AddOnClickToElement(view, Resource.Id.help_row020);
      AddOnClickToElement(view, Resource.Id.help_row021);
      AddOnClickToElement(view, Resource.Id.help_row022);
      AddOnClickToElement(view, Resource.Id.help_row023);
      AddOnClickToElement(view, Resource.Id.help_row024);
      AddOnClickToElement(view, Resource.Id.help_row025);
      AddOnClickToElement(view, Resource.Id.help_row026);
      AddOnClickToElement(view, Resource.Id.help_row027);
      AddOnClickToElement(view, Resource.Id.help_row028);
      AddOnClickToElement(view, Resource.Id.help_row029);
      AddOnClickToElement(view, Resource.Id.help_row030);
      AddOnClickToElement(view, Resource.Id.help_row031);
      AddOnClickToElement(view, Resource.Id.help_row033);
      AddOnClickToElement(view, Resource.Id.help_row034);
      AddOnClickToElement(view, Resource.Id.help_row_version_info);
      AddOnClickToElement(view, Resource.Id.help_row032);
    }
    
    private void AddOnClickToElement(View view, int rowId)
    {
      // Every listed id must exist in fragment_help_screen, since the found view is used without a
      // null check.
      view.FindViewById(rowId).SetOnClickListener(new HelpOnClickListener(rowId));
    }

    internal override string GetTitleForPage(Context c)
    {
      return c.GetString(Resource.String.nav_help);
    }

    internal override int GetNavRuleOfPage()
    {
      return ServtoothCore.NAV_HELP;
    }

    public ServtoothFragment GetNewInstance()
    {
      return new HelpFragment();
    }
    
    public class HelpOnClickListener : Java.Lang.Object, View.IOnClickListener
    {
      private readonly int _rowId;
        
      public HelpOnClickListener(int rowId)
      {
        _rowId = rowId;
      }

      public void OnClick(View v)
      {
        var core = ServtoothCore.GetInstance();
        // Set before navigating so the sub page finds the row when it builds its view.
        ACTIVE_HELP_ROW = _rowId;

        core.NavigateTo(ServtoothCore.NAV_HELP_SUB);
      }
    }
  }
}
