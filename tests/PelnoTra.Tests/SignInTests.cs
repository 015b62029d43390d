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
                Assert.Contains("Token not provided", phone.Screen);
                phone.Do("1");
                Assert.Contains("=== Login ===", phone.Screen);
                phone.Type("[Username]", "sam@demo.example");
                phone.Type("[Password]", "SampleTech1");
                Assert.Contains("=== Home ===", phone.Screen);
                Assert.Contains("Toyota Caldina", phone.Screen);
            }
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            using (var phone = new Phone())
            {
                phone.Do("1");
                phone.Type("[Username]", "sam@demo.example");
                phone.Type("[Password]", "nope");
                Assert.Contains("alert", phone.Screen);
            }
        }
    }
}
