/*
 * Shows the data-set detail page in current-site mode and reports the service data-set detail
 * navigation rule to its base class.
 */
using com.synelix.dorrabex.core;
using com.synelix.dorrabex.fragments.dataset;
using DorraBex.enums;
using DorraBex.objects;

namespace com.synelix.dorrabex.fragments.service;

public class ServiceDataSetFragment : DataSetDetailFragment
{
    public ServiceDataSetFragment()
    {
        SetCurrentSiteMode(true);
    }

    internal override int GetNavRuleOfPage()
    {
        return ServtoothCore.NAV_SERVICE_DATA_SET_DETAIL;
    }

    
}
