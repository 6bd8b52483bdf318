/*
 * Command-line entry point that scaffolds a new project. Spectre.Console.Cli parses the arguments
 * into Settings and calls Execute. Execute validates the name, fixes the project name and
 * directories, then runs the helpers in a set order: backend, optional React frontend, git, Docker
 * files and environment files. Later steps write into folders that earlier ones produce, such as
 * the frontend folder that yarn creates, so the order matters. External tools run through the
 * static RunCommand, which is passed as a delegate to the helpers that need it.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Spectre.Console;
using Spectre.Console.Cli;

namespace Melrinix.X.R2D2;
public static class Program
{
    public static int Main(string[] args)
    {
        var app = new CommandApp<CreateProjectCommand>();
        return app.Run(args);
    }
}

internal sealed class CreateProjectCommand : Command<CreateProjectCommand.Settings>
{
    public sealed class Settings : CommandSettings
    {
        [Description("Whether to prefix project name with Melrinix.X or not, defaults to true")]
        [CommandOption("-x|--project-x")]
        [DefaultValue(true)]
        public bool IsPartOfProjectX { get; init; }


        [Description("Add react frontend, defaults to false")]
        [CommandOption("-r|--react")]
        [DefaultValue(false)]
        public bool AddReact { get; init; }

        [Description("Add Schreiber, defaults to true")]
        [CommandOption("-s|--schreiber")]
        [DefaultValue(true)]
        public bool UseSchreiber { get; set; }

        [Description("Add Todo example, defaults to true")]
        [CommandOption("-t|--todo")]
        [DefaultValue(true)]
        public bool AddTodoExample { get; init; }


        /// <summary>
        /// Required in practice: Execute stops with exit code 1 on an empty or whitespace value.
        /// </summary>
        [Description("Project name")]
        [CommandOption("-n|--name")]
        public string InputProjectName { get; init; }
            = string.Empty;

        [Description("Output directory, defaults to current directory")]
        [CommandOption("-o|--output")]
        public string OutputDirectory { get; init; }
            = string.Empty;
    }

    public string ProjectName { get; private set; } = string.Empty;

    public bool AddReact { get; private set; }

    /// <summary>
    /// These initial values are overwritten by SetupProps before any helper runs.
    /// </summary>
    public bool UseSchreiber { get; private set; } = true;

    public string ProjectDirectory { get; private set; } = string.Empty;

    /// <summary>
    /// Every generated file lives under this src subfolder of the project directory.
    /// </summary>
    public string SourceDirectory => Path.Join(ProjectDirectory, "src");
    public bool HasTodoExample { get; private set; } = true;

    public override int Execute([NotNull] CommandContext context, [NotNull] Settings settings)
    {
        if (string.IsNullOrWhiteSpace(settings.InputProjectName))
        {
            AnsiConsole.MarkupLine("[red]-n|--name has to be specified[/]");
            return 1;
        }
        // SetupProps must run first: it fixes ProjectName and creates the src folder that every
        // later step uses.
        SetupProps(settings);
        SetupBackend();
        SetupFrontend();
        SetupGit();
        SetupDocker();
        SetupDotEnv();
        AnsiConsole.WriteLine("");
        AnsiConsole.MarkupLine($"[green]Project \"{ProjectName}\" was created successfully :)[/]");
        AnsiConsole.WriteLine("");
        AnsiConsole.MarkupLine("[teal]Enjoy your journey![/]");
        AnsiConsole.WriteLine("");
        return 0;
    }

    private void SetupProps(Settings settings)
    {
        SetupProjectName(settings);
        SetupDirectories(settings);
        AddReact = settings.AddReact;
        UseSchreiber = settings.UseSchreiber;
        this.HasTodoExample = settings.AddTodoExample;
    }

    private void SetupBackend()
    {
        new BackendHelper()
        {
            ProjectName = this.ProjectName,
            SourceDirectory = AddReact ? Path.Join(SourceDirectory, "backend") : SourceDirectory,
            RunCommand = RunCommand,
            UseSchreiber = this.UseSchreiber,
            HasTodoExample = this.HasTodoExample
        }.Setup();
    }

    private void SetupFrontend()
    {
        if (!AddReact) return;
        new ReactHelper()
        {
            ProjectName = this.ProjectName,
            RunCommand = RunCommand,
            SourceDirectory = this.SourceDirectory
        }.Setup();
    }

    private void SetupGit()
    {
        new GitHelper()
        {
            ProjectDirectory = this.ProjectDirectory,
            ProjectName = this.ProjectName,
            RunCommand = RunCommand
        }.Setup();
    }

    private void SetupDocker()
    {
        new DockerHelper()
        {
            ProjectName = this.ProjectName,
            SourceDirectory = this.SourceDirectory,
            HasReact = this.AddReact
        }.Setup();
    }

    private void SetupDotEnv()
    {
        new DotEnvHelper()
        {
            ProjectName = ProjectName,
            SourceDirectory = SourceDirectory,
            HasReact = AddReact
        }.Setup();
    }

    private void SetupProjectName(
        Settings settings
    )
    {
        SetProjectName(settings);
        AnsiConsole.MarkupLine($"[yellow]Setting up {ProjectName}[/]");
    }

    private void SetProjectName(Settings settings)
    {
        var pn = settings.InputProjectName.Trim();
        // Checked on the trimmed input before any prefix is added; Environment.Exit ends the
        // process here, so the return is never reached.
        if (Char.IsDigit(pn[0]))
        {
            AnsiConsole.MarkupLine("[red]Project name cannot start with a number[/]");
            Environment.Exit(1);
            return;
        }
        // Example: name "Shop" with the default -x gives "Melrinix.X.Shop"; the directory is named
        // the same.
        this.ProjectName = settings.IsPartOfProjectX ? $"Melrinix.X.{pn}" : pn;
    }

    private void SetupDirectories(Settings settings)
    {
        SetDirectories(settings);
        AnsiConsole.MarkupLine($"Setting up project in: {ProjectDirectory}");
        EnsureDirectoriesExistence();
    }

    private void SetDirectories(Settings settings)
    {
        // A relative output path is resolved against the current directory; an empty one means the
        // current directory itself.
        var outputDirectory = string.IsNullOrWhiteSpace(settings.OutputDirectory) ? Environment.CurrentDirectory : Path.GetFullPath(settings.OutputDirectory.Trim());
        ProjectDirectory = Path.Join(outputDirectory, this.ProjectName);
    }

    private void EnsureDirectoriesExistence()
    {
        // Creates the project folder and its src subfolder in one call, and does nothing if they
        // already exist.
        Directory.CreateDirectory(SourceDirectory);
    }

    /// <summary>
    /// Output is redirected and discarded, and failures are not checked, so a failed external
    /// command does not stop the run.
    /// </summary>
    private static void RunCommand(string command, string workingDir, string args)
    {
        var startInfo = new ProcessStartInfo();
        startInfo.Arguments = args;
        startInfo.WorkingDirectory = workingDir;
        startInfo.CreateNoWindow = true;
        startInfo.FileName = command;
        startInfo.UseShellExecute = false;
        startInfo.RedirectStandardError = true;
        startInfo.RedirectStandardInput = true;
        startInfo.RedirectStandardOutput = true;
        // Process.Start throws when the command cannot be found, and that exception ends the whole
        // run.
        using var process = Process.Start(startInfo)!;
        // Both pipes are drained so a command that writes a lot cannot block on a full one.
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        process.WaitForExit();
    }
}
