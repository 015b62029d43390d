using Xunit;

namespace PelnoTra.Tests
{
    public class SignInTests
    {
        [Fact]
        public void SeedUserSignsInAndSeesTheHomeList()
        {
            using (var phone = new Phone())
            {
                Assert.Contains("=== Login ===", phone.LoginPage());
                phone.SignIn();
                Assert.Contains("=== Home ===", phone.Screen);
                Assert.Contains("Toyota Caldina", phone.Screen);
            }
        }
    }
}
