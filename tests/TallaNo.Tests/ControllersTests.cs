/*
 * Checks that all of the app's controllers are discovered and can be built from the registered
 * services, and that the e-mail confirmation check refuses an unknown address.
 */
using System.Net;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.Extensions.DependencyInjection;

namespace TallaNo.Tests;

[Collection("app")]
public class ControllersTests(TallaNoFactory factory)
{
    [Fact]
    public void Every_controller_is_created_from_the_program_services()
    {
        var feature = new ControllerFeature();
        factory.Services.GetRequiredService<ApplicationPartManager>().PopulateFeature(feature);
        var controllers = feature.Controllers.Where(c => c.Assembly == typeof(Program).Assembly).ToList();
        // The count is fixed at 26, so adding or removing a controller means changing this number.
        Assert.Equal(26, controllers.Count);

        using var scope = factory.Services.CreateScope();
        foreach (var controller in controllers)
        {
            // ActivatorUtilities resolves constructor arguments from the scope, so a missing
            // registration throws here.
            Assert.NotNull(ActivatorUtilities.CreateInstance(scope.ServiceProvider, controller));
        }
    }

    [Fact]
    public async Task IsEmailConfirmed_for_an_unknown_address_is_a_bad_request()
    {
        var response = await factory.CreateClient().GetAsync("/api/auth/isEmailConfirmed?email=nobody@example.test");
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Contains("User not found", await response.Content.ReadAsStringAsync());
    }
}
