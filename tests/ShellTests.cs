using Xunit;

namespace MELBETRA.Tests
{
    public class ShellTests
    {
        [Fact]
        public void ClientLoginReachesHomeWithACardPerArea()
        {
            using (var app = new AppSession())
            {
                var home = app.LoginAsClient();
                Assert.Contains("Claims Desktop", home);
                Assert.Contains("PPM Desktop", home);
                Assert.Contains("Dashboard", home);
            }
        }
    }
}
