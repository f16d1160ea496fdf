/*
 * Privacy page used during the introduction. It reuses the inherited privacy page, returns to the
 * intro start page once the user accepts, stays out of the tab group, and supplies its own title
 * and navigation rule.
 */
using System;
using System.Text;

using Android.Content;
using Android.Webkit;

using com.synelix.dorrabex.core;
using com.synelix.dorrabex.fragments.help;
using com.synelix.dorrabex.helper;

namespace com.synelix.dorrabex.fragments.introduction {
    public class IntroPrivacyFragment : PrivacyFragment {
        public IntroPrivacyFragment() {
        }

        protected override void NavigateOnAccept() {
            Core.NavigateTo (ServtoothCore.NAV_INTRO_START);
        }

        public override Boolean IsPartOfTabGroup() {
            return false;
        }

        #region Overriden methods from parent

        internal override string GetTitleForPage (Context c) {
            return c.GetString (Resource.String.page_label_privacy);
        }

        internal override int GetNavRuleOfPage() {
            return ServtoothCore.NAV_INTRO_PRIVACY;
        }

        #endregion
    }
}
