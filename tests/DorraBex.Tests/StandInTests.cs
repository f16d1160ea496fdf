/*
 * Checks that, without skipping the intro, the first page comes up through its fragment. Tapping
 * its action button must then bring up intro_hint_privacy, which Find could not find before the
 * tap.
 */
using System;
using com.synelix.dorrabex.core;
using com.synelix.dorrabex.fragments.introduction;
using Xunit;

namespace DorraBex.Tests
{
    public class StandInTests
    {
        [Fact]
        public void AnAppPageInflatesThroughItsFragmentAndItsButtonRunsTheHandler()
        {
            using var app = new AppSession(throughIntro: false);
            Assert.IsType<IntroStartFragment>(ServtoothCore.GetInstance().ActiveFragment);
            Assert.Throws<ArgumentException>(() => app.Find("intro_hint_privacy"));

            app.Do("tap intro_action");
            Assert.NotNull(app.Find("intro_hint_privacy"));
        }
    }
}
