using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Spectre.Console;

namespace Melrinix.X.R2D2
{
    public class TodoHelper
    {
        public string ProjectName { get; init; } = string.Empty;
        public string SourceDirectory { get; init; } = string.Empty;
        /// <summary>
        /// Project folders follow "&lt;ProjectName&gt;.&lt;Layer&gt;"; for example, ProjectName
        /// "Shop" and SourceDirectory "src" give "src/Shop.Core".
        /// </summary>
        private string CoreProjectPath => Path.Join(SourceDirectory, $"{ProjectName}.Core");
        private string InfrastructureProjectPath => Path.Join(SourceDirectory, $"{ProjectName}.Infrastructure");
        private string WebProjectPath => Path.Join(SourceDirectory, $"{ProjectName}.Web");

        public void Setup()
        {
            AnsiConsole.MarkupLine("[blue]Instantiating Todo Example[/]");
            SetupCore();
            SetupInfrastructure();
            SetupWeb();
        }

        private void SetupCore()
        {
            AnsiConsole.MarkupLine("[yellow]Instantiating Todo Example - Core[/]");
            SetupCoreEntities();
            SetupCoreDTOs();
            SetupCoreRepositories();
            SetupCoreServices();
        }

        private void SetupInfrastructure()
        {
            AnsiConsole.MarkupLine("[yellow]Instantiating Todo Example - Infrastructure[/]");

            // The Data folder used for PostgresDbContext is not created here, so it must already
            // exist in the Infrastructure project.
            Directory.CreateDirectory(Path.Join(InfrastructureProjectPath, "Todos"));

            SetupInfrastructureClasses();
            SetupMigrations();
        }

        private void SetupInfrastructureClasses()
        {
            var todos_paths = new List<string> { "Infrastructure", "Todos" };
            CopyFile(todos_paths, "TodoConfig");
            CopyFile(todos_paths, "TodoRepository");
            CopyFile(new List<string> { "Infrastructure", "Data" }, "PostgresDbContext");
        }

        private void SetupMigrations()
        {
            Directory.CreateDirectory(Path.Join(InfrastructureProjectPath, "Migrations"));

            var migrations_paths = new List<string> { "Infrastructure", "Migrations" };
            // Migration files keep their template names, so the migration identifier comes from
            // the templates rather than being generated.
            CopyFile(migrations_paths, "20220228131037_Init.Designer");
            CopyFile(migrations_paths, "20220228131037_Init");
            CopyFile(migrations_paths, "PostgresDbContextModelSnapshot");
        }

        private void SetupWeb()
        {
            AnsiConsole.MarkupLine("[yellow]Instantiating Todo Example - Web[/]");

            Directory.CreateDirectory(Path.Join(WebProjectPath, "Todos", "Controllers"));

            CopyFile(new[] { "Web", "Todos", "Controllers" }, "TodoController");
            CopyFile(new[] { "Web", "Todos" }, "Extensions");

            ModifyProgram();
        }

        private void ModifyProgram()
        {
            var programLines = File.ReadAllLines(Path.Join(WebProjectPath, "Program.cs")).ToList();
            // Index 21 counts lines of the unmodified file, so this insert must come before the
            // using at index 0, which then shifts the registration down by one. Insert throws if
            // Program.cs has fewer than 21 lines.
            programLines.Insert(21, "        _ = builder.Services.AddTodos();");
            programLines.Insert(0, $"using {ProjectName}.Web.Todos;");
            File.WriteAllLines(Path.Join(WebProjectPath, "Program.cs"), programLines);
        }

        private void SetupCoreEntities()
        {
            Directory.CreateDirectory(Path.Join(CoreProjectPath, "Todos", "Entities"));
            CopyFile(new[] { "Core", "Todos", "Entities" }, "Todo");
        }

        private void SetupCoreDTOs()
        {
            Directory.CreateDirectory(Path.Join(CoreProjectPath, "Todos", "DTOs"));
            var dtosPaths = new[] { "Core", "Todos", "DTOs" };
            var dtos = new List<string> { "AddTodoRequest", "GetTodosQuery", "TodoResponse", "UpdateTodoRequest" };

            dtos.ForEach(x =>
            {
                CopyFile(dtosPaths, x);
            });
        }

        private void SetupCoreRepositories()
        {
            Directory.CreateDirectory(Path.Join(CoreProjectPath, "Todos", "Repositories"));
            CopyFile(new[] { "Core", "Todos", "Repositories" }, "ITodoRepository");
        }

        private void SetupCoreServices()
        {
            Directory.CreateDirectory(Path.Join(CoreProjectPath, "Todos", "Services"));
            CopyFile(new[] { "Core", "Todos", "Services" }, "ITodoService");
            CopyFile(new[] { "Core", "Todos", "Services" }, "TodoService");
        }


        void CopyFile(IEnumerable<string> paths, string fileName)
        {
            const string fileExtension = "cs";
            const string fileToCopySuffix = "tmpl";

            var template = new List<string> { AppDomain.CurrentDomain.BaseDirectory, "TodoTemplates" };
            template.AddRange(paths);
            template.Add($"{fileName}.{fileToCopySuffix}");

            var templateContents = File.ReadAllText(Path.Combine(template.ToArray()));
            templateContents = templateContents.Replace("SOLUTION_NAME", ProjectName);

            template[0] = SourceDirectory;
            template.RemoveAt(1);
            template[1] = $"{ProjectName}.{template[1]}";
            template[^1] = $"{fileName}.{fileExtension}";
            File.WriteAllText(Path.Combine(template.ToArray()), templateContents);
        }
    }
}
