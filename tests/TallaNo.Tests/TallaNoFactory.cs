using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;

namespace TallaNo.Tests;

/// <summary>The real program on a fresh SQLite file, shared by every test of the "app" collection.</summary>
public class TallaNoFactory : WebApplicationFactory<Program>
{
    public string DbPath { get; } = Path.Combine(Path.GetTempPath(), $"tallano-test-{Guid.NewGuid():N}.db");

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseEnvironment("Development");
        builder.UseSetting("DatabaseProvider", "Sqlite");
        builder.UseSetting("ConnectionStrings:DefaultConnection", $"Data Source={DbPath}");
    }
}

[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<TallaNoFactory> { }
