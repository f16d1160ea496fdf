/*
 * Shows the incident list of either the live site data or the historic data held by the core,
 * depending on AsSiteStatus, which the constructor sets to true. Init picks the data, shows a
 * no-data placeholder for a null or empty list, and otherwise creates the list adapter once and
 * refills it on later calls. RefreshView reruns Init only while the page is visible, and OnPause
 * drops the adapter so the next Init builds and attaches a new one.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using com.synelix.dorrabex.core;
using com.synelix.dorrabex.uihandler;
using Java.Lang;
using DorraBex.objects;
using AndroidX.AppCompat.App;
using Activity = Android.App.Activity;
using String = System.String;

namespace com.synelix.dorrabex.fragments.sitestatus;

public class SiteStatusILFragment : ServtoothFragment, ViewPagerAdapter.IViewPagerFragmnent
{
    private bool _asSiteStatus = false;
    /// <summary>
    /// Chooses between current site data and historic data in Init and in the navigation rule; set
    /// it to false after construction for a history view.
    /// </summary>
    internal bool AsSiteStatus
    {
        get => _asSiteStatus;
        set => _asSiteStatus = value;
    }

    private InciventListAdapter? _inciventListAdapter = null;

    public SiteStatusILFragment()
    {
        _asSiteStatus = true;
    }

    public override View OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
    {
        var rootView = inflater.Inflate(Resource.Layout.fragment_site_status_il, container, false)!;
        Init(rootView);
        return rootView;
    }

    public override void OnPause()
    {
        base.OnPause();
        _inciventListAdapter = null;
    }

    private void Init(View view)
    {
        SiteData? siteData;
        if (_asSiteStatus)
        {
            siteData = Core!.CurrentSiteData;
        }
        else
        {
            siteData = Core!.CurrentHistoricData;
        }

        if (siteData is not null)
        {
            var incidentList = siteData.RealTimeData.IncidentList;
            // A null or empty list hides the list view and shows the no-data placeholder; an
            // existing adapter is left untouched.
            if ((incidentList is null || incidentList.Count == 0))
            {
                HideElement(view, Resource.Id.il_listview);
                ShowElement(view, Resource.Id.il_no_data_listview);
            }
            else
            {
                ShowElement(view, Resource.Id.il_listview);
                HideElement(view, Resource.Id.il_no_data_listview);
                ListView listView = view.FindViewById<ListView>(Resource.Id.il_listview)!;
                if (_inciventListAdapter == null)
                {
                    _inciventListAdapter = new InciventListAdapter(view.Context!, Resource.Layout.fragment_site_status_il_item, incidentList!);
                    listView.Adapter = _inciventListAdapter;
                }
                else
                {
                    // When the adapter is reused, its contents are replaced with the current list
                    // and the list view is told to redraw.
                    _inciventListAdapter.Clear();
                    _inciventListAdapter.AddAll(incidentList);
                    _inciventListAdapter.NotifyDataSetChanged();
                }
            }
        }
    }

    #region Overrides from ServtoothFragment

    internal override void RefreshView()
    {
        if (IsVisible)
        {
            Init(View!);
        }
    }

    internal override string GetTitleForPage(Context c) => c.GetString(Resource.String.TabTitle_Incients)!;

    /// <summary>
    /// If this page is shown in sitestatus, please set the _asSiteStatus to true!
    /// </summary>
    /// <returns></returns>
    internal override int GetNavRuleOfPage()
    {
        // In site status mode this gives the site status rule; otherwise the history detail rule.
        if (AsSiteStatus)
        {
            return ServtoothCore.NAV_SITE_STATUS;
        }

        return ServtoothCore.NAV_HISTORY_DETAIL;
    }

    #endregion

    #region Overrides from IViewPagerFragmnent

    /// <summary>
    /// The new page is in site status mode, since the constructor sets the flag.
    /// </summary>
    public virtual ServtoothFragment GetNewInstance()
    {
        return new SiteStatusILFragment();
    }
    
    #endregion
}
