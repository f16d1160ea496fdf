/*
 * Renders the real-time tab: LEDs, values and float indicators for one or two pumps, from either
 * the live site data or the historic data, chosen by AsSiteStatus. OnCreateView creates the
 * stringify helper and an empty LED cache before running Init, which does nothing unless the site
 * data passes its integrity check. Init builds a VisibilityHelper from the data, fills common and
 * per-pump values, then applies visibility and restarts blinking animations. SetValueForLed
 * records each LED's last state in the cache and skips redrawing one whose state has not changed.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using com.synelix.dorrabex.core;
using DorraBex.core;
using DorraBex.enums;
using DorraBex.helper;
using DorraBex.objects;
using AndroidX.AppCompat.App;
using System.Collections.Generic;
using com.synelix.dorrabex.core.helper;
using com.synelix.dorrabex.uihandler;
using Java.Lang;
using RealTimeData = DorraBex.objects.RealTimeData;
using Activity = Android.App.Activity;
using String = System.String;

namespace com.synelix.dorrabex.fragments.sitestatus;

public class SiteStatusRTFragment : ServtoothFragment, ViewPagerAdapter.IViewPagerFragmnent
{
    /// <summary>
    /// Selects the drawable in SetValueForLed; only YELLOW_BLINKING is drawn as an animated
    /// background instead of an image.
    /// </summary>
    protected enum LedKind
    {
        RED,
        YELLOW,
        YELLOW_BLINKING,
        GREEN,
    }

    /// <summary>
    /// Shown instead of a temperature when the reading is 255.
    /// </summary>
    private const string? NO_TEMP_SENSOR = "- - -";

    /// <summary>
    /// Set by SiteStatusFragment from the connected LE device; shown in the debug info only when
    /// not null.
    /// </summary>
    [Obsolete]
    internal static string? BT_CHIP_INFO = null;

    private bool _asSiteStatus = false;
    /// <summary>
    /// True selects CurrentSiteData and false CurrentHistoricData, both in Init and in the
    /// navigation rule.
    /// </summary>
    internal bool AsSiteStatus
    {
        get => _asSiteStatus;
        set => _asSiteStatus = value;
    }

    private StringifyHelper? _stringifyHelper = null;
    private VisibilityHelper? _visibilityHelper = null;

    /// <summary>
    /// Maps a view id to the last (active, kind) pair drawn for it; ToggleAnimations also uses it
    /// to find active blinking LEDs.
    /// </summary>
    private Dictionary<int, (bool, LedKind)>? _ledStateCache = null;

    public SiteStatusRTFragment()
    {
        _asSiteStatus = true;
    }

    public override View OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
    {
        var rootView = inflater.Inflate(Resource.Layout.fragment_site_status_rt, container, false)!;
        _stringifyHelper = new StringifyHelper();
        // A new empty cache is needed for each created view, since entries from a previous view
        // would make SetValueForLed skip drawing on the new one.
        _ledStateCache = [];
        Init(rootView);
        InitRowBackgrounds(rootView, Resource.Id.status_rt_scroller);
        return rootView;
    }
    #region Init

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

        // Missing site data counts as failing the check, and then the view is left untouched.
        var isSiteData = siteData?.CheckIntegrity() == true;

        if (isSiteData)
        {
            RealTimeData realTimeData = siteData!.RealTimeData;

            // Rebuilt on every Init so visibility follows the latest data; the float and
            // visibility steps below depend on it.
            _visibilityHelper = new VisibilityHelper(siteData);

            InitDebugInfo(view, siteData);
            InitCommonValues(view, siteData);

            InitPumpOneValues(view, realTimeData);
            // Second-pump values are filled only for a two-pump data set; their rows are shown or
            // hidden later by ToggleVisibilityOfField.
            if (!siteData.DataSet!.SinglePump)
            {
                InitPumpTwoValues(view, realTimeData);
            }

            ToggleVisibilityOfField(view);
            // Called after all LEDs are set, so every active blinking LED in the cache has its
            // animation restarted.
            ToggleAnimations(view, true);
        }
    }

    private void InitDebugInfo(View view, SiteData siteData)
    {
        var settings = Core!.DataHandler!.GetSettings();
        // Debug lines appear only under the debug override or the internal test site setting; the
        // chip line also needs BT_CHIP_INFO.
        if (DorraBexCore.DEBUG_OVERRIDE || settings.ShowInternalTestSite)
        {
            var helper = new StringifyHelper();
            var controlTimeText = helper.GetDateForUI(GetString(Resource.String.status_clt_time), siteData.CurrentTimeOfPumpControl, Context!);
            SetValueForField(view, Resource.Id.status_clt_time, controlTimeText);
            ShowElement(view, Resource.Id.divider_top);
            ShowElement(view, Resource.Id.status_clt_time);

            if (BT_CHIP_INFO != null)
            {
                SetValueForField(view, Resource.Id.status_chip, "Bt Chip Version: " + BT_CHIP_INFO);
                ShowElement(view, Resource.Id.status_chip_divider);
                ShowElement(view, Resource.Id.status_chip);
            }
        }
    }

    private void InitCommonValues(View view, SiteData currentSiteData)
    {
        RealTimeData realTimeData = currentSiteData.RealTimeData;
        SetValueForField(view, Resource.Id.text_modeltype_rt, currentSiteData.BluetoothName);
        SetValueForLed(view, Resource.Id.led_operational_rt, realTimeData.LedOperational, LedKind.GREEN);
        SetValueForField(view, Resource.Id.led_operational_text, realTimeData.Level!, Resource.String.level_percent_string);
        SetValueForLed(view, Resource.Id.led_alarm_rt, realTimeData.LedAlarm, LedKind.RED);
        SetValueForLed(view, Resource.Id.led_dry_running_rt, realTimeData.LedDryRunningProtection, LedKind.YELLOW_BLINKING);
        SetValueForLed(view, Resource.Id.image_remote_locked_rt, realTimeData.LedRemoteLock, LedKind.YELLOW_BLINKING);
        SetValueForField(view, Resource.Id.maintance_text_rt, realTimeData.Maintenance, Resource.String.duration_minutes_string);
        // The battery LED is always lit, green at 26 or above and red below; e.g. 25.9 gives red
        // and 26 gives green.
        SetValueForLed(view, Resource.Id.batt_rt, true, realTimeData.BatteryVoltage >= 26 ? LedKind.GREEN : LedKind.RED);
        
        InitFloatLevel(view, currentSiteData);
        InitHighTideFloat(view, realTimeData.FloatAlarmActive);
    }

    private void InitFloatLevel(View view, SiteData currentSiteData)
    {
        DataSet dataSet = currentSiteData.DataSet!;
        RealTimeData realTimeData = currentSiteData.RealTimeData;

        // The float row is rebuilt only for the float measuring system; otherwise it keeps
        // whatever it held.
        if (MeasuringSystem.FLOAT == dataSet.MeasuringSystem)
        {
            var floatLayout = (LinearLayout)view.FindViewById(Resource.Id.status_rt_float_level_holder)!;

            DisplayMetrics displayMetrics;

            // On API level R and later the density comes from the context's resources; older
            // versions read it from the default display.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.R)
            {
                displayMetrics = Context!.Resources!.DisplayMetrics!;
            }
            else
            {
                displayMetrics = new DisplayMetrics();
                ((AppCompatActivity)Context!).WindowManager!.DefaultDisplay.GetMetrics(displayMetrics);
            }

            // Falls back to a density of 1 when no metrics are available.
            var density = displayMetrics?.Density ?? 1;

            // 24 and 6 are scaled by density; e.g. density 2.0 gives a 48-pixel image with 12
            // pixels of padding, so each image takes 60 pixels of width.
            int dimension = (int)(24f * density);
            int padding = (int)(6f * density);

            // Cleared first so repeated Init calls do not keep adding images.
            floatLayout.RemoveAllViews();

            // Up to three float images are added in the order one, two, three, each only if the
            // helper marks it visible.
            if (_visibilityHelper!.FloatOneVisible)
            {
                AddFloatImage(floatLayout, realTimeData.FloatOneActive, dimension, padding);
            }

            if (_visibilityHelper!.FloatTwoVisible)
            {
                AddFloatImage(floatLayout, realTimeData.FloatTwoActive, dimension, padding);
            }

            if (_visibilityHelper!.FloatThreeVisible)
            {
                AddFloatImage(floatLayout, realTimeData.FloatThreeActive, dimension, padding);
            }
        }
    }

    private void InitHighTideFloat(View view, bool active)
    {
        ImageView imageView = (ImageView)view.FindViewById(Resource.Id.image_float_alarm_rt)!;
        int ledDrawable = (active) ? Resource.Drawable.led_high_tide_float_active : Resource.Drawable.bg__led_off;

        imageView.SetImageResource(ledDrawable);
    }

    private void InitPumpOneValues(View view, RealTimeData realTimeData)
    {
        SetValueForField(view, Resource.Id.current_value_one_rt, realTimeData.CurrentValueOne, Resource.String.A_string, true);
        // 255 is treated as no sensor and shows the placeholder instead of a Celsius value.
        if (realTimeData.TemperatureOne == 255)
        {
            SetValueForField(view, Resource.Id.temp_one_rt, NO_TEMP_SENSOR!);
        }
        else
        {
            SetValueForField(view, Resource.Id.temp_one_rt, realTimeData.TemperatureOne, Resource.String.celsius_string);
        }
        SetValueForField(view, Resource.Id.hand_off_auto_one_rt, _stringifyHelper!.GetHandOffAutoOneUI(Context!, realTimeData));
        SetValueForField(view, Resource.Id.start_count_one_rt, realTimeData.StartCountOne);
        SetValueForField(view, Resource.Id.on_time_one_rt, realTimeData.OnTimeOne, Resource.String.duration_minutes_string);
        SetValueForLed(view, Resource.Id.ledOneMalfunctioning, realTimeData.LedMalfunctioningOne, LedKind.RED);
        SetValueForLed(view, Resource.Id.ledOneRunning, realTimeData.LedRunningOne, LedKind.GREEN);
        SetValueForLed(view, Resource.Id.ledOneLackageMonitoring, realTimeData.LedLeackageMonitoringOne, LedKind.YELLOW);
    }

    private void InitPumpTwoValues(View view, RealTimeData realTimeData)
    {
        SetValueForField(view, Resource.Id.current_value_two_rt, realTimeData.CurrentValueTwo, Resource.String.A_string, true);
        // Same 255 no-sensor rule as for pump one.
        if (realTimeData.TemperatureTwo == 255)
        {
            SetValueForField(view, Resource.Id.temp_two_rt, NO_TEMP_SENSOR!);
        }
        else
        {
            SetValueForField(view, Resource.Id.temp_two_rt, realTimeData.TemperatureTwo, Resource.String.celsius_string);
        }
        SetValueForField(view, Resource.Id.hand_off_auto_two_rt, _stringifyHelper!.GetHandOffAutoTwoUI(Context!, realTimeData));
        SetValueForField(view, Resource.Id.start_count_two_rt, realTimeData.StartCountTwo);
        SetValueForField(view, Resource.Id.on_time_two_rt, realTimeData.OnTimeTwo, Resource.String.duration_minutes_string);
        SetValueForLed(view, Resource.Id.ledTwoMalfunctioning, realTimeData.LedMalfunctioningTwo, LedKind.RED);
        SetValueForLed(view, Resource.Id.ledTwoRunning, realTimeData.LedRunningTwo, LedKind.GREEN);
        SetValueForLed(view, Resource.Id.ledTwoLackageMonitoring, realTimeData.LedLeackageMonitoringTwo, LedKind.YELLOW);
    }

    /// <summary>
    /// Uses the _visibilityHelper built earlier in Init, so it must run after that step.
    /// </summary>
    private void ToggleVisibilityOfField(View view)
    {
        ToggleElementVisibility(view, Resource.Id.banner_maintenance, _visibilityHelper!.MaintenanceBannerVisible);
        ToggleElementVisibility(view, Resource.Id.scroller_temperature_one, _visibilityHelper!.TemperatureOneVisible);
        ToggleElementVisibility(view, Resource.Id.divider_left_1, _visibilityHelper!.VisibilityDouble);
        ToggleElementVisibility(view, Resource.Id.divider_left_2, _visibilityHelper!.VisibilityDouble);
        ToggleElementVisibility(view, Resource.Id.scroller_right_pump_two_rt_current, _visibilityHelper!.CurrentValueTwoVisible);
        ToggleElementVisibility(view, Resource.Id.scroller_right_pump_two_rt_temp, _visibilityHelper!.TemperatureTwoVisible);
        ToggleElementVisibility(view, Resource.Id.scroller_right_pump_two_rt_hand_off_auto, _visibilityHelper!.HandOffAutoTwoVisible);
        ToggleElementVisibility(view, Resource.Id.scroller_right_pump_two_rt_start_count, _visibilityHelper!.StartCountTwoVisible);
        ToggleElementVisibility(view, Resource.Id.scroller_right_pump_two_rt_on_time, _visibilityHelper!.OnTimeTwoVisible);
        ToggleElementVisibility(view, Resource.Id.scroller_right_pump_two_rt_leds_one, _visibilityHelper!.LedMalfunctioningTwoVisible);
        ToggleElementVisibility(view, Resource.Id.scroller_right_pump_two_rt_leds_two, _visibilityHelper!.LedRunningTwoVisible);
        ToggleElementVisibility(view, Resource.Id.scroller_left_level, _visibilityHelper!.LevelVisible);
        ToggleElementVisibility(view, Resource.Id.scroller_left_float_level, _visibilityHelper!.FloatLevelVisible);
        ToggleElementVisibility(view, Resource.Id.image_remote_locked_rt, _visibilityHelper!.LedRemoteLock);
        ToggleElementVisibility(view, Resource.Id.led_dry_running_rt, _visibilityHelper!.LedDryRunningProtection);
        ToggleElementVisibility(view, Resource.Id.scroller_right_pump_one_rt_leds_main_ledLackageMonitoring, _visibilityHelper!.LedLeakageMonitoringOneVisible);
        ToggleElementVisibility(view, Resource.Id.scroller_right_pump_two_rt_leds_main_ledLackageMonitoring, _visibilityHelper!.LedLeakageMonitoringTwoVisible);
    }
    #endregion
    private void SetValueForLed(View view, int elementId, bool active, LedKind ledKind)
    {
        // An unchanged state redraws nothing, which also leaves a running blinking animation
        // alone.
        if (_ledStateCache!.ContainsKey(elementId) && _ledStateCache[elementId] == (active, ledKind))
        {
            return;
        }

        ImageView imageView = (ImageView)view.FindViewById(elementId)!;
        // The cache is updated before drawing, so the next call with the same state returns early.
        _ledStateCache[elementId] = (active, ledKind);
        int ledDrawable = Resource.Drawable.bg__led_off;

        if (active)
        {
            ledDrawable = ledKind switch
            {
                LedKind.RED => Resource.Drawable.led_on,
                LedKind.YELLOW => Resource.Drawable.led_yellow_on,
                LedKind.YELLOW_BLINKING => Resource.Drawable.led_yellow_blinking_on,
                _ => Resource.Drawable.led_green_on,
            };
        }

        // When a blinking LED goes off, its background animation is stopped before the background
        // is cleared below.
        if (!active)
        {
            if (ledKind == LedKind.YELLOW_BLINKING)
            {
                (imageView.Background as AnimationDrawable)?.Stop();
            }
        }

        // Blinking LEDs use the background, where an AnimationDrawable can run, and clear the
        // image; every other case, including off, clears the background and sets the image.
        if (active && ledKind == LedKind.YELLOW_BLINKING)
        {
            imageView.SetImageResource(0);
            imageView.SetBackgroundResource(ledDrawable);
        }
        else
        {
            imageView.SetBackgroundResource(0);
            imageView.SetImageResource(ledDrawable);
        }

    }

    private void ToggleAnimations(View view, bool start)
    {
        if (_ledStateCache == null || _ledStateCache.Count == 0)
        {
            return;
        }
        // Only LEDs cached as active and blinking are touched; each animation is stopped and, when
        // start is true, started again.
        foreach (var ledStateEntry in _ledStateCache)
        {
            if (ledStateEntry.Value.Item1 && ledStateEntry.Value.Item2 == LedKind.YELLOW_BLINKING)
            {
                var ledView = view!.FindViewById<ImageView>(ledStateEntry.Key)!;
                if (ledView.Background is AnimationDrawable animation)
                {
                    animation.Stop();
                }
                if (start && ledView.Background is AnimationDrawable animation2)
                {
                    animation2.Start();
                }
            }
        }
    }

    private void AddFloatImage(LinearLayout container, bool active, int imageDimension, int padding)
    {
        // Each image is wider than tall by the padding, which sits on its left, so consecutive
        // images are spaced apart.
        ViewGroup.LayoutParams lp = new(imageDimension + padding, imageDimension);
        ImageView imageView = new(Context);
        imageView.LayoutParameters = lp;
        imageView.SetPadding(padding, 0, 0, 0);
        // Uses the same active and off drawables as the high tide float indicator.
        int ledDrawable = (active) ? Resource.Drawable.led_high_tide_float_active : Resource.Drawable.bg__led_off;
        imageView.SetImageResource(ledDrawable);

        // Finally add the image
        container.AddView(imageView);
    }

    #region Overrides from ServtoothFragment

    internal override void RefreshView()
    {
        // Only a visible page is redrawn; otherwise the call has no effect.
        if (IsVisible)
        {
            Init(View!);
        }
    }

    internal override string GetTitleForPage(Context c) => c.GetString(Resource.String.TabTitle_RealTime)!;
    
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
        return new SiteStatusRTFragment();
    }
    
    #endregion
}
