using com.synelix.dorrabex.core;
using DorraBex.enums;
using DorraBex.objects;

namespace com.synelix.dorrabex.helper
{
    /// <summary>
    /// Util class to calculate the state of the intro and which fragment should be shown next
    /// </summary>
	internal static class IntroHelper
	{
        /// <summary>
        /// Determines next fragment of the into based on the current state. Only shows elements if they still need to be shown.
        /// </summary>
        /// <param name="currentStep">The current step</param>
        /// <param name="core">The servtooth core</param>
        /// <param name="c">The context</param>
        /// <returns>The next step of the intro</returns>
        internal static IntroStep GetNextIntroPage(IntroStep currentStep, ServtoothCore core, Android.Content.Context c)
        {
            // START is offered only when privacy is exactly NotApproved, while PRIVACY is offered
            // for any state other than Approved, so a third state skips START but still shows
            // PRIVACY.
            var privacyState = core.CheckPrivacyApproved();

            // The checks rely on IntroStep ordering START < PRIVACY < DOWNLOAD. A page is returned
            // only if the current step lies before it, so the intro never goes back.
            if (currentStep < IntroStep.START && privacyState == PrivacyState.NotApproved)
				return IntroStep.START;
			if (currentStep < IntroStep.PRIVACY && privacyState != PrivacyState.Approved)
				return IntroStep.PRIVACY;
			if (currentStep < IntroStep.DOWNLOAD)
			{
				if (!core.DataHandler.HasOnlineDataSets() || !core.HasDownloadedManuals(c))
					return IntroStep.DOWNLOAD;
			}

			return IntroStep.DONE;
        }

        /// <summary>
        /// Indicates if the intro dialog should be shown or not based on the current state
        /// </summary>
        /// <param name="core">The servtooth core</param>
        /// <param name="c">The context</param>
        /// <returns>true if changes are needed</returns>
        internal static bool ShouldShowIntroDialog(ServtoothCore core, Android.Content.Context c)
        {
            // Mirrors the conditions of GetNextIntroPage, so this is false exactly when the intro
            // would have nothing to show.
            return core.CheckPrivacyApproved() != PrivacyState.Approved ||
                   !core.DataHandler.HasOnlineDataSets() ||
                   !core.HasDownloadedManuals(c);
        }
    }
}
