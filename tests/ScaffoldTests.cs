using System.Diagnostics;
using System.Text.Json;
using Xunit;

namespace Melrinix.X.R2D2.Tests;

/// <summary>
/// Runs the tool as a user does, with the real dotnet, git and yarn.
/// </summary>
public class ScaffoldTests
{
    [Fact]
    public void DefaultRunScaffoldsBackendWithTodoExampleDockerAndSettings()
    {
        var output = Directory.CreateTempSubdirectory().FullName;

        Assert.Equal(0, Program.Main(["-n", "Shop", "-o", output]));

        // With default options the root folder and every project carry the prefixed name, not the
        // bare name given with -n.
        var root = Path.Join(output, "Melrinix.X.Shop");
        var src = Path.Join(root, "src");
        var web = Path.Join(src, "Melrinix.X.Shop.Web");
        var program = File.ReadAllText(Path.Join(web, "Program.cs"));
        Assert.DoesNotContain("USINGS", program);
        Assert.DoesNotContain("SERVICES", program);
        Assert.DoesNotContain("MIDDLEWARES", program);
        Assert.DoesNotContain("SOLUTION_NAME", program);
        Assert.StartsWith("using Melrinix.X.Shop.Web.Todos;", program);
        Assert.Contains("using Melrinix.X.Schreiber.EFCore.Extensions;", program);
        Assert.Contains(".AddSchreiber();", program);
        Assert.Contains("app.UseSchreiber();", program);
        Assert.Contains("builder.Services.AddTodos();", program);
        Assert.True(File.Exists(Path.Join(src, "Melrinix.X.Shop.Core", "Todos", "Services", "TodoService.cs")));
        Assert.True(File.Exists(Path.Join(src, "Melrinix.X.Shop.Infrastructure", "Migrations", "20220228131037_Init.cs")));
        Assert.True(File.Exists(Path.Join(web, "Todos", "Controllers", "TodoController.cs")));
        Assert.Contains("Melrinix.X.Shop.Web", File.ReadAllText(Path.Join(src, "Dockerfile")));
        Assert.True(File.Exists(Path.Join(src, "docker-compose.yml")));
        Assert.True(File.Exists(Path.Join(src, "docker-compose.dev.yml")));

        // Lines are compared whole, so DB_USER must be the full name lowercased with dots turned
        // into underscores: Melrinix.X.Shop gives melrinix_x_shop.
        var env = File.ReadAllLines(Path.Join(src, ".env"));
        Assert.Contains("DB_USER=melrinix_x_shop", env);
        Assert.Contains("DB_PORT=5432", env);
        // The test does not fix the password, so it is read back from .env and must end the local
        // connection string, keeping both files in step.
        var password = env.Single(line => line.StartsWith("DB_PASSWORD=")).Split('=')[1];
        using var settings = JsonDocument.Parse(File.ReadAllText(Path.Join(web, "appsettings.Local.json")));
        Assert.EndsWith($"Password={password};", settings.RootElement.GetProperty("ConnectionStrings").GetProperty("DefaultConnection").GetString());

        Assert.True(Directory.Exists(Path.Join(root, ".git")));
        Assert.True(File.Exists(Path.Join(root, "README.md")));
        // TakeLast(2) requires the two local settings files to be the last lines of .gitignore, in
        // this order.
        Assert.Equal(["appsettings.Local.json", ".env"], File.ReadAllLines(Path.Join(root, ".gitignore")).TakeLast(2));

        // msbuild -getProperty prints only the property value, and Trim drops the trailing newline
        // before comparing.
        Assert.Equal("net10.0", Run(web, "dotnet", "msbuild Melrinix.X.Shop.Web.csproj -getProperty:TargetFramework").Trim());
        // The platform feed named in nuget.config can't be reached from every machine.
        File.Delete(Path.Join(src, "nuget.config"));
        // Building the Infrastructure project checks that the generated code, migrations included,
        // compiles.
        Run(src, "dotnet", "build Melrinix.X.Shop.Infrastructure");
    }

    [Fact]
    public void BareRunUsesPlainNameAndMiddlewaresWithoutTodoExample()
    {
        var output = Directory.CreateTempSubdirectory().FullName;

        // A relative output folder, as a user may type it.
        Environment.CurrentDirectory = Path.GetDirectoryName(output)!;
        // With all three switches false, the root folder and projects use the bare name Shop, as
        // the paths below expect.
        Assert.Equal(0, Program.Main(["-n", "Shop", "-x", "false", "-s", "false", "-t", "false", "-o", Path.GetFileName(output)]));

        var src = Path.Join(output, "Shop", "src");
        var program = File.ReadAllText(Path.Join(src, "Shop.Web", "Program.cs"));
        // Without those options the middleware chain is two explicit UseMiddleware calls in this
        // order.
        Assert.Contains("app.UseMiddleware<BasicTokenMiddleware>().UseMiddleware<UserInjectorMiddleware>();", program);
        Assert.DoesNotContain("Schreiber", program);
        Assert.DoesNotContain("AddTodos", program);
        Assert.False(Directory.Exists(Path.Join(src, "Shop.Core", "Todos")));
        Assert.False(Directory.Exists(Path.Join(src, "Shop.Infrastructure", "Migrations")));
        Assert.False(Directory.Exists(Path.Join(src, "Shop.Web", "Todos")));
        // sln list shows the web project joined the solution, and the csproj text shows it
        // references Infrastructure.
        Assert.Contains("Shop.Web.csproj", Run(src, "dotnet", "sln list"));
        Assert.Contains("Shop.Infrastructure.csproj", File.ReadAllText(Path.Join(src, "Shop.Web", "Shop.Web.csproj")));
    }

    [Fact]
    public void ReactRunScaffoldsFrontendNginxAndFullstackCompose()
    {
        // create-react-app commits with git.
        foreach (var who in new[] { "AUTHOR", "COMMITTER" })
        {
            // Author and committer identities let those commits succeed where no git user is
            // configured; the variables stay set for the rest of the test process.
            Environment.SetEnvironmentVariable($"GIT_{who}_NAME", "R2D2 Tests");
            Environment.SetEnvironmentVariable($"GIT_{who}_EMAIL", "tests@r2d2.invalid");
        }
        var output = Directory.CreateTempSubdirectory().FullName;

        Assert.Equal(0, Program.Main(["-n", "Shop", "-r", "-o", output]));

        var src = Path.Join(output, "Melrinix.X.Shop", "src");
        Assert.True(File.Exists(Path.Join(src, "backend", "Melrinix.X.Shop.Web", "appsettings.Local.json")));
        var frontend = Path.Join(src, "frontend");
        // The frontend keeps no .git folder of its own, the default app files are removed, and
        // App.tsx holds the Hello World page.
        Assert.False(Directory.Exists(Path.Join(frontend, ".git")));
        Assert.False(File.Exists(Path.Join(frontend, "src", "App.css")));
        Assert.False(File.Exists(Path.Join(frontend, "src", "App.test.tsx")));
        Assert.False(File.Exists(Path.Join(frontend, "src", "logo.svg")));
        Assert.Contains("Hello World", File.ReadAllText(Path.Join(frontend, "src", "App.tsx")));
        using var package = JsonDocument.Parse(File.ReadAllText(Path.Join(frontend, "package.json")));
        // tailwindcss must be a dev dependency and axios a runtime dependency.
        Assert.True(package.RootElement.GetProperty("devDependencies").TryGetProperty("tailwindcss", out _));
        Assert.True(package.RootElement.GetProperty("dependencies").TryGetProperty("axios", out _));
        foreach (var file in new[] { "Dockerfile", "Dockerfile.dev", "entrypoint.sh" })
        {
            // The file name is the failure message, showing which one is missing.
            Assert.True(File.Exists(Path.Join(frontend, file)), file);
        }
        Assert.True(File.Exists(Path.Join(src, "nginx", "nginx.conf")));
        Assert.True(File.Exists(Path.Join(src, "nginx", "Dockerfile")));
        // Both compose files must refer to the ./frontend folder.
        Assert.Contains("./frontend", File.ReadAllText(Path.Join(src, "docker-compose.yml")));
        Assert.Contains("./frontend", File.ReadAllText(Path.Join(src, "docker-compose.dev.yml")));
    }

    [Fact]
    public void ReactRunInsideGitRepositoryGoesOn()
    {
        var output = Directory.CreateTempSubdirectory().FullName;
        // The output folder is already a git repository; the run must still exit zero and produce
        // the frontend.
        Run(output, "git", "init");

        Assert.Equal(0, Program.Main(["-n", "Shop", "-r", "-o", output]));

        Assert.Contains("Hello World", File.ReadAllText(Path.Join(output, "Melrinix.X.Shop", "src", "frontend", "src", "App.tsx")));
    }

    /// <summary>
    /// Starts the command in the given folder and reads all of standard output before waiting, so a
    /// full pipe can't stall the child. Any nonzero exit code fails the test with that output as
    /// the message.
    /// </summary>
    private static string Run(string workingDir, string command, string args)
    {
        using var process = Process.Start(new ProcessStartInfo(command, args)
        {
            WorkingDirectory = workingDir,
            RedirectStandardOutput = true
        })!;
        var printed = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        Assert.True(process.ExitCode == 0, printed);
        return printed;
    }
}
