/*
 * Returns a context whose resources use the given locale, picking the locale API by Android
 * version, wrapped in this class. Wrap also sets process-wide default locales, so other code that
 * reads those defaults sees the change.
 */
using Android.Content;
using Android.Content.Res;
using Android.OS;

namespace com.synelix.dorrabex
{
    public class ServtoothContextWrapper: ContextWrapper
    {
        public ServtoothContextWrapper(Context baseContext) : base(baseContext) {
        }

        public static ContextWrapper Wrap(Context context, Java.Util.Locale newLocale) {
            // Changes the Java default locale for the whole process, whatever the branch below.
            Java.Util.Locale.Default = newLocale;
            Resources res = context.Resources;
            Configuration config = res.Configuration;
            // On API 24 and up, locales are set as a LocaleList. The API 24–25 branch also sets
            // the single Locale field.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O) {
                LocaleList localeList = new LocaleList(newLocale);
                LocaleList.Default = localeList;
                config.Locales = localeList;
                context = context.CreateConfigurationContext(config);
            } else if (Build.VERSION.SdkInt >= BuildVersionCodes.N) {
                config.Locale = newLocale;
                LocaleList localeList = new LocaleList(newLocale);
                LocaleList.Default = localeList;
                config.Locales = localeList;
                context = context.CreateConfigurationContext(config);
            } else if (Build.VERSION.SdkInt >= BuildVersionCodes.JellyBeanMr1) {
                config.Locale = newLocale;
                context = context.CreateConfigurationContext(config);
            } else {
                config.Locale = newLocale;
                res.UpdateConfiguration(config, res.DisplayMetrics);
            }

            return new ServtoothContextWrapper(context);
        }
    }
}
