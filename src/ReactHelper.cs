/*
 * Creates a TypeScript React app in the frontend folder with yarn, then adjusts it. It installs
 * tailwindcss 3 and axios, writes a Tailwind config and a global stylesheet, and replaces the
 * sample App component. CreateProject has to run first, because every later step writes into the
 * folder that yarn creates. All commands go through the injected RunCommand, which must be set.
 */
using System;
using System.IO;
using Spectre.Console;

namespace Melrinix.X.R2D2;
public class ReactHelper
{
    public string ProjectName { get; init; } = string.Empty;
    public string SourceDirectory { get; init; } = string.Empty;
    public Action<string, string, string>? RunCommand { get; init; }
    public string ReactDirectory => Path.Join(SourceDirectory, "frontend");

    public void Setup()
    {
        CreateProject();
        InstallTailwind();
        InstallAxios();
        SetupApp();
    }

    private void CreateProject()
    {
        AnsiConsole.MarkupLine("[yellow]Creating react project[/]");
        RunCommand!("yarn", SourceDirectory, "create react-app frontend --template typescript");
        // The nested repository from create-react-app is removed so the project root repository
        // tracks the frontend; there is none when the output already sits inside a repository.
        if (Directory.Exists(Path.Join(SourceDirectory, "frontend", ".git")))
            Directory.Delete(Path.Join(SourceDirectory, "frontend", ".git"), true);
        // The App.tsx written by SetupApp does not use these sample files. File.Delete does
        // nothing when a file is absent, but it throws if the src folder is missing.
        File.Delete(Path.Join(SourceDirectory, "frontend", "src", "App.css"));
        File.Delete(Path.Join(SourceDirectory, "frontend", "src", "App.test.tsx"));
        File.Delete(Path.Join(SourceDirectory, "frontend", "src", "logo.svg"));
    }

    private void InstallTailwind()
    {
        AnsiConsole.MarkupLine("[yellow]installing tailwindcss[/]");
        RunCommand!("yarn", this.ReactDirectory, "add -D tailwindcss@3");
        // The config scans src and public for class names and enables class-based dark mode.
        File.WriteAllText(
            Path.Join(ReactDirectory, "tailwind.config.js"),
            @"module.exports = {" +
            "content: [\"./src/**/*.{js,jsx,ts,tsx}\", \"./public/**/*.{js,jsx,ts,tsx,html}\"]," +
            "darkMode: \"class\"," +
            "plugins: [],};"
        );
        // Overwrites the template's index.css with a web font import, the three Tailwind layers
        // and a global rule applied to every element.
        File.WriteAllText(Path.Join(ReactDirectory, "src", "index.css"), "@import url(\"https://fonts.googleapis.com/css2?family=Tajawal:wght@300;400;700&display=swap\");@tailwind base;@tailwind components;@tailwind utilities;" +
        "* {font-family: \"Tajawal\", sans-serif;transition: all 150ms ease;box-sizing: border-box;}");
    }

    private void InstallAxios()
    {
        AnsiConsole.MarkupLine("[yellow]installing axios[/]");
        RunCommand!("yarn", this.ReactDirectory, "add axios");
    }

    private void SetupApp()
    {
        File.WriteAllText(Path.Join(this.ReactDirectory, "src", "App.tsx"), "import React from \"react\";\n\nconst App = () => (<div>Hello World</div>);\n\nexport default App;");
    }
}
