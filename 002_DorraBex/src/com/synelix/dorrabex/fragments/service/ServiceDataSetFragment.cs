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
        return 102;
    }

    
}
