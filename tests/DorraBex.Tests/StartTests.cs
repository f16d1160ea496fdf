using Xunit;

namespace DorraBex.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheAppStartsOnItsStartPageAndTheDrawerOpensAPage()
        {
            using var app = new AppSession();
            Assert.Contains("start_nav_grid GridView", app.Screen.Print());

            app.Do("drawer 6");
            Assert.Equal("History", app.Screen.Title);
        }
    }
}
