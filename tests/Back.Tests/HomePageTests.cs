/*
 * Boots the app in memory through WebApplicationFactory<Program>, requests the root path, and
 * checks for a success status and the TelvaLio heading in the page.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Testing;
using Xunit;

namespace Back.Tests
{
    public class HomePageTests
    {
        [Fact]
        public async Task HomePageRendersTheDefaultView()
        {
            using var factory = new WebApplicationFactory<Program>();
            var response = await factory.CreateClient().GetAsync("/");
            response.EnsureSuccessStatusCode();
            Assert.Contains("<h1>TelvaLio</h1>", await response.Content.ReadAsStringAsync());
        }
    }
}
