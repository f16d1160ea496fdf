/*
 * Edits the site parameters of the configuration helper's active data set, plus its Bluetooth
 * name, on one scrolling page of text fields, switches and inline spinners. OnCreateView fills the
 * page from the shared helper, shows or hides rows and colours invalid fields, and UpdateView
 * repeats those steps when data changes. Widget events arrive through TextFieldHasChanged,
 * SwitchValueHasChanged and SpinnerValueHasChanged. These parse or map the input and skip it when
 * it equals the stored value; otherwise they call DataSetHasChanged, write the field and ask the
 * helper to refresh its views. Spinner indices are cached in fields and translated to and from
 * enum values, so list orders and switch statements must stay aligned.
 */
using System.Collections.Generic;
using Android.OS;
using Android.Views;
using Android.Widget;
using com.synelix.dorrabex.core;
using com.synelix.dorrabex.helper;
using com.synelix.dorrabex.uihandler;
using DorraBex.enums;
using DorraBex.helper;
using DorraBex.objects;

namespace com.synelix.dorrabex.fragments.configuration;

/// <summary>
/// Acts as the callback for its own widgets, since it passes itself to every Init call in InitPage.
/// It is also a pager page that can be recreated through GetNewInstance.
/// </summary>
public class SiteParameterFragment : ServtoothFragment,
	IServtoothListenerCallback,
	ViewPagerAdapter.IViewPagerFragmnent
{
	/// <summary>
	/// Shared singleton obtained in OnCreateView. It holds the active data set, the Bluetooth name
	/// and the visibility flags, and it is told here whenever a value changes. When it is null the
	/// page is never filled.
	/// </summary>
	private ConfigurationHelper                _helper;
	/// <summary>
	/// Language code used to format the nominal currents for display. The decimal symbol below is
	/// used to parse them back; both are read from resources, so they follow the app's locale.
	/// </summary>
	private string                             _currentLanguage;
	private string                             _decSymbol;
	private readonly NumberHelper              _numberHelper     = new();
	private readonly ValidationHelper          _validationHelper = new();
	/// <summary>
	/// Entry lists for the spinners. The switch-over, relay and alarm-handling lists are built once
	/// per instance. The float count list is rebuilt on every InitPage because its entries depend
	/// on the data set.
	/// </summary>
	private          List<string>              _switchOverNameList;
	private          List<string>              _floatCountList;
	private          List<string>              _relayTypeList;
	private          List<string>              _alarmHandlingList;
	/// <summary>
	/// Index of each spinner as last set by InitPage or by a change handler. Handlers compare the
	/// incoming position against it to ignore repeats, so it must be updated together with the data
	/// set value.
	/// </summary>
	private          int                       _currentPosSwitchOver;
	private          int                       _currentPosFloatCount;
	private          int                       _currentPosAlarmHandling;
	private          int                       _currentPosRelayPumpOne;
	private          int                       _currentPosRelayPumpTwo;

	// ##################################################
	// # Standard Methods
	// ##################################################
	
	public override View OnCreateView(
		LayoutInflater inflater,
		ViewGroup      container,
		Bundle         savedInstanceState)
	{
		// The view is inflated without attaching it to the container; the container only supplies
		// layout parameters.
		View returnView = inflater.Inflate(Resource.Layout.fragment_site_parameter, container, false);
		
		InitFocusWorkAround(returnView, Resource.Id.scrollview_SPF);
		_currentLanguage = GetString(Resource.String.language_code);
		_decSymbol       = GetString(Resource.String.character_decimal_symbol);
		_helper = ConfigurationHelper.GetInstance();
		
		// Without a helper there is no data set to show. The bare layout is returned with no
		// values, callbacks, visibility or error colours set, and the fragment is not registered
		// with the helper.
		if (_helper == null)
		{
			return returnView;
		}

		// InitPage fills the values and hands this fragment to the widgets before rows are hidden
		// and before error colours are applied to the filled fields.
		InitPage(returnView, false);
		InitCommonLabels(returnView);
		ToggleVisibilityOfFields(returnView);
		UpdateErrorMarkings(returnView);

		// Registration with the helper happens only after the page is filled, so the helper never
		// holds a reference to a half-built page.
		_helper.RegisteredSiteParameterFragment = this;
		
		// Row backgrounds are set last, after rows have been shown or hidden.
		InitRowBackgrounds(returnView, Resource.Id.scrollview_SPF);
		
		return returnView;
	}

	/// <summary>
	/// Refreshes an already built page from the helper's current state, using the view created in
	/// OnCreateView. It passes update = true, so InitPage gives false as the final Init argument.
	/// Here error colours are recomputed after the row backgrounds rather than before them.
	/// </summary>
	public void UpdateView()
	{
		View view = View;
		InitPage(view, true);
		ToggleVisibilityOfFields(view);
		InitRowBackgrounds(view, Resource.Id.scrollview_SPF);
		UpdateErrorMarkings(view);
	}

	// ##################################################
	// # Private Methods
	// ##################################################

	private void InitCommonLabels(View view)
	{
		TextView commonE = (TextView) view.FindViewById(Resource.Id.tv_commonE);
		// Only the spaces inside the suffix word become no-break spaces. A multi-word suffix
		// therefore stays on one line, while the separator space before it can still wrap.
		commonE.Text = GetString(Resource.String.misc_common) + " " + GetString(Resource.String.word_E).Replace(" ", "\u00A0");
		TextView commonA = (TextView) view.FindViewById(Resource.Id.tv_commonA);
		commonA.Text = GetString(Resource.String.misc_common) + " " + GetString(Resource.String.word_A).Replace(" ", "\u00A0");
		
		TextView specialOn = (TextView) view.FindViewById(Resource.Id.tv_fourtwenty_pressure_on);
		// The ON and OFF labels come in two spellings: misc_special for the plain rows and
		// word_SPECIAL for the rows whose ids end in _E.
		specialOn.Text = GetString(Resource.String.misc_special) + " " + GetString(Resource.String.word_ON);
		
		TextView specialOnE = (TextView) view.FindViewById(Resource.Id.tv_fourtwenty_pressure_on_E);
		specialOnE.Text = GetString(Resource.String.word_SPECIAL) + " " + GetString(Resource.String.word_ON);
		
		TextView specialOff = (TextView) view.FindViewById(Resource.Id.tv_special_off);
		specialOff.Text = GetString(Resource.String.misc_special) + " " + GetString(Resource.String.word_OFF);
		
		TextView specialOffE = (TextView) view.FindViewById(Resource.Id.tv_special_off_E);
		specialOffE.Text = GetString(Resource.String.word_SPECIAL) + " " + GetString(Resource.String.word_OFF);
	}

	/// <summary>
	/// Shows or hides each row from the flags of the helper's VisibilityHelper, one
	/// ToggleElementVisibility call per row.
	/// </summary>
	private void ToggleVisibilityOfFields(View view)
	{
		VisibilityHelper visibilityHelper = _helper.VisibilityHelper;
		
		// The Bluetooth name row needs both its own flag and ConfigureConnectedDevice, so it stays
		// hidden whenever ConfigureConnectedDevice is false.
		ToggleElementVisibility(view, Resource.Id.const_row_bluetooth_name, visibilityHelper.BluetoothNameVisible && _helper.ConfigureConnectedDevice);
		ToggleElementVisibility(view, Resource.Id.const_row_nominal_current_two, visibilityHelper.NominalCurrentTwoVisible);
		ToggleElementVisibility(view, Resource.Id.const_row_peak_load, visibilityHelper.PeakLoadVisible);
		ToggleElementVisibility(view, Resource.Id.const_row_switch_over, visibilityHelper.SwitchOverVisible);
		// One flag drives the measuring range row and both of its echo views, so the three appear
		// or disappear together. The float count views below work the same way.
		ToggleElementVisibility(view, Resource.Id.const_row_measuring_range, visibilityHelper.MeasuringRangeVisible);
		ToggleElementVisibility(view, Resource.Id.const_echo_measuring_range, visibilityHelper.MeasuringRangeVisible);
		ToggleElementVisibility(view, Resource.Id.const_echo_measuring_range_E, visibilityHelper.MeasuringRangeVisible);
		ToggleElementVisibility(view, Resource.Id.const_row_float_count, visibilityHelper.FloatTypeVisible);
		ToggleElementVisibility(view, Resource.Id.const_echo_float_count, visibilityHelper.FloatTypeVisible);
		ToggleElementVisibility(view, Resource.Id.const_echo_float_count_E, visibilityHelper.FloatTypeVisible);
		// Both special sections are shown when either VisibilityPressure or VisibilityFourTwenty
		// is set.
		ToggleElementVisibility(view, Resource.Id.const_special, visibilityHelper.VisibilityPressure || visibilityHelper.VisibilityFourTwenty);
		ToggleElementVisibility(view, Resource.Id.const_special_E, visibilityHelper.VisibilityPressure || visibilityHelper.VisibilityFourTwenty);
		ToggleElementVisibility(view, Resource.Id.const_row_off_level_peak, visibilityHelper.OffLevelPeakVisible);
		ToggleElementVisibility(view, Resource.Id.const_row_off_level_base, visibilityHelper.OffLevelBaseVisible);
		ToggleElementVisibility(view, Resource.Id.const_row_on_level_peak, visibilityHelper.OnLevelPeakVisible);
		ToggleElementVisibility(view, Resource.Id.const_row_on_level_base, visibilityHelper.OnLevelBaseVisible);
		ToggleElementVisibility(view, Resource.Id.const_row_alarm_level, visibilityHelper.AlarmLevelVisible);
		ToggleElementVisibility(view, Resource.Id.const_row_max_on_time, visibilityHelper.MaxOnTimeVisible);
		ToggleElementVisibility(view, Resource.Id.const_row_stopping_time, visibilityHelper.StoppingTimeVisible);
		ToggleElementVisibility(view, Resource.Id.const_row_start_delay, visibilityHelper.StartDelayVisible);
		ToggleElementVisibility(view, Resource.Id.const_row_relay_pump_two, visibilityHelper.RelayPumpTwoVisible);
		ToggleElementVisibility(view, Resource.Id.const_row_dry_running_protection, visibilityHelper.DryRunningProtectionVisible);
		ToggleElementVisibility(view, Resource.Id.const_row_leakage_monitoring, visibilityHelper.LeakageMonitoringVisible);
		ToggleElementVisibility(view, Resource.Id.const_row_stop_on_leakage, visibilityHelper.StopOnLeakageVisible);
	}

	/// <summary>
	/// Writes every stored value into its widget and selects the spinner entry for each current
	/// enum value. The update flag is negated for each Init call: OnCreateView passes true to them,
	/// while UpdateView and HandleError pass false. It reads ActiveDataSet directly, so the helper
	/// must not be null.
	/// </summary>
	public void InitPage(View view, bool update)
	{
		DataSet dataSet = _helper.ActiveDataSet;
		// Nominal currents are stored as integers and shown as decimal strings for the current
		// language. TextFieldHasChanged converts them back using the decimal symbol.
		string nominalCurrentOne = _numberHelper.ConvertLongToDecimalString(
			dataSet.NominalCurrentOne, _currentLanguage);
		string nominalCurrentTwo = _numberHelper.ConvertLongToDecimalString(
			dataSet.NominalCurrentTwo, _currentLanguage);
		
		// Init Views
		InitEditText(view, Resource.Id.et_bluetooth_name, _helper.ActiveBluetoothName, this, !update);
		InitEditText(view, Resource.Id.et_nominal_current_one, nominalCurrentOne, this, !update);
		InitEditText(view, Resource.Id.et_nominal_current_two, nominalCurrentTwo, this, !update);
		InitEditText(view, Resource.Id.et_off_level_base, dataSet.OffLevelBase, this, !update);
		InitEditText(view, Resource.Id.et_off_level_peak, dataSet.OffLevelPeak, this, !update);
		InitEditText(view, Resource.Id.et_on_level_base, dataSet.OnLevelBase, this, !update);
		InitEditText(view, Resource.Id.et_on_level_peak, dataSet.OnLevelPeak, this, !update);
		InitEditText(view, Resource.Id.et_alarm_level, dataSet.AlarmLevel, this, !update);
		InitEditText(view, Resource.Id.et_stopping_time, dataSet.StoppingTime, this, !update);
		InitEditText(view, Resource.Id.et_max_on_time, dataSet.MaxOnTime, this, !update);
		InitEditText(view, Resource.Id.et_start_delay, dataSet.StartDelay, this, !update);
		InitEditText(view, Resource.Id.et_alarm_delay, dataSet.AlarmDelay, this, !update);
		InitEditText(view, Resource.Id.et_forced_start_interval, dataSet.ForcedStartInterval, this, !update);
		InitEditText(view, Resource.Id.et_forced_start_duration, dataSet.ForcedStartDuration, this, !update);
		InitEditText(view, Resource.Id.et_measuring_range, dataSet.MeasuringRange, this, !update);
			
		InitSwitch(view, Resource.Id.sw_pt1001, dataSet.PeakLoad, this, !update);
		InitSwitch(view, Resource.Id.sw_atex, dataSet.AtexMode, this, !update);
		InitSwitch(view, Resource.Id.sw_dry_running_protection, dataSet.DryRunningProtection, this, !update);
		InitSwitch(view, Resource.Id.sw_leakage_monitoring, dataSet.LeakageMonitoring, this, !update);
		InitSwitch(view, Resource.Id.sw_stop_on_leakage, dataSet.StopOnLeakage, this, !update);

		Spinner switchOverSpinner =
			InitInlineSpinner(view, Resource.Id.spinner_switchOver, CreateSwitchOverNameList(), this, !update);
		// The float count spinner receives an extra true argument that the other spinners do not
		// get.
		Spinner floatCountSpinner =
			InitInlineSpinner(view, Resource.Id.spinner_floatCount, CreateFloatCountList(dataSet), this, true, !update);
		Spinner pumpOneRelaySpinner =
			InitInlineSpinner(view, Resource.Id.spinner_relay_pump_one, CreateRelayTypeList(), this, !update);
		Spinner pumpTwoRelaySpinner =
			InitInlineSpinner(view, Resource.Id.spinner_relay_pump_two, CreateRelayTypeList(), this, !update);
		Spinner alarmHandlingSpinner =
			InitInlineSpinner(view, Resource.Id.spinner_alarm_handling, CreateAlarmHandlingList(), this, !update);

		// Adjust Spinner Values
		switch (dataSet.SwitchOver)
		{
			// Index order must match CreateSwitchOverNameList: shift time 0, pump one base 1, pump
			// two base 2, none 3. An enum value not listed here leaves the previously cached
			// position in place.
			case SwitchOver.BY_START:
				_currentPosSwitchOver = 0;
				break;
			case SwitchOver.PUMP_ONE_BASE:
				_currentPosSwitchOver = 1;
				break;
			case SwitchOver.PUMP_TWO_BASE:
				_currentPosSwitchOver = 2;
				break;
			case SwitchOver.NONE:
				_currentPosSwitchOver = 3;
				break;
		}

		// Uses the cached index rather than a local, so later change callbacks compare against
		// this selection.
		switchOverSpinner.SetSelection(_currentPosSwitchOver);

		// With two pumps and peak load, the list holds 2 and 3 floats; otherwise it holds 1 and 2,
		// as CreateFloatCountList builds it. Example: a two-pump peak-load set with
		// FloatType.THREE selects index 1, entry 3, while FloatType.ONE falls to default and
		// selects entry 2.
		if (!dataSet.SinglePump && dataSet.PeakLoad)
		{
			switch (dataSet.FloatType)
			{
				case FloatType.THREE:
					_currentPosFloatCount = 1;
					break;
				default:
					_currentPosFloatCount = 0;
					break;
			}
		}
		else
		{
			switch (dataSet.FloatType)
			{
				// In the 1-and-2 list, FloatType.TWO selects index 1. ONE and THREE both select
				// index 0, which is entry 1.
				case FloatType.TWO:
					_currentPosFloatCount = 1;
					break;
				default:
					_currentPosFloatCount = 0;
					break;
			}
		}

		floatCountSpinner.SetSelection(_currentPosFloatCount);

		// Relay list order is NC then NO. Any other RelayType leaves the previous index, and the
		// pump two switch below uses the same mapping.
		switch (dataSet.RelayPumpOne)
		{
			case RelayType.NO:
				_currentPosRelayPumpOne = 1;
				break;
			case RelayType.NC:
				_currentPosRelayPumpOne = 0;
				break;
		}

		pumpOneRelaySpinner.SetSelection(_currentPosRelayPumpOne);

		switch (dataSet.RelayPumpTwo)
		{
			case RelayType.NO:
				_currentPosRelayPumpTwo = 1;
				break;
			case RelayType.NC:
				_currentPosRelayPumpTwo = 0;
				break;
		}

		pumpTwoRelaySpinner.SetSelection(_currentPosRelayPumpTwo);

		// Alarm list order is continuous then blinking, so CONTINUOUS is 0 and BLINKING is 1.
		switch (dataSet.AlarmHandling)
		{
			case AlarmHandling.BLINKING:
				_currentPosAlarmHandling = 1;
				break;
			case AlarmHandling.CONTINUOUS:
				_currentPosAlarmHandling = 0;
				break;
		}
		
		alarmHandlingSpinner.SetSelection(_currentPosAlarmHandling);
	}

	private List<string> CreateSwitchOverNameList()
	{
		// The list is built on first use only, so the localized strings are read once per fragment
		// instance and later calls return the same list object.
		_switchOverNameList ??= new List<string>
		{
			GetString(Resource.String.switchOverSpinner_entry_shiftTime),
			GetString(Resource.String.switchOverSpinner_entry_pumpOneBase),
			GetString(Resource.String.switchOverSpinner_entry_pumpTwoBase),
			GetString(Resource.String.switchOverSpinner_entry_none)
		};

		return _switchOverNameList;
	}

	/// <summary>
	/// Rebuilt on every call, unlike the other lists, because its two entries depend on SinglePump
	/// and PeakLoad. Its condition is the negation of the one in InitPage and FloatCountHasChanged,
	/// so all three agree on which list is shown.
	/// </summary>
	private List<string> CreateFloatCountList(DataSet activeDataSet)
	{
		_floatCountList = new List<string>();

		if (activeDataSet.SinglePump || !activeDataSet.PeakLoad)
		{
			// Entries are digit strings. The number displayed is position + 1 in this branch and
			// position + 2 in the other.
			_floatCountList.Add(1.ToString());
			_floatCountList.Add(2.ToString());
		}
		else
		{
			_floatCountList.Add(2.ToString());
			_floatCountList.Add(3.ToString());
		}

		return _floatCountList;
	}

	private List<string> CreateRelayTypeList()
	{
		_relayTypeList ??= new List<string>
		{
			GetString(Resource.String.relayTypeSpinner_entry_nc),
			GetString(Resource.String.relayTypeSpinner_entry_no)
		};

		return _relayTypeList;
	}

	private List<string> CreateAlarmHandlingList()
	{
		_alarmHandlingList ??= new List<string>
		{
			GetString(Resource.String.alarmHandlingSpinner_entry_continuous),
			GetString(Resource.String.alarmHandlingSpinner_entry_blinking)
		};

		return _alarmHandlingList;
	}

	// ##################################################
	// # Inherited Methods
	// ##################################################

	internal override string GetTitleForPage(Android.Content.Context c)
	{
		// Reads the title through the supplied context rather than through the fragment's own.
		return c.GetString(Resource.String.nav_item_site_parameter);
	}

	internal override int GetNavRuleOfPage()
	{
		return ServtoothCore.NAV_PCM_SITE_PARAMETER;
	}

	// ##################################################
	// # IServtoothListenerCallback Methods
	// ##################################################
	
	public void BtNameHasChanged(string newValue)
	{
		// A null name skips the early return and is stored; a non-null name equal to the current
		// one changes nothing. Unlike the data set handlers, this one does not call
		// DataSetHasChanged and refreshes only this page through UpdateView.
		if (newValue != null && _helper.ActiveBluetoothName.Equals(newValue))
		{
			return;
		}

		_helper.ActiveBluetoothName = newValue;
		UpdateView();
	}

	public void NominalCurrentOneHasChanged(int newValue)
	{
		// Every value handler below follows this pattern. It returns when the value equals the
		// stored one, so a repeat notification does not mark the data set as changed. Otherwise
		// DataSetHasChanged is called before the field is written, and UpdateViews afterwards, so
		// the views redraw from the new value.
		if (_helper.ActiveDataSet.NominalCurrentOne == newValue)
		{
			return;
		}

		_helper.DataSetHasChanged();
		_helper.ActiveDataSet.NominalCurrentOne = newValue;
		_helper.UpdateViews();
	}

	public void NominalCurrentTwoHasChanged(int newValue)
	{
		if (_helper.ActiveDataSet.NominalCurrentTwo == newValue)
		{
			return;
		}

		_helper.DataSetHasChanged();
		_helper.ActiveDataSet.NominalCurrentTwo = newValue;
		_helper.UpdateViews();
	}

	/// <summary>
	/// OffOne and OffTwo write OffLevelBase and OffLevelPeak; OnOne and OnTwo below write
	/// OnLevelBase and OnLevelPeak.
	/// </summary>
	public void OffOneHasChanged(int newValue)
	{
		if (_helper.ActiveDataSet.OffLevelBase == newValue)
		{
			return;
		}

		_helper.DataSetHasChanged();
		_helper.ActiveDataSet.OffLevelBase = newValue;
		_helper.UpdateViews();
	}

	public void OffTwoHasChanged(int newValue)
	{
		if (_helper.ActiveDataSet.OffLevelPeak == newValue)
		{
			return;
		}

		_helper.DataSetHasChanged();
		_helper.ActiveDataSet.OffLevelPeak = newValue;
		_helper.UpdateViews();
	}

	public void OnOneHasChanged(int newValue)
	{
		if (_helper.ActiveDataSet.OnLevelBase == newValue)
		{
			return;
		}

		_helper.DataSetHasChanged();
		_helper.ActiveDataSet.OnLevelBase = newValue;
		_helper.UpdateViews();
	}

	public void OnTwoHasChanged(int newValue)
	{
		if (_helper.ActiveDataSet.OnLevelPeak == newValue)
		{
			return;
		}

		_helper.DataSetHasChanged();
		_helper.ActiveDataSet.OnLevelPeak = newValue;
		_helper.UpdateViews();
	}

	public void AlarmLevelHasChanged(int newValue)
	{
		if (_helper.ActiveDataSet.AlarmLevel == newValue)
		{
			return;
		}

		_helper.DataSetHasChanged();
		_helper.ActiveDataSet.AlarmLevel = newValue;
		_helper.UpdateViews();
	}

	public void StoppingTimeHasChanged(int newValue)
	{
		if (_helper.ActiveDataSet.StoppingTime == newValue)
		{
			return;
		}

		_helper.DataSetHasChanged();
		_helper.ActiveDataSet.StoppingTime = newValue;
		_helper.UpdateViews();
	}

	public void MaxOnTimeHasChanged(int newValue)
	{
		if (_helper.ActiveDataSet.MaxOnTime == newValue)
		{
			return;
		}

		_helper.DataSetHasChanged();
		_helper.ActiveDataSet.MaxOnTime = newValue;
		_helper.UpdateViews();
	}

	public void StartDelayHasChanged(int newValue)
	{
		if (_helper.ActiveDataSet.StartDelay == newValue)
		{
			return;
		}

		_helper.DataSetHasChanged();
		_helper.ActiveDataSet.StartDelay = newValue;
		_helper.UpdateViews();
	}

	public void AlarmDelayHasChanged(int newValue)
	{
		if (_helper.ActiveDataSet.AlarmDelay == newValue)
		{
			return;
		}

		_helper.DataSetHasChanged();
		_helper.ActiveDataSet.AlarmDelay = newValue;
		_helper.UpdateViews();
	}

	public void ForcedStartIntervalHasChanged(int newValue)
	{
		if (_helper.ActiveDataSet.ForcedStartInterval == newValue)
		{
			return;
		}

		_helper.DataSetHasChanged();
		_helper.ActiveDataSet.ForcedStartInterval = newValue;
		_helper.UpdateViews();
	}

	public void ForcedStartDurationHasChanged(int newValue)
	{
		if (_helper.ActiveDataSet.ForcedStartDuration == newValue)
		{
			return;
		}

		_helper.DataSetHasChanged();
		_helper.ActiveDataSet.ForcedStartDuration = newValue;
		_helper.UpdateViews();
	}

	public void PeakLoadHasChanged(bool isChecked)
	{
		// FloatType is left as it is. The next InitPage rebuilds the float count list from the new
		// PeakLoad and reselects from the existing FloatType.
		if (isChecked == _helper.ActiveDataSet.PeakLoad)
		{
			return;
		}

		_helper.DataSetHasChanged();
		_helper.ActiveDataSet.PeakLoad = isChecked;
		_helper.UpdateViews();
	}

	public void SwitchOverHasChanged(int position)
	{
		if (position == _currentPosSwitchOver)
		{
			return;
		}

		// The cached position is updated before the data set is written, so a second callback for
		// the same index returns early.
		_currentPosSwitchOver = position;
		
		_helper.DataSetHasChanged();

		SwitchOver switchOver;

		// Inverse of the mapping in InitPage. Any position other than 0, 1 or 2, such as 3,
		// becomes NONE.
		if (position == 2)
		{
			switchOver = SwitchOver.PUMP_TWO_BASE;
		}
		else if (position == 1)
		{
			switchOver = SwitchOver.PUMP_ONE_BASE;
		}
		else if (position == 0)
		{
			switchOver = SwitchOver.BY_START;
		}
		else
		{
			switchOver = SwitchOver.NONE;
		}

		_helper.ActiveDataSet.SwitchOver = switchOver;
		_helper.UpdateViews();
	}

	public void FloatCountHasChanged(int position)
	{
		if (position == _currentPosFloatCount)
		{
			return;
		}

		_currentPosFloatCount = position;

		int floatCount;

		// Adds the offset of the list currently shown. With two pumps and peak load the list
		// starts at 2, so position 1 gives 3 floats; otherwise it starts at 1, so position 1 gives
		// 2.
		if (!_helper.ActiveDataSet.SinglePump && _helper.ActiveDataSet.PeakLoad)
		{
			floatCount = position + 2;
		}
		else
		{
			floatCount = position + 1;
		}

		_helper.DataSetHasChanged();

		// A count of 3 gives THREE, 2 gives TWO, and anything else, including 1, gives ONE.
		if (floatCount == 3)
		{
			_helper.ActiveDataSet.FloatType = FloatType.THREE;
		}
		else if (floatCount == 2)
		{
			_helper.ActiveDataSet.FloatType = FloatType.TWO;
		}
		else
		{
			_helper.ActiveDataSet.FloatType = FloatType.ONE;
		}

		_helper.UpdateViews();
	}

	private void AtexModeChanged(bool isChecked)
	{
		if (isChecked == _helper.ActiveDataSet.AtexMode)
		{
			return;
		}

		_helper.DataSetHasChanged();
		_helper.ActiveDataSet.AtexMode = isChecked;
		_helper.UpdateViews();
	}

	private void DryRunningProtectionChanged(bool isChecked)
	{
		if (isChecked == _helper.ActiveDataSet.DryRunningProtection)
		{
			return;
		}

		_helper.DataSetHasChanged();
		_helper.ActiveDataSet.DryRunningProtection = isChecked;
		_helper.UpdateViews();
	}

	private void LeakageMonitoringChanged(bool isChecked)
	{
		if (isChecked == _helper.ActiveDataSet.LeakageMonitoring)
		{
			return;
		}

		_helper.DataSetHasChanged();
		_helper.ActiveDataSet.LeakageMonitoring = isChecked;
		_helper.UpdateViews();
	}

	private void StopOnLeakageChanged(bool isChecked)
	{
		if (isChecked == _helper.ActiveDataSet.StopOnLeakage)
		{
			return;
		}

		_helper.DataSetHasChanged();
		_helper.ActiveDataSet.StopOnLeakage = isChecked;
		_helper.UpdateViews();
	}

	public void MeasuringRangeChanged(int newMeasuringRange)
	{
		// Measuring range follows the same compare, flag, write and refresh pattern as the other
		// integer handlers, with the same equality guard.
		if (newMeasuringRange == _helper.ActiveDataSet.MeasuringRange)
		{
			return;
		}

		_helper.DataSetHasChanged();
		_helper.ActiveDataSet.MeasuringRange = newMeasuringRange;
		_helper.UpdateViews();
	}

	private void AlarmHandlingChanged(int position)
	{
		if (position == _currentPosAlarmHandling)
		{
			return;
		}

		_currentPosAlarmHandling = position;
		
		_helper.DataSetHasChanged();

		// Position 0 is CONTINUOUS and every other position is BLINKING, matching the order in
		// CreateAlarmHandlingList.
		if (position == 0)
		{
			_helper.ActiveDataSet.AlarmHandling = AlarmHandling.CONTINUOUS;
		}
		else
		{
			_helper.ActiveDataSet.AlarmHandling = AlarmHandling.BLINKING;
		}

		_helper.UpdateViews();
	}

	private void RelayPumpOneChanged(int position)
	{
		if (position == _currentPosRelayPumpOne)
		{
			return;
		}

		_currentPosRelayPumpOne = position;

		_helper.DataSetHasChanged();

		// Position 0 is NC and any other position is NO, matching CreateRelayTypeList.
		// RelayPumpTwoChanged below uses the same mapping.
		if (position == 0)
		{
			_helper.ActiveDataSet.RelayPumpOne = RelayType.NC;
		}
		else
		{
			_helper.ActiveDataSet.RelayPumpOne = RelayType.NO;
		}

		_helper.UpdateViews();
	}

	private void RelayPumpTwoChanged(int position)
	{
		if (position == _currentPosRelayPumpTwo)
		{
			return;
		}

		_currentPosRelayPumpTwo = position;

		_helper.DataSetHasChanged();

		if (position == 0)
		{
			_helper.ActiveDataSet.RelayPumpTwo = RelayType.NC;
		}
		else
		{
			_helper.ActiveDataSet.RelayPumpTwo = RelayType.NO;
		}

		_helper.UpdateViews();
	}

	/// <summary>
	/// Routes a spinner selection by view id after clearing focus. Ids not listed are ignored.
	/// </summary>
	public void SpinnerValueHasChanged(int elementId, int position)
	{
		ResetFocus();
		
		if (elementId == Resource.Id.spinner_switchOver)
		{
			SwitchOverHasChanged(position);
		}
		else if (elementId == Resource.Id.spinner_floatCount)
		{
			FloatCountHasChanged(position);
		}
		else if (elementId == Resource.Id.spinner_relay_pump_one)
		{
			RelayPumpOneChanged(position);
		}
		else if (elementId == Resource.Id.spinner_relay_pump_two)
		{
			RelayPumpTwoChanged(position);
		}
		else if (elementId == Resource.Id.spinner_alarm_handling)
		{
			AlarmHandlingChanged(position);
		}
	}
	
	public void SwitchValueHasChanged (int elementId, bool isChecked)
	{
		ResetFocus();
		
		// Checked on its own, ahead of the if/else chain. Because each id matches only one branch,
		// a single handler runs per event.
		if (elementId == Resource.Id.sw_pt1001)
		{
			PeakLoadHasChanged(isChecked);
		}

		if (elementId == Resource.Id.sw_atex)
		{
			AtexModeChanged(isChecked);
		}
		else if (elementId == Resource.Id.sw_dry_running_protection)
		{
			DryRunningProtectionChanged(isChecked);
		}
		else if (elementId == Resource.Id.sw_leakage_monitoring)
		{
			LeakageMonitoringChanged(isChecked);
		}
		else if(elementId == Resource.Id.sw_stop_on_leakage)
		{
			StopOnLeakageChanged(isChecked);
		}
	}
	
	/// <summary>
	/// Routes edited text by field id, storing the field as LastFocus before anything else.
	/// </summary>
	public void TextFieldHasChanged(int elementId, string newValue)
	{
		LastFocus = View.FindViewById(elementId);

		// The Bluetooth name is passed on as text and never parsed as a number.
		if (elementId == Resource.Id.et_bluetooth_name)
		{
			BtNameHasChanged(newValue);
			return;
		}
		
		int? valueInt;
		
		// The two nominal current fields are parsed with the resource decimal symbol, matching how
		// InitPage shows them as decimal strings. Every other field is parsed as a plain integer.
		if (elementId == Resource.Id.et_nominal_current_one ||
		    elementId == Resource.Id.et_nominal_current_two)
		{
			valueInt = _numberHelper.CastDecStringToInt(newValue, _decSymbol);
		}
		else
		{
			valueInt = _numberHelper.CastStringToInt(newValue);
		}

		// When parsing yields null, the error is shown and no handler runs, so the data set keeps
		// its old value.
		if (valueInt == null)
		{
			HandleError(Resource.String.word_SPECIAL, Resource.String.error_empty_input);
			return;
		}

		int value = valueInt.Value;
		
		if (elementId == Resource.Id.et_nominal_current_one)
		{
			NominalCurrentOneHasChanged(value);
			return;
		}
		
		if (elementId == Resource.Id.et_nominal_current_two)
		{
			NominalCurrentTwoHasChanged(value);
			return;
		}
		
		if (elementId == Resource.Id.et_off_level_base)
		{
			OffOneHasChanged(value);
			return;
		}
		
		if (elementId == Resource.Id.et_off_level_peak)
		{
			OffTwoHasChanged(value);
			return;
		}
		
		if (elementId == Resource.Id.et_on_level_base)
		{
			OnOneHasChanged(value);
			return;
		}
		
		if (elementId == Resource.Id.et_on_level_peak)
		{
			OnTwoHasChanged(value);
			return;
		}
		
		if (elementId == Resource.Id.et_alarm_level)
		{
			AlarmLevelHasChanged(value);
			return;
		}
		
		if (elementId == Resource.Id.et_stopping_time)
		{
			StoppingTimeHasChanged(value);
			return;
		}
		
		if (elementId == Resource.Id.et_max_on_time)
		{
			MaxOnTimeHasChanged(value);
			return;
		}
		
		if (elementId == Resource.Id.et_start_delay)
		{
			StartDelayHasChanged(value);
			return;
		}
		
		if (elementId == Resource.Id.et_alarm_delay)
		{
			AlarmDelayHasChanged(value);
			return;
		}
		
		if (elementId == Resource.Id.et_forced_start_interval)
		{
			ForcedStartIntervalHasChanged(value);
			return;
		}
		
		if (elementId == Resource.Id.et_forced_start_duration)
		{
			ForcedStartDurationHasChanged(value);
			return;
		}

		// Ids matching no field fall through, and nothing is written.
		if (elementId == Resource.Id.et_measuring_range)
		{
			MeasuringRangeChanged(value);
		}
	}

	/// <summary>
	/// Shows the input error dialog only while the fragment is attached, because
	/// ParentFragmentManager and GetString need an attached fragment. It then always calls InitPage
	/// with update = true, so the edited field shows the stored value again.
	/// </summary>
	private void HandleError(int fieldResId, int errorResId)
	{
		if (IsAdded)
		{
			fragments.dialogs.InputErrorFragment.Show(ParentFragmentManager, GetString(fieldResId), GetString(errorResId));
		}
		
		InitPage(View, true);
	}

	/// <summary>
	/// Validates the whole active data set and then colours each listed field from the set of
	/// failures found.
	/// </summary>
	private void UpdateErrorMarkings(View view)
	{
		HashSet<ServtoothFailure> foundFailures;
		
		// The Bluetooth name is validated only while the Bluetooth service is connected; otherwise
		// the overload without the name is used.
		if (Core.NavigationActivity.BtService.IsConnected)
		{
			foundFailures = _validationHelper.Validate(_helper.ActiveDataSet, _helper.ActiveBluetoothName);
		}
		else
		{
			foundFailures = _validationHelper.Validate(_helper.ActiveDataSet);
		}
		
		UpdateErrorMarking(view, foundFailures, Resource.Id.et_bluetooth_name, 
			ServtoothFailure.INVALID_VALUE_BLUETOOTH_NAME);
		UpdateErrorMarking(view, foundFailures, Resource.Id.et_nominal_current_one,
			ServtoothFailure.DS_INVALID_VALUE_NOMINAL_CURRENT_ONE);
		UpdateErrorMarking(view, foundFailures, Resource.Id.et_nominal_current_two, 
			ServtoothFailure.DS_INVALID_VALUE_NOMINAL_CURRENT_TWO);
		// Fields given two failures turn red for either the value failure or the config failure.
		UpdateErrorMarking(view, foundFailures, Resource.Id.et_measuring_range, 
			ServtoothFailure.DS_INVALID_VALUE_MEASURING_RANGE, ServtoothFailure.DS_INVALID_CONFIG_MEASURING_RANGE);

		UpdateErrorMarking(view, foundFailures, Resource.Id.et_on_level_base, 
			ServtoothFailure.DS_INVALID_VALUE_ON_LEVEL_BASE, ServtoothFailure.DS_INVALID_CONFIG_ON_LEVEL_BASE);
		UpdateErrorMarking(view, foundFailures, Resource.Id.et_off_level_base, 
			ServtoothFailure.DS_INVALID_VALUE_OFF_LEVEL_BASE, ServtoothFailure.DS_INVALID_CONFIG_OFF_LEVEL_BASE);
		UpdateErrorMarking(view, foundFailures, Resource.Id.et_on_level_peak, 
			ServtoothFailure.DS_INVALID_VALUE_ON_LEVEL_PEAK, ServtoothFailure.DS_INVALID_CONFIG_ON_LEVEL_PEAK);
		UpdateErrorMarking(view, foundFailures, Resource.Id.et_off_level_peak, 
			ServtoothFailure.DS_INVALID_VALUE_OFF_LEVEL_PEAK, ServtoothFailure.DS_INVALID_CONFIG_OFF_LEVEL_PEAK);
		UpdateErrorMarking(view, foundFailures, Resource.Id.et_alarm_level, 
			ServtoothFailure.DS_INVALID_VALUE_ALARM_LEVEL, ServtoothFailure.DS_INVALID_CONFIG_ALARM_LEVEL);
		
		UpdateErrorMarking(view, foundFailures, Resource.Id.et_stopping_time, 
			ServtoothFailure.DS_INVALID_VALUE_STOPPING_TIME);
		UpdateErrorMarking(view, foundFailures, Resource.Id.et_max_on_time, 
			ServtoothFailure.DS_INVALID_VALUE_MAX_ON_TIME);
		UpdateErrorMarking(view, foundFailures, Resource.Id.et_start_delay, 
			ServtoothFailure.DS_INVALID_VALUE_START_DELAY);
		UpdateErrorMarking(view, foundFailures, Resource.Id.et_alarm_delay, 
			ServtoothFailure.DS_INVALID_VALUE_ALARM_DELAY);
		
		// Both forced start fields share DS_INVALID_CONFIG_FORCED_START, so that failure turns
		// both red together. Each VALUE failure marks only its own field.
		UpdateErrorMarking(view, foundFailures, Resource.Id.et_forced_start_duration, 
			ServtoothFailure.DS_INVALID_VALUE_FORCED_START_DURATION, ServtoothFailure.DS_INVALID_CONFIG_FORCED_START);
		UpdateErrorMarking(view, foundFailures, Resource.Id.et_forced_start_interval, 
			ServtoothFailure.DS_INVALID_VALUE_FORCED_START_INTERVAL, ServtoothFailure.DS_INVALID_CONFIG_FORCED_START);
	}

	/// <summary>
	/// A field turns red when the found set holds any of its relevant failures; otherwise it is
	/// reset to the secondary text colour, so a cleared failure restores the colour on the next
	/// run. A null set or null list counts as no failure.
	/// </summary>
	private void UpdateErrorMarking(View view, HashSet<ServtoothFailure> foundFailures, int fieldId, params ServtoothFailure[] relevantFailures)
	{
		EditText editText = (EditText) view.FindViewById(fieldId);

		bool found = false;

		if (foundFailures != null && relevantFailures != null)
		{
			foreach (ServtoothFailure relevant in relevantFailures)
			{
				if (foundFailures.Contains(relevant))
				{
					// One match is enough, so the search stops at the first relevant failure
					// found.
					found = true;
					break;
				}
			}
		}
		
		editText.SetTextColor(Core.GetColorById(Context, found ? Resource.Color.errorRed : Resource.Color.secondaryTextColor));
	}
	
	/// <summary>
	/// Returns a new, empty fragment. It gets its data from the helper in OnCreateView, not from
	/// this instance.
	/// </summary>
	public ServtoothFragment GetNewInstance()
	{
		return new SiteParameterFragment();
	}
}
