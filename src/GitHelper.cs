/*
 * Sets up version control in the project root through the injected command runner. It runs git
 * init, adds a .gitignore from the dotnet template, writes a README and appends the generated
 * local settings and .env files to the ignore list. UpdateGitignore runs after the dotnet
 * gitignore step, so it adds to that file.
 */
using System;
using System.IO;
using System.Text;
using Spectre.Console;

namespace Melrinix.X.R2D2;
public class GitHelper
{
    public string ProjectName { get; init; } = string.Empty;
    public string ProjectDirectory { get; init; } = string.Empty;
    public Action<string, string, string>? RunCommand { get; init; }
    public void Setup()
    {
        AnsiConsole.MarkupLine("[yellow]Initializing git repo[/]");
        // The null-forgiving call throws if RunCommand was not set, whereas RunDotnetCommand below
        // quietly skips in that case.
        RunCommand!("git", ProjectDirectory, "init");
        RunDotnetCommand(ProjectDirectory, "new gitignore");
        WriteReadMe();
        UpdateGitignore();
    }

    private void WriteReadMe()
    {
        var sb = new StringBuilder();
        sb.Append("# ").AppendLine(ProjectName);
        sb.AppendLine("## Notes");
        sb.AppendLine("This project was created using `R2D2` CLI tool.");
        sb.AppendLine("");
        sb.AppendLine("To run this project, navigate to `src` then run `docker-compose -f docker-compose.dev.yml up --build` to run dev mode or `docker-compose up --build` to run production mode.");
        sb.AppendLine("");
        sb.AppendLine($"To add a database migration, navigate to the infrastructure project and run `dotnet ef migrations add [name] --startup-project ../{ProjectName}.Web`.");
        File.WriteAllText(Path.Join(ProjectDirectory, "README.md"), sb.ToString());
    }

    private void UpdateGitignore()
    {
        // AppendAllLines creates .gitignore if the dotnet step left none, so these two entries are
        // always present.
        File.AppendAllLines(Path.Join(ProjectDirectory, ".gitignore"), new string[]{
            "appsettings.Local.json",
            ".env"
        });
    }

    private void RunDotnetCommand(string workingDir, string args)
    {
        RunCommand?.Invoke("dotnet", workingDir, args);
    }
}
